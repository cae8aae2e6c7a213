/*
 * Keeps this object inside the camera view after each frame's movement by clamping its viewport
 * position away from the edges, leaving its Z unchanged.
 */
using UnityEngine;

public class ClampToCamera2D : MonoBehaviour
{
    public Camera cam;
    public float margin = 0.05f;

    void Start()
    {
        if (cam == null)
            cam = Camera.main;
    }

    void LateUpdate()
    {
        Vector3 viewportPos = cam.WorldToViewportPoint(transform.position);

        // With margin 0.05 the object stays within the middle 90% of the view on each axis.
        viewportPos.x = Mathf.Clamp(viewportPos.x, margin, 1f - margin);
        viewportPos.y = Mathf.Clamp(viewportPos.y, margin, 1f - margin);

        Vector3 clampedWorldPos = cam.ViewportToWorldPoint(viewportPos);
        clampedWorldPos.z = transform.position.z; // mantieni Z originale
        transform.position = clampedWorldPos;
    }
}
