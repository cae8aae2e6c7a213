/*
 * Collects two player names in turn on one shared input field, moving through Player 1, Player 2,
 * then Completed. Enabling the object disables the other menu controllers, the mobile interface
 * and elementsToDisable, resets to Player 1, shows the virtual keyboard and focuses the field two
 * frames later; disabling restores them. Each confirm, from the button or Return/keypad Enter,
 * stores the trimmed text or a default and advances. Player 2's turn turns the panel and the
 * field's text by 180 degrees. Completion writes both names to PlayerPrefs and to
 * MacchiaLabelManager, then calls mainMenu.PlayGame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;

public class SelectNameManager : MonoBehaviour
{
    [Header("UI References")]
    public TMP_InputField nameInputField;
    public TextMeshProUGUI player1InstructionText;
    public TextMeshProUGUI player2InstructionText;
    public Button confirmButton;
    public Button backButton;

    [Header("Player Indicators")]
    public GameObject player1Indicator;
    public GameObject player2Indicator;

    [Header("Controller Reference")]
    public MenuKeyboardController keyboardController;
    public MenuController menuController;
    public MainMenu mainMenu;

    [Header("UI Elements to Disable")]
    public GameObject[] elementsToDisable;

    [Header("Virtual Keyboard")]
    public VirtualKeyboard virtualKeyboard;

    [Header("Panel Rotation")]
    public Transform selectNamePanel;

    [Header("Settings")]
    public int maxNameLength = 20;
    /// <summary>
    /// Used whenever a confirmed name is empty or only whitespace.
    /// </summary>
    public string defaultPlayer1Name = "Player 1";
    public string defaultPlayer2Name = "Player 2";

    /// <summary>
    /// Empty until that player confirms; the getters fall back to the defaults while it is empty.
    /// </summary>
    private string player1Name = "";
    private string player2Name = "";

    private InputState currentState = InputState.WaitingForPlayer1;

    /// <summary>
    /// Cached in Start so RotateInputFieldContent can turn the text and placeholder; null until
    /// then.
    /// </summary>
    private TextMeshProUGUI inputTextComponent;
    private TextMeshProUGUI placeholderComponent;

    [Header("Mobile Interface")]
    public GameObject mobileInterface;

    /// <summary>
    /// In Completed, LateUpdate no longer grabs focus, and neither OnConfirmClicked nor Return in
    /// Update changes anything.
    /// </summary>
    private enum InputState
    {
        WaitingForPlayer1,
        WaitingForPlayer2,
        Completed
    }

    void Start()
    {
        if (nameInputField != null)
        {
            nameInputField.characterLimit = maxNameLength;
            nameInputField.onValueChanged.AddListener(OnInputChanged);

            inputTextComponent = nameInputField.textComponent as TextMeshProUGUI;
            // Looked up by this child path; if it is not found, the placeholder is simply not
            // rotated.
            Transform placeholder = nameInputField.transform.Find("Text Area/Placeholder");
            if (placeholder != null)
            {
                placeholderComponent = placeholder.GetComponent<TextMeshProUGUI>();
            }
        }

        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmClicked);
        }

        // OnEnable runs before Start on the first enable, while the text components are not yet
        // cached; this second reset applies the rotation reset with them in place.
        ResetToPlayer1();
    }

    void OnEnable()
    {
        if (mobileInterface != null)
            mobileInterface.SetActive(false);

        if (keyboardController != null)
            keyboardController.menuActive = false;

        if (menuController != null)
            menuController.enabled = false;

        // A foreach over a null array throws, so elementsToDisable must be assigned, even if it is
        // empty.
        foreach (GameObject obj in elementsToDisable)
        {
            if (obj != null)
                obj.SetActive(false);
        }

        ResetToPlayer1();

        if (virtualKeyboard != null)
        {
            virtualKeyboard.Show();
        }

        StartCoroutine(FocusInputFieldDelayed());
    }

    IEnumerator FocusInputFieldDelayed()
    {
        // Focus is taken two frames after enabling, after the changes made in OnEnable.
        yield return null;
        yield return null;

        if (nameInputField != null)
        {
            // EventSystem ignores reselecting the object that is already selected, so clearing
            // first makes the following selection take effect; the caret then goes after any
            // existing text.
            EventSystem.current.SetSelectedGameObject(null);

            nameInputField.ActivateInputField();
            nameInputField.Select();
            nameInputField.caretPosition = nameInputField.text.Length;
        }
    }

    void OnDisable()
    {
        if (mobileInterface != null)
            mobileInterface.SetActive(true);

        if (keyboardController != null)
            keyboardController.menuActive = true;

        if (menuController != null)
            menuController.enabled = true;

        if (virtualKeyboard != null)
            virtualKeyboard.Hide();

        foreach (GameObject obj in elementsToDisable)
        {
            if (obj != null)
                obj.SetActive(true);
        }
    }

    void LateUpdate()
    {
        if (currentState != InputState.Completed && nameInputField != null)
        {
            // Runs after Update, so any click or navigation that moved the selection this frame is
            // undone; the field keeps focus until both names are in.
            if (EventSystem.current?.currentSelectedGameObject != nameInputField.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(nameInputField.gameObject);
                nameInputField.ActivateInputField();
            }
        }
    }

    void Update()
    {
        // While the virtual keyboard is showing, physical Return and Escape are ignored here.
        if (virtualKeyboard != null && virtualKeyboard.gameObject.activeSelf)
            return;

        bool confirmPressed = false;

        if (currentState == InputState.WaitingForPlayer1 || currentState == InputState.WaitingForPlayer2)
        {
            // Without the virtual keyboard the field takes typed text, so X and Space are part of
            // the name; Return and keypad Enter confirm for both players.
            confirmPressed = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        }

        if (confirmPressed)
        {
            OnConfirmClicked();
        }

        // Escape works in every state, including Completed, as long as the virtual keyboard is
        // hidden.
        if (Input.GetKeyDown(KeyCode.Escape) && backButton != null)
        {
            backButton.onClick.Invoke();
        }
    }

    void OnInputChanged(string text)
    {
    }

    public void OnConfirmClicked()
    {
        // Trimming makes whitespace-only input count as empty: "  Ace " is stored as "Ace", and "
        // " becomes the default name.
        string currentInput = nameInputField.text.Trim();

        if (currentState == InputState.WaitingForPlayer1)
        {
            // Save Player 1 name
            player1Name = string.IsNullOrEmpty(currentInput) ? defaultPlayer1Name : currentInput;

            SetupForPlayer2();
        }
        else if (currentState == InputState.WaitingForPlayer2)
        {
            // Save Player 2 name and complete
            player2Name = string.IsNullOrEmpty(currentInput) ? defaultPlayer2Name : currentInput;
            CompleteNameEntry();
        }
    }

    /// <summary>
    /// Used on enable and from ResetNames: clears both names and the field, restores the upright
    /// rotation and hands the virtual keyboard to Player 1.
    /// </summary>
    void ResetToPlayer1()
    {
        // CRITICAL: Set state to Player 1 FIRST
        currentState = InputState.WaitingForPlayer1;

        player1Name = "";
        player2Name = "";

        if (nameInputField != null)
        {
            // Make sure it's active
            nameInputField.gameObject.SetActive(true);

            nameInputField.text = "";
            nameInputField.interactable = true;
            nameInputField.Select();
            nameInputField.ActivateInputField();
        }

        // Reset rotation to 0 (normal)
        RotateInputFieldContent(Vector3.zero);

        // Reset panel rotation to 0
        if (selectNamePanel != null)
        {
            selectNamePanel.localEulerAngles = Vector3.zero;
        }

        // Configure virtual keyboard for Player 1 (WASD controls)
        if (virtualKeyboard != null)
        {
            virtualKeyboard.player1Turn = true;
            virtualKeyboard.targetInput = nameInputField;
        }

        UpdateUI();
    }

    /// <summary>
    /// Only reached from OnConfirmClicked in the Player 1 state; Player 1's name is already stored,
    /// so emptying the field loses nothing.
    /// </summary>
    void SetupForPlayer2()
    {
        // CRITICAL: Set state to Player 2 IMMEDIATELY
        currentState = InputState.WaitingForPlayer2;

        if (nameInputField != null)
        {
            // Clear and prepare for Player 2 input
            nameInputField.text = "";
            nameInputField.interactable = true;
            nameInputField.Select();
            nameInputField.ActivateInputField();
        }

        // CRITICAL: Rotate INPUT FIELD content FIRST (before panel) so text is upside down immediately
        RotateInputFieldContent(new Vector3(0, 0, 180));

        // Rotate entire panel 180 degrees for Player 2
        if (selectNamePanel != null)
        {
            selectNamePanel.localEulerAngles = new Vector3(0, 0, 180);
        }

        // Configure virtual keyboard for Player 2 (Arrows controls)
        if (virtualKeyboard != null)
        {
            virtualKeyboard.player1Turn = false;
            virtualKeyboard.targetInput = nameInputField;
            // Hide followed by Show gives the keyboard a fresh Show after player1Turn has changed.
            virtualKeyboard.Hide();
            virtualKeyboard.Show();
        }

        UpdateUI();
    }

    /// <summary>
    /// Sets only the local rotation of the text and placeholder; either one is skipped if it was
    /// not found.
    /// </summary>
    void RotateInputFieldContent(Vector3 rotation)
    {
        // Rotate the text content
        if (inputTextComponent != null)
        {
            inputTextComponent.transform.localEulerAngles = rotation;
        }

        if (placeholderComponent != null)
        {
            placeholderComponent.transform.localEulerAngles = rotation;
        }
    }

    void CompleteNameEntry()
    {
        // Set first, so LateUpdate stops forcing focus and further confirms are ignored, whatever
        // PlayGame does next.
        currentState = InputState.Completed;

        // Stored under fixed PlayerPrefs keys and saved at once, so the names outlast this scene.
        PlayerPrefs.SetString("Player1Name", player1Name);
        PlayerPrefs.SetString("Player2Name", player2Name);
        PlayerPrefs.Save();

        if (MacchiaLabelManager.Instance != null)
        {
            // Index 0 holds Player 1 and index 1 holds Player 2; if no instance exists, only
            // PlayerPrefs are written.
            MacchiaLabelManager.Instance.NomeTerre[0] = player1Name;
            MacchiaLabelManager.Instance.NomeTerre[1] = player2Name;
        }

        Debug.Log("Nomi salvati - Player1: " + player1Name + ", Player2: " + player2Name);

        if (mainMenu != null)
        {
            mainMenu.PlayGame();
        }
    }

    /// <summary>
    /// One instruction text and indicator is visible while a player types; in Completed all of them
    /// are hidden.
    /// </summary>
    void UpdateUI()
    {
        if (player1InstructionText != null)
            player1InstructionText.gameObject.SetActive(currentState == InputState.WaitingForPlayer1);

        if (player2InstructionText != null)
            player2InstructionText.gameObject.SetActive(currentState == InputState.WaitingForPlayer2);

        if (player1Indicator != null)
            player1Indicator.SetActive(currentState == InputState.WaitingForPlayer1);

        if (player2Indicator != null)
            player2Indicator.SetActive(currentState == InputState.WaitingForPlayer2);
    }

    public string GetPlayer1Name()
    {
        return string.IsNullOrEmpty(player1Name) ? defaultPlayer1Name : player1Name;
    }

    public string GetPlayer2Name()
    {
        return string.IsNullOrEmpty(player2Name) ? defaultPlayer2Name : player2Name;
    }

    /// <summary>
    /// Also clears the stored names, so the getters return the defaults afterwards.
    /// </summary>
    public void ResetNames()
    {
        ResetToPlayer1();
    }

    /// <summary>
    /// Acts at once and does not set the caret position itself.
    /// </summary>
    public void FocusInputField()
    {
        if (nameInputField != null)
        {
            nameInputField.ActivateInputField();
            nameInputField.Select();
        }
    }
}
