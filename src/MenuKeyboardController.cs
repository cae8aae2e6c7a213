/*
 * Lets two players share one menu from the keyboard. One player holds control at a time, moving
 * through the current MenuPanelData's buttons and pressing the highlighted one, and the other can
 * take control with their own key. Handing over control turns every registered panel to face the
 * new owner and recolors the two indicator buttons. SetActivePanel, which MainMenu calls on each
 * panel change, picks the buttons to navigate; passing null turns navigation off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuKeyboardController : MonoBehaviour
{
    [System.Serializable]
    public enum ControlOwner
    {
        Player1,
        Player2
    }

    [Header("Menu State")]
    public bool menuActive = true;

    [Header("Controller Setup")]
    public ControlOwner activeController = ControlOwner.Player1;

    [Header("Player Indicator Buttons")]
    public Button player1Button;
    public Button player2Button;

    [Header("Panel References")]
    public MenuPanelData titlePanelData;
    public MenuPanelData selectNamePanelData;
    public MenuPanelData mainMenuPanelData;
    public MenuPanelData languagePanelData;
    public MenuPanelData pacifyPanelData;

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip scrollSound;

    [Header("Root Control")]
    public GameObject menuRoot;

    private MenuPanelData currentPanelData;
    /// <summary>
    /// Position in currentPanelData.buttons; SetActivePanel sets it to 0, and Move wraps it at both
    /// ends.
    /// </summary>
    private int index;

    void Start()
    {
        // The rotation applied here reads values that InitializeRotations fills in, which for
        // titlePanelData happens on the next lines or earlier in MainMenu.Start.
        if (menuActive)
            SetActivePanel(titlePanelData);

        titlePanelData?.InitializeRotations();
        selectNamePanelData?.InitializeRotations();
        mainMenuPanelData?.InitializeRotations();
        languagePanelData?.InitializeRotations();
        pacifyPanelData?.InitializeRotations();

        // Aggiungi listener ai bottoni indicatore
        if (player1Button != null)
            player1Button.onClick.AddListener(() => SwitchToPlayer(ControlOwner.Player1));
        
        if (player2Button != null)
            player2Button.onClick.AddListener(() => SwitchToPlayer(ControlOwner.Player2));

        UpdatePlayerIndicators();
    }

    void Update()
    {
        // Controlla se il menu è visibile
        if (menuRoot == null || !menuRoot.activeInHierarchy)
            return;

        // Se menu non attivo, non processare input
        if (!menuActive)
            return;

        // Switch controller: X per Player 1, Spazio per Player 2
        if (Input.GetKeyDown(KeyCode.X) && activeController != ControlOwner.Player1)
        {
            SwitchToPlayer(ControlOwner.Player1);
            // Returning stops the same X press from also reaching HandlePlayer1 and clicking a
            // button in this frame. Once Player 1 holds control, X falls through and acts as Mark.
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Space) && activeController != ControlOwner.Player2)
        {
            SwitchToPlayer(ControlOwner.Player2);
            return;
        }

        // Se non ci sono bottoni nel pannello corrente, esci
        if (currentPanelData == null || currentPanelData.buttons == null || currentPanelData.buttons.Length == 0)
            return;

        // Gestisci input in base al controller attivo
        if (activeController == ControlOwner.Player1)
            HandlePlayer1();
        else
            HandlePlayer2();
    }

    private void SwitchToPlayer(ControlOwner player)
    {
        if (activeController == player)
            return;

        activeController = player;
        PlayChangeSound();
        // All panels are turned, not just the current one, so a hidden panel already faces the new
        // owner when it opens.
        UpdateAllPanelsRotation();
        UpdatePlayerIndicators();
    }

    private void UpdatePlayerIndicators()
    {
        // Aggiorna colore bottone Player 1
        if (player1Button != null)
        {
            // ColorBlock is a struct, so it must be copied, edited and assigned back; setting
            // normalColor on player1Button.colors directly does not compile.
            ColorBlock colors = player1Button.colors;
            colors.normalColor = (activeController == ControlOwner.Player1) 
                ? new Color(0.2f, 0.8f, 0.2f) // Verde per attivo
                : Color.white;
            player1Button.colors = colors;
        }

        // Aggiorna colore bottone Player 2
        if (player2Button != null)
        {
            ColorBlock colors = player2Button.colors;
            colors.normalColor = (activeController == ControlOwner.Player2) 
                ? new Color(0.2f, 0.5f, 1f) // Azzurro per attivo
                : Color.white;
            player2Button.colors = colors;
        }
    }

    /// <summary>
    /// Mark calls onClick.Invoke directly, which runs the listeners without the Button's own
    /// interactable check.
    /// </summary>
    private void HandlePlayer1()
    {
        // W and S pressed in the same frame cancel out: the selection moves down, then back up,
        // and the scroll sound plays twice.
        if (Input.GetKeyDown(KeyCode.S)) Move(1);
        if (Input.GetKeyDown(KeyCode.W)) Move(-1);

        // X = Mark per Player 1
        if (Input.GetKeyDown(KeyCode.X))
            currentPanelData.buttons[index].onClick.Invoke();
    }

    private void HandlePlayer2()
    {
        if (Input.GetKeyDown(KeyCode.DownArrow)) Move(1);
        if (Input.GetKeyDown(KeyCode.UpArrow))   Move(-1);

        // Spazio = Mark per Player 2
        if (Input.GetKeyDown(KeyCode.Space))
            currentPanelData.buttons[index].onClick.Invoke();
    }

    private void Move(int dir)
    {
        if (!menuActive || currentPanelData == null)
            return;

        // Wrap example with 3 buttons: from 0, Move(-1) gives -1, which wraps to 2; from 2,
        // Move(1) gives 3, which wraps to 0.
        index += dir;
        
        // Wrap around
        if (index < 0)
            index = currentPanelData.buttons.Length - 1;
        if (index >= currentPanelData.buttons.Length)
            index = 0;

        SelectButton();
        PlayScrollSound();
    }

    private void SelectButton()
    {
        // Se menu non attivo o no bottoni, non fare nulla
        if (!menuActive || currentPanelData == null || 
            currentPanelData.buttons == null || currentPanelData.buttons.Length == 0)
            return;

        // Clearing first forces a fresh select event, since the EventSystem ignores a request to
        // select the object that is already selected.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(currentPanelData.buttons[index].gameObject);
    }

    public void SetActivePanel(MenuPanelData panelData)
    {
        // Null is how CloseMenu turns navigation off. With menuActive false, Update ignores every
        // key, including the player switch keys.
        if (panelData == null)
        {
            menuActive = false;
            currentPanelData = null;
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }

        menuActive = true;
        currentPanelData = panelData;
        index = 0;
        // The new panel is turned to match the current owner at once, so it never opens facing the
        // other player.
        UpdatePanelRotation(panelData);
        SelectButton();
    }

    // -------------------- OPEN / CLOSE MENU ------------------------

    public void OpenMenu(MenuPanelData panelData)
    {
        SetActivePanel(panelData);
        if (menuRoot != null)
            menuRoot.SetActive(true);
    }

    public void CloseMenu()
    {
        SetActivePanel(null);
        if (menuRoot != null)
            menuRoot.SetActive(false);
    }

    private void UpdateAllPanelsRotation()
    {
        if (titlePanelData != null)
            UpdatePanelRotation(titlePanelData);
        if (selectNamePanelData != null)
            UpdatePanelRotation(selectNamePanelData);
        if (mainMenuPanelData != null)
            UpdatePanelRotation(mainMenuPanelData);
        if (languagePanelData != null)
            UpdatePanelRotation(languagePanelData);
        if (pacifyPanelData != null)
            UpdatePanelRotation(pacifyPanelData);
    }

    private void UpdatePanelRotation(MenuPanelData panelData)
    {
        if (panelData == null || panelData.panelToRotate == null)
            return;

        // Player 1 gets the recorded default angle and Player 2 gets the default plus
        // rotationAngle; with 180, a panel at z 0 turns to z 180.
        panelData.panelToRotate.localEulerAngles =
            activeController == ControlOwner.Player1 
            ? panelData.defaultRotation 
            : panelData.rotatedRotation;
    }

    private void PlayChangeSound()
    {
        if (!menuActive || audioSource == null)
            return;

        audioSource.Play();
    }

    private void PlayScrollSound()
    {
        if (!menuActive || currentPanelData == null || 
            audioSource == null || scrollSound == null)
            return;

        audioSource.PlayOneShot(scrollSound);
    }
}
