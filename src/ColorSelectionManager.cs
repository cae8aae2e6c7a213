/*
 * Holds Player 1's chosen color in one object that survives scene changes and is reached through
 * the static Instance. Awake keeps the first copy and destroys any later ones. Whenever the scene
 * "MenuIniziale" loads, the choice goes back to defaultColor, and the color buttons under
 * PacifyPanel/SelectColorP1 are wired again to SelectColor in their hierarchy order. Stored colors
 * always have alpha 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ColorSelectionManager : MonoBehaviour
{
    public static ColorSelectionManager Instance;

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
        // Only the kept instance subscribed to sceneLoaded, so only it has a handler to remove.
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
            Debug.Log("Player 1 - Colori resettati per nuovo caricamento scena");
            
            // Ricollega bottoni dopo il caricamento della scena
            ReconnectButtons();
        }
    }

    private void ReconnectButtons()
    {
        // GameObject.Find returns only active objects, so if PacifyPanel is inactive when the
        // scene loads, no button is rewired.
        GameObject pacifyPanel = GameObject.Find("PacifyPanel");
        if (pacifyPanel == null) return;
        
        Transform selectP1 = pacifyPanel.transform.Find("SelectColorP1");
        if (selectP1 == null) return;
        
        Button[] buttons = selectP1.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length && i < availableColors.Length; i++)
        {
            // Copying i gives each lambda its own value. Capturing i itself would make every
            // button call SelectColor with the final loop value, which is 5 with five colors, and
            // the range check ignores that index.
            int index = i;
            buttons[i].onClick.RemoveAllListeners();
            buttons[i].onClick.AddListener(() => SelectColor(index));
        }
        
        Debug.Log($"Player 1 - Ricollegati {buttons.Length} bottoni");
    }

    public void ResetToDefault()
    {
        Color opaqueDefault = defaultColor;
        opaqueDefault.a = 1f;
        selectedColor = opaqueDefault;
        
        Debug.Log($"Player 1 - Colore resettato a default: {selectedColor}");
    }

    public void SelectColor(int index)
    {
        // An out-of-range index, including any index when availableColors is empty, leaves
        // selectedColor unchanged.
        if (index < 0 || index >= availableColors.Length) return;
        
        Color opaqueColor = availableColors[index];
        opaqueColor.a = 1f; // sempre opaco
        selectedColor = opaqueColor;
        
        Debug.Log($"Player 1 - Colore selezionato: {selectedColor}");
    }
}
