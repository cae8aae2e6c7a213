/*
 * Copies one of two players' chosen colors onto this object at start, and again after each frame's
 * updates when the per-frame flag is on. The player type picks which color-selection singleton is
 * read. The color is forced to full opacity. It goes to a UI Image if one is present; otherwise it
 * goes to sprite renderers.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApplySelectedColor : MonoBehaviour
{
    public enum PlayerType { Player1, Player2 }

    [Header("Player")]
    public PlayerType playerType = PlayerType.Player1;

    [Tooltip("Se attivo, aggiorna il colore ogni frame")]
    public bool forceUpdateEveryFrame = false;

    private Color currentColor;

    void Start()
    {
        ApplyColor();
    }

    void LateUpdate()
    {
        // Aggiorna ogni frame se richiesto
        if (forceUpdateEveryFrame)
        {
            ApplyColor();
        }
    }

    void ApplyColor()
    {
        // Ottieni il colore dal manager corretto
        if (playerType == PlayerType.Player1)
        {
            // If the matching manager is missing, nothing is changed and the object keeps its
            // current color.
            if (ColorSelectionManager.Instance == null) return;
            currentColor = ColorSelectionManager.Instance.selectedColor;
        }
        else
        {
            if (ColorSelectionManagerP2.Instance == null) return;
            currentColor = ColorSelectionManagerP2.Instance.selectedColor;
        }

        currentColor.a = 1f;

        Image img = GetComponent<Image>();

        if (img != null)
        {
            img.color = currentColor;
        }
        else
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
                sr.color = currentColor;

            // GetComponentsInChildren also returns this object's own renderer, so the renderer set
            // above is set again here. Children are colored even when this object has no
            // SpriteRenderer.
            SpriteRenderer[] childSprites = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer spriteChild in childSprites)
            {
                spriteChild.color = currentColor;
            }
        }
    }
}
