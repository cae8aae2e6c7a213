/*
 * Logs, once at start, the world-space width and height of the object's sprite. The size comes
 * from the renderer's bounds, so it includes the object's scale.
 */
using UnityEngine;

public class PrintSpriteSize : MonoBehaviour
{
    void Start()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        
        if (sr != null && sr.sprite != null)
        {
            Bounds bounds = sr.bounds;
            
            Debug.Log("╔════════════════════════════════════╗");
            Debug.Log("║   DIMENSIONI SPRITE PER TILED     ║");
            Debug.Log("╠════════════════════════════════════╣");
            Debug.Log("║ Width:  " + bounds.size.x);
            Debug.Log("║ Height: " + bounds.size.y);
            Debug.Log("╚════════════════════════════════════╝");
            // The color and b tags are rich text that the Unity console renders.
            Debug.Log("<color=green><b>COPIA QUESTI VALORI:</b></color>");
            Debug.Log("<color=yellow>Width = " + bounds.size.x + "</color>");
            Debug.Log("<color=yellow>Height = " + bounds.size.y + "</color>");
        }
        else
        {
            Debug.LogError("SpriteRenderer o Sprite non trovato!");
        }
    }
}
