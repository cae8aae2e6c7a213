/*
 * Makes a button act as an on-screen key. It shows its key string as the label and, while selected
 * in the EventSystem, appends that string to the target input on Space or X.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class VirtualKeyboardButton : MonoBehaviour
{
    public string key;
    public TMP_InputField targetInput;

    private Button button;

    void Start()
    {
        // A Button on the same object is required, because its result is used without a check.
        button = GetComponent<Button>();

        TMP_Text txt = button.GetComponentInChildren<TMP_Text>();
        if (txt != null)
        {
            txt.text = key;
        }
    }

    void Update()
    {
        // Only the currently selected button reacts, so navigation decides which key types.
        if (EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.X))
            {
                if (targetInput != null)
                {
                    targetInput.text += key;
                }
            }
        }
    }
}
