/*
 * Turns pointer presses and drags on a round UI pad into a Direction vector of length at most 1,
 * and moves the pad's first child as the handle. A press takes the same path as a drag, and
 * release recentres the handle and zeroes Direction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VirtualJoystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    private RectTransform background;
    private RectTransform handle;
    public Vector2 Direction { get; private set; }

    private void Start()
    {
        background = GetComponent<RectTransform>();
        handle = transform.GetChild(0).GetComponent<RectTransform>();
        ResetJoystick();
    }

    public void OnPointerDown(PointerEventData eventData) => OnDrag(eventData);

    public void OnPointerUp(PointerEventData eventData) => ResetJoystick();

    public void OnDrag(PointerEventData eventData)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(background, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
        {
            // A 200-wide pad gives radius 100, so a touch at (150, 0) is clamped to (100, 0) and
            // yields Direction (1, 0).
            float radius = background.sizeDelta.x / 2;
            if (localPoint.magnitude > radius)
                localPoint = localPoint.normalized * radius;

            handle.anchoredPosition = localPoint;
            Direction = localPoint / radius;
        }
    }

    private void ResetJoystick()
    {
        Direction = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }
}
