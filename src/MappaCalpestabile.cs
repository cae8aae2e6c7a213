/*
 * Answers whether a world position falls on a non-transparent pixel of a mask texture laid over
 * the background sprite. Start caches the mask's pixels and the sprite's lower-left world corner.
 * ÈCalpestabile measures from that corner in sprite pixels and reports false outside the mask.
 */
using UnityEngine;

public class MappaCalpestabile : MonoBehaviour
{
    public Texture2D calpestabile;
    public SpriteRenderer backgroundRenderer;

    private int larghezza;
    private int altezza;
    private Color32[] pixelData;
    private Vector2 offset;

    void Start()
    {
        if (calpestabile == null || backgroundRenderer == null)
        {
            Debug.LogError("Mappa calpestabile o SpriteRenderer mancante!");
            return;
        }

        larghezza = calpestabile.width;
        altezza = calpestabile.height;
        pixelData = calpestabile.GetPixels32();

        Vector3 min = backgroundRenderer.bounds.min;
        offset = new Vector2(min.x, min.y);
    }

    public bool ÈCalpestabile(Vector2 posizioneMondo)
    {
        Vector2 relPos = posizioneMondo - offset;
        float ppu = backgroundRenderer.sprite.pixelsPerUnit;

        // With 100 pixels per unit, a point 1.234 units right of the corner lands on column 123.
        int x = Mathf.FloorToInt(relPos.x * ppu);
        int y = Mathf.FloorToInt(relPos.y * ppu);

        if (x < 0 || x >= larghezza || y < 0 || y >= altezza)
            return false;

        // Unity returns pixels row by row from the bottom, so row y starts at index y * width.
        Color32 col = pixelData[y * larghezza + x];
        return col.a > 0;
    }
}
