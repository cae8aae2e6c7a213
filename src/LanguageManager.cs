/*
 * Keeps one language code for the whole game. The first instance to wake restores it from the
 * PlayerPrefs key "Language", and SetLanguage saves it back there whenever it changes.
 */
using UnityEngine;

public class LanguageManager : MonoBehaviour
{
    public static LanguageManager Instance;
    public string currentLanguage = "EN";

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Carica la lingua salvata o imposta default "EN"
            if (PlayerPrefs.HasKey("Language"))
            {
                currentLanguage = PlayerPrefs.GetString("Language");
                Debug.Log("Lingua caricata da PlayerPrefs: " + currentLanguage);
            }
            else
            {
                Debug.Log("Nessuna lingua salvata, uso default: " + currentLanguage);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetLanguage(string lang)
    {
        Debug.Log("SetLanguage chiamato: " + lang);
        // The code is not checked: a code that Localization lacks, such as "FR", is stored anyway,
        // and texts then show their raw keys.
        currentLanguage = lang;

        PlayerPrefs.SetString("Language", lang);
        PlayerPrefs.Save();
        Debug.Log("Lingua salvata in PlayerPrefs: " + PlayerPrefs.GetString("Language"));

        LocalizedText.UpdateAllTexts();
    }
}
