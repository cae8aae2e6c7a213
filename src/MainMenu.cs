/*
 * Drives the menu panels in the scene. Start shows only the title panel, and each public method
 * hides and shows panels, then points the MenuKeyboardController at the matching MenuPanelData so
 * keyboard navigation follows the visible panel. The title closes either directly or after two
 * Mark presses in a row from the same player. Opening the pacify panel also resets both players'
 * colors and the states of its MenuControllers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    [Header("Panels")]
    public GameObject titlePanel;
    public GameObject selectNamePanel;
    public GameObject mainMenuPanel;
    public GameObject languagePanel;
    public GameObject panelPacify;

    [Header("Controller Reference")]
    public MenuKeyboardController keyboardController;

    // Gestione conteggio per Player 1 e 2
    private int markButtonCallCount = 0;
    /// <summary>
    /// -1 stands for no player, and it is the value the counter goes back to after the title
    /// closes.
    /// </summary>
    private int lastPlayerId = -1;

    void Start()
    {
        // Inizializza rotazioni per tutti i pannelli
        if (keyboardController != null)
        {
            // InitializeRotations records each panel's current angle as its unrotated one.
            // MenuKeyboardController.Start makes the same calls, and whichever runs later records
            // the angle again.
            if (keyboardController.mainMenuPanelData != null)
                keyboardController.mainMenuPanelData.InitializeRotations();
            if (keyboardController.languagePanelData != null)
                keyboardController.languagePanelData.InitializeRotations();
            if (keyboardController.pacifyPanelData != null)
                keyboardController.pacifyPanelData.InitializeRotations();
            if (keyboardController.titlePanelData != null)
                keyboardController.titlePanelData.InitializeRotations();
            if (keyboardController.selectNamePanelData != null)
                keyboardController.selectNamePanelData.InitializeRotations();
        }

        titlePanel.SetActive(true);
        selectNamePanel.SetActive(false);
        mainMenuPanel.SetActive(false);
        languagePanel.SetActive(false);
        panelPacify.SetActive(false);
    }

    public void PlayGame()
    {
        // The returned load operation is not kept, so the scene switches whenever loading
        // finishes.
        SceneManager.LoadSceneAsync("Ready");
    }
    public void RestartMainMenu()
    {
        // Reloading this scene makes both color managers reset their colors and rebind their
        // buttons through their sceneLoaded handlers.
        SceneManager.LoadSceneAsync("MenuIniziale");
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void CloseTitleAndOpenMainMenu()
    {
        titlePanel.SetActive(false);
        mainMenuPanel.SetActive(true);
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.mainMenuPanelData);
    }

    // Metodo generico per gestire ENTRAMBI i Mark buttons
    public void CloseTitleForMarkButton(int playerId)
    {
        // Reset se è un player diverso
        if (playerId != lastPlayerId)
        {
            // Trace: Player 1 presses (count 1); Player 2 presses (new id, so count 0 then 1);
            // Player 2 presses again (count 2) and the title closes. Two presses in a row by the
            // same player are needed.
            markButtonCallCount = 0;
            lastPlayerId = playerId;
        }
        
        // While the title is already hidden, presses still raise the count, which resets only when
        // the other player presses.
        markButtonCallCount++;
        
        // Solo alla seconda pressione chiudi il titolo
        if (titlePanel.activeInHierarchy && markButtonCallCount >= 2)
        {
            titlePanel.SetActive(false);
            mainMenuPanel.SetActive(true);
            if (keyboardController != null)
                keyboardController.SetActivePanel(keyboardController.mainMenuPanelData);
            
            // Reset dopo uso
            markButtonCallCount = 0;
            lastPlayerId = -1;
        }
    }

    public void CloseTitleForPlayer1()
    {
        CloseTitleForMarkButton(0);
    }

    public void CloseTitleForPlayer2()
    {
        CloseTitleForMarkButton(1);
    }

    public void OpenSelectNamePanel()
    {
        mainMenuPanel.SetActive(false);
        selectNamePanel.SetActive(true);
        languagePanel.SetActive(false);
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.selectNamePanelData);
    }

    public void CloseSelectNamePanel()
    {
        selectNamePanel.SetActive(false);
        mainMenuPanel.SetActive(true);
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.mainMenuPanelData);
    }

    public void OpenLanguageMenu()
    {
        mainMenuPanel.SetActive(false);
        languagePanel.SetActive(true);
        panelPacify.SetActive(false);
        selectNamePanel.SetActive(false);
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.languagePanelData);
    }

    public void OpenPacifyPanel()
    {
        mainMenuPanel.SetActive(false);
        languagePanel.SetActive(false);
        panelPacify.SetActive(true);
        selectNamePanel.SetActive(false);

        // Reset dei colori quando si apre il pannello
        if (ColorSelectionManager.Instance != null)
        {
            ColorSelectionManager.Instance.ResetToDefault();
        }
        if (ColorSelectionManagerP2.Instance != null)
        {
            ColorSelectionManagerP2.Instance.ResetToDefault();
        }

        // Reset degli stati visivi dei bottoni
        var pacifyControllers = panelPacify.GetComponentsInChildren<MenuController>(true);
        // The true argument includes inactive children, so every MenuController under the pacify
        // panel is reached even if hidden.
        foreach (var controller in pacifyControllers)
        {
            controller.ResetActivatedState();
        }

        // The keyboard controller is pointed here last, after the resets, and starts on the
        // panel's first button.
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.pacifyPanelData);
    }

    public void BackToMainMenu()
    {
        languagePanel.SetActive(false);
        panelPacify.SetActive(false);
        selectNamePanel.SetActive(false);
        mainMenuPanel.SetActive(true);
        if (keyboardController != null)
            keyboardController.SetActivePanel(keyboardController.mainMenuPanelData);
    }
}
