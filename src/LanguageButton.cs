/*
 * Sends this button's languageCode to the shared LanguageManager when clicked, and logs an error
 * if no manager exists yet.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour
{
    public string languageCode; 

    public void OnClick()
    {
        if (LanguageManager.Instance != null)
        {
            LanguageManager.Instance.SetLanguage(languageCode);
        }
        else
        {
            Debug.LogError("LanguageManager.Instance è null!");
        }
    }
}
