using UnityEngine;

public class SimpleCameraBounds : MonoBehaviour
{
    [Header("Settings")]
    public float margin = 0.05f; // Viewport margin (0-0.5 range). 0.05 = 90% screen

    private Camera cam;
    private Rigidbody2D rb;

    void Start()
    {
        // Falls back to any camera when none is tagged MainCamera. Without a camera the player is
        // never clamped.
        cam = Camera.main;
        if (cam == null)
        {
            cam = FindObjectOfType<Camera>();
        }
        
        // Try to get Rigidbody to stop it if it hits the wall
        rb = GetComponent<Rigidbody2D>();
    }

    void LateUpdate() // Runs AFTER movement logic
    {
        if (cam == null) return;

        // 1. Where is the player right now?
        Vector3 pos = transform.position;
        
        // 2. Convert to Screen Space (0 to 1)
        // (0,0) is Bottom-Left, (1,1) is Top-Right
        Vector3 viewportPos = cam.WorldToViewportPoint(pos);

        // 3. Clamp it! Forces X and Y to stay between margin and (1-margin)
        viewportPos.x = Mathf.Clamp(viewportPos.x, margin, 1 - margin);
        viewportPos.y = Mathf.Clamp(viewportPos.y, margin, 1 - margin);

        // 4. Convert back to World Space
        Vector3 clampedPos = cam.ViewportToWorldPoint(viewportPos);
        clampedPos.z = pos.z; // Restore original depth

        // 5. Apply it if we moved
        if (Vector3.Distance(pos, clampedPos) > 0.01f) // Use a small threshold to avoid jitter
        {
            transform.position = clampedPos;
            
            // Azzera la velocità se ha toccato il bordo
            if (rb != null)
            {
                // Both axes are zeroed, so movement along the edge also stops.
                rb.linearVelocity = Vector2.zero;
            }
        }
    }
}
