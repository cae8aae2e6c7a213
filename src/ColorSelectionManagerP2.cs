/*
 * Player 2's counterpart of ColorSelectionManager, with its own static Instance so both can exist
 * side by side across scenes. The first copy persists and later ones are destroyed. Loading
 * "MenuIniziale" resets selectedColor to an opaque defaultColor and binds the buttons under
 * PacifyPanel/SelectColorP2 to SelectColor in hierarchy order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ColorSelectionManagerP2 : MonoBehaviour
{
    public static ColorSelectionManagerP2 Instance;

    [Header("Colori disponibili")]
    public Color[] availableColors = new Color[5];
    public Color defaultColor = Color.white;

    public Color selectedColor;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Reset forzato all'avvio
            ResetToDefault();
            // Aggiungi event per nuovi caricamenti
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MenuIniziale")
        {
            ResetToDefault();
            Debug.Log("Player 2 - Colori resettati per nuovo caricamento scena");
            
            // Ricollega bottoni dopo il caricamento della scena
            ReconnectButtons();
        }
    }

    private void ReconnectButtons()
    {
        GameObject pacifyPanel = GameObject.Find("PacifyPanel");
        if (pacifyPanel == null) return;
        
        Transform selectP2 = pacifyPanel.transform.Find("SelectColorP2");
        if (selectP2 == null) return;
        
        Button[] buttons = selectP2.GetComponentsInChildren<Button>(true);
        // Buttons and colors pair by position up to the shorter list. With 6 buttons and 5 colors,
        // buttons 0 to 4 get SelectColor(0) to SelectColor(4), and the sixth keeps its old
        // listeners.
        for (int i = 0; i < buttons.Length && i < availableColors.Length; i++)
        {
            int index = i;
            // RemoveAllListeners clears only listeners added from script, so calls set in the
            // Inspector still run alongside the new one.
            buttons[i].onClick.RemoveAllListeners();
            buttons[i].onClick.AddListener(() => SelectColor(index));
        }
        
        Debug.Log($"Player 2 - Ricollegati {buttons.Length} bottoni");
    }

    public void ResetToDefault()
    {
        // Color is a struct, so changing the copy's alpha leaves defaultColor untouched. For
        // example, (1,1,1,0) is stored as (1,1,1,1).
        Color opaqueDefault = defaultColor;
        opaqueDefault.a = 1f;
        selectedColor = opaqueDefault;
        
        Debug.Log($"Player 2 - Colore resettato a default: {selectedColor}");
    }

    public void SelectColor(int index)
    {
        if (index < 0 || index >= availableColors.Length) return;
        
        Color opaqueColor = availableColors[index];
        opaqueColor.a = 1f; // sempre opaco
        selectedColor = opaqueColor;
        
        Debug.Log($"Player 2 - Colore selezionato: {selectedColor}");
    }
}
