/*
 * Forwards press and release on a UI element to a chosen player object as StartMarca and StopMarca
 * messages. Holding the button therefore spans the time between the two calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIButtonMarca : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public MonoBehaviour player;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // DontRequireReceiver means no error is raised if the player has no matching method.
        if (player != null)
        {
            // Chiama il metodo sul player
            player.SendMessage("StartMarca", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        if (player != null)
        {
            player.SendMessage("StopMarca", SendMessageOptions.DontRequireReceiver);
        }
    }
}

public class NewBehaviourScript : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
