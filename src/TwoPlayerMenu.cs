/*
 * Runs a keyboard-only menu and two on-screen letter keyboards, one per player, from a single
 * Update. While neither player is typing, W/S or the arrows move the yellow highlight over
 * menuButtons, Space or X clicks it, A opens Player 1's keyboard and LeftArrow opens Player 2's.
 * An open keyboard is a flat list of buttons stepped with that player's direction keys; its
 * confirm key types the key's label, deletes with BACK or closes with OK. Because the menu branch
 * is skipped while either player types, only one keyboard can be open at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TwoPlayerMenu : MonoBehaviour
{
    [Header("Menu")]
    public Button[] menuButtons;
    /// <summary>
    /// Wraps in both directions; HighlightMenu shows it by setting that button's normalColor.
    /// </summary>
    private int menuIndex = 0;

    [Header("Player 1")]
    public InputField player1Input;
    public Button[] keyboard1Buttons;
    private int p1KeyIndex = 0;
    /// <summary>
    /// True while Player 1's keyboard is open; the menu ignores input until OK clears it.
    /// </summary>
    private bool p1Typing = false;

    [Header("Player 2")]
    public InputField player2Input;
    public Button[] keyboard2Buttons;
    private int p2KeyIndex = 0;
    private bool p2Typing = false;

    void Start()
    {
        HighlightMenu();
        // Both keyboards start hidden, with the first menu button highlighted.
        SetKeyboardActive(false, keyboard1Buttons);
        SetKeyboardActive(false, keyboard2Buttons);
    }

    void Update()
    {
        // A keyboard opened this frame does not read the key that opened it as a move.
        bool p1WasTyping = p1Typing, p2WasTyping = p2Typing;

        // MENU
        if (!p1Typing && !p2Typing && menuButtons.Length > 0)
        {
            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Adding Length before % keeps the result non-negative: with 4 buttons, up from 0
                // gives (0 - 1 + 4) % 4 = 3.
                menuIndex = (menuIndex - 1 + menuButtons.Length) % menuButtons.Length;
                HighlightMenu();
            }
            if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                menuIndex = (menuIndex + 1) % menuButtons.Length;
                HighlightMenu();
            }
            // Space and X are also the keyboards' confirm keys, but this branch only runs while no
            // keyboard is open.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.X))
            {
                menuButtons[menuIndex].onClick.Invoke();
            }
            if (Input.GetKeyDown(KeyCode.A) && keyboard1Buttons.Length > 0)
            {
                StartTyping(player1Input, keyboard1Buttons, ref p1Typing, ref p1KeyIndex);
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) && keyboard2Buttons.Length > 0)
            {
                StartTyping(player2Input, keyboard2Buttons, ref p2Typing, ref p2KeyIndex);
            }
        }

        // PLAYER 1 KEYBOARD
        if (p1WasTyping && keyboard1Buttons.Length > 0)
        {
            HandleKeyboardInput(player1Input, keyboard1Buttons, ref p1Typing, ref p1KeyIndex,
                KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Space);
        }

        // PLAYER 2 KEYBOARD
        if (p2WasTyping && keyboard2Buttons.Length > 0)
        {
            HandleKeyboardInput(player2Input, keyboard2Buttons, ref p2Typing, ref p2KeyIndex,
                KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.X);
        }
    }

    void HighlightMenu()
    {
        for (int i = 0; i < menuButtons.Length; i++)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back for the change to
            // apply.
            ColorBlock colors = menuButtons[i].colors;
            colors.normalColor = (i == menuIndex) ? Color.yellow : Color.white;
            menuButtons[i].colors = colors;
        }
    }

    // Attiva/disattiva la tastiera
    void SetKeyboardActive(bool active, Button[] keyboard)
    {
        foreach (var btn in keyboard)
            btn.gameObject.SetActive(active);
    }

    // Avvia la digitazione e resetta tutto
    void StartTyping(InputField input, Button[] keyboard, ref bool typingFlag, ref int keyIndex)
    {
        // Opening a keyboard clears that player's field and puts the cursor on the first key.
        typingFlag = true;
        keyIndex = 0;
        SetKeyboardActive(true, keyboard);
        input.text = "";
        HighlightKey(keyboard, keyIndex);
    }

    // Gestisce l'input della tastiera sullo schermo
    void HandleKeyboardInput(InputField input, Button[] keyboard, ref bool typingFlag, ref int keyIndex,
        KeyCode up, KeyCode down, KeyCode left, KeyCode right, KeyCode confirm)
    {
        if (Input.GetKeyDown(up))
        {
            // Up and left both step back, while down and right both step forward, so the keyboard
            // acts as one wrapping list.
            keyIndex = (keyIndex - 1 + keyboard.Length) % keyboard.Length;
            HighlightKey(keyboard, keyIndex);
        }
        if (Input.GetKeyDown(down))
        {
            keyIndex = (keyIndex + 1) % keyboard.Length;
            HighlightKey(keyboard, keyIndex);
        }
        if (Input.GetKeyDown(left))
        {
            keyIndex = (keyIndex - 1 + keyboard.Length) % keyboard.Length;
            HighlightKey(keyboard, keyIndex);
        }
        if (Input.GetKeyDown(right))
        {
            keyIndex = (keyIndex + 1) % keyboard.Length;
            HighlightKey(keyboard, keyIndex);
        }

        if (Input.GetKeyDown(confirm))
        {
            // The key's action comes from its child Text label: BACK and OK must match exactly,
            // and any other label is appended as typed text.
            string ch = keyboard[keyIndex].GetComponentInChildren<Text>().text;
            if (ch == "BACK")
            {
                // BACK on an empty field does nothing.
                if (input.text.Length > 0)
                    input.text = input.text.Substring(0, input.text.Length - 1);
            }
            else if (ch == "OK")
            {
                // Clears the caller's flag through the ref parameter; the menu branch already ran
                // this frame, so menu input resumes on the next one.
                typingFlag = false;
                SetKeyboardActive(false, keyboard);
            }
            else
            {
                input.text += ch;
            }
        }
    }

    // Evidenzia il tasto selezionato sulla tastiera
    void HighlightKey(Button[] keyboard, int index)
    {
        for (int i = 0; i < keyboard.Length; i++)
        {
            ColorBlock colors = keyboard[i].colors;
            colors.normalColor = (i == index) ? Color.yellow : Color.white;
            keyboard[i].colors = colors;
        }
    }

    // Carica la scena di gioco
    public void PlayGame()
    {
        // Loads the scene at build index 1 without blocking.
        SceneManager.LoadSceneAsync(1);
    }

    // Esce dal gioco
    public void QuitGame()
    {
        // Has no effect when running inside the Unity editor.
        Application.Quit();
    }
}
