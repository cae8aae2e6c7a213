/*
 * Places a UI element at a fixed anchored position taken from two inspector values. OnEnable
 * caches the RectTransform, Start applies the values once, and Update reapplies them whenever they
 * differ from the last applied pair. Edits made in play mode therefore take effect live.
 */
using UnityEngine;

public class MobileOffsetApplier : MonoBehaviour
{
    [Header("Offset per dispositivi mobili")]
    public float offsetMobileX = 0f;
    public float offsetMobileY = 0f;

    private RectTransform rectTransform;
    private float lastOffsetX;
    private float lastOffsetY;

    void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
        
        if (rectTransform == null)
        {
            Debug.LogError("Il GameObject non ha un componente RectTransform!", gameObject);
            enabled = false;
            return;
        }
    }

    void Start()
    {
        ApplyOffset();
    }

    void Update()
    {
        // Controlla se i valori sono cambiati (utile per debug live)
        if (Application.isPlaying)
        {
            // The last-applied fields start at zero, so nonzero offsets are applied here again on
            // the first frame. Later frames act only when a value changes.
            if (offsetMobileX != lastOffsetX || offsetMobileY != lastOffsetY)
            {
                ApplyOffset();
                lastOffsetX = offsetMobileX;
                lastOffsetY = offsetMobileY;
            }
        }
    }

    public void ApplyOffset()
    {
        if (rectTransform == null)
            return;

        Vector2 pos = rectTransform.anchoredPosition;
        
        // SOSTITUISCE la posizione X e Y con gli offset inseriti
        pos.x = offsetMobileX;
        pos.y = offsetMobileY;
        
        rectTransform.anchoredPosition = pos;
    }
}
