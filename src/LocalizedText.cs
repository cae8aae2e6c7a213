using UnityEngine;
using TMPro;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Sets a TMP_Text from its key and the current language, and registers itself for global
/// refreshes.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;
    
    /// <summary>
    /// Static registry of live instances so a language change can update them all.
    /// </summary>
    private static HashSet<LocalizedText> allTexts = new HashSet<LocalizedText>();
    private TMP_Text uiText;

    void Start()
    {
        uiText = GetComponent<TMP_Text>();
        if (uiText == null)
        {
            Debug.LogError("LocalizedText: Nessun componente TMP_Text trovato su " + gameObject.name);
            // Without a TMP_Text the component never registers and never updates.
            return;
        }

        // Registra questo componente
        allTexts.Add(this);
        
        // Aggiorna il testo
        UpdateText();
    }

    void OnDestroy()
    {
        // Rimuovi dal set quando distrutto
        allTexts.Remove(this);
    }

    public void UpdateText()
    {
        // No-op until both the manager and the text component are available.
        if (LanguageManager.Instance == null || uiText == null) return;
        uiText.text = Localization.GetText(key, LanguageManager.Instance.currentLanguage);
    }

    // Metodo statico per aggiornare tutti i testi localizzati
    public static void UpdateAllTexts()
    {
        // Pulisci componenti distrutti
        allTexts.RemoveWhere(t => t == null);
        
        // Aggiorna tutti i testi registrati
        foreach (var localizedText in allTexts.ToList()) // ToList per evitare modifiche durante l'iterazione
        {
            // Null-conditional covers any entry destroyed after the cleanup above.
            localizedText?.UpdateText();
        }
    }
}
