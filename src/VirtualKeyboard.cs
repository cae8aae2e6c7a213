/*
 * Builds an on-screen keyboard at runtime that types into a TextMeshPro input field, steered by
 * keys on a physical keyboard instead of pointer clicks. Awake builds a grid of buttons once. It
 * makes three letter rows of ten keys, whose labels and visibility UpdateKeyboardLayout rewrites
 * for the current alphabet, plus a fixed row of caps, language, space, backspace and OK keys.
 * Update reads WASD and X, or the arrow keys and Space, depending on player1Turn; it moves a
 * highlight over keyGrid and fires the highlighted button's onClick, which plays a click, runs the
 * key's action and refocuses the field. Alphabet modes are numbered 0 for ABC and then 1, 2, … for
 * the enabled languages in one fixed order, and every method that maps a mode to a language walks
 * that same order. Show must run before any input is handled, since Awake leaves both the panel
 * and this object inactive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class VirtualKeyboard : MonoBehaviour
{
    [Header("Target InputField")]
    public TMP_InputField targetInput;

    [Header("Audio")]
    public AudioClip keyClickClip;

    private readonly List<TextMeshProUGUI> letterLabels = new List<TextMeshProUGUI>();
    /// <summary>
    /// Rows of buttons in build order: indices 0 to 2 are the ten-key letter rows, and the last
    /// entry is the five-key special row, which UpdateKeyboardLayout reaches through keyGrid.Count
    /// - 1.
    /// </summary>
    private readonly List<List<Button>> keyGrid = new List<List<Button>>();
    private readonly string[] specialCharsRow1 = { "à", "è", "é", "ì", "ò", "ù", "!", "?", ".", "," };
    private readonly string[] specialCharsRow2 = { "â", "ê", "î", "ô", "û", ";", ":", "'", "\"", "-" };
    private readonly string[] specialCharsRow3 = { "ä", "ë", "ï", "ö", "ü", "(", ")", "@", "#", "&" };
    /// <summary>
    /// Cased alphabets come in upper and lower sets with matching row lengths (10, 9, 9), so a key
    /// index maps to the same letter in either case; on rows shorter than ten the trailing keys are
    /// hidden.
    /// </summary>
    private readonly string[] cyrillicUpperRow1 = { "А", "Б", "В", "Г", "Д", "Е", "Ё", "Ж", "З", "И" };
    private readonly string[] cyrillicUpperRow2 = { "Й", "К", "Л", "М", "Н", "О", "П", "Р", "С" };
    private readonly string[] cyrillicUpperRow3 = { "Т", "У", "Ф", "Х", "Ц", "Ч", "Ш", "Щ", "Ъ" };
    private readonly string[] cyrillicLowerRow1 = { "а", "б", "в", "г", "д", "е", "ё", "ж", "з", "и" };
    private readonly string[] cyrillicLowerRow2 = { "й", "к", "л", "м", "н", "о", "п", "р", "с" };
    private readonly string[] cyrillicLowerRow3 = { "т", "у", "ф", "х", "ц", "ч", "ш", "щ", "ъ" };
    /// <summary>
    /// Uncased alphabets have one table per row, and caps lock is neither offered nor applied for
    /// them.
    /// </summary>
    private readonly string[] hiraganaRow1 = {
        "あ", "い", "う", "え", "お", "か", "き", "く", "け", "こ"
    };
    private readonly string[] hiraganaRow2 = {
        "さ", "し", "す", "せ", "そ", "た", "ち", "つ", "て", "と"
    };
    private readonly string[] hiraganaRow3 = {
        "な", "に", "ぬ", "ね", "の", "は", "ひ", "ふ", "へ", "ほ"
    };
    private readonly string[] hangulRow1 = {
        "가", "나", "다", "라", "마", "바", "사", "아", "자", "차"
    };
    private readonly string[] hangulRow2 = {
        "어", "버", "서", "저", "처", "커", "터", "퍼", "하", "히"
    };
    private readonly string[] hangulRow3 = {
        "우", "유", "루", "두", "루", "무", "부", "수", "주", "추"
    };
    private readonly string[] greekUpperRow1 = { "Α", "Β", "Γ", "Δ", "Ε", "Ζ", "Η", "Θ", "Ι", "Κ" };
    private readonly string[] greekUpperRow2 = { "Λ", "Μ", "Ν", "Ξ", "Ο", "Π", "Ρ", "Σ", "Τ" };
    private readonly string[] greekUpperRow3 = { "Υ", "Φ", "Χ", "Ψ", "Ω", "Ά", "Έ", "Ή", "Ί" };
    private readonly string[] greekLowerRow1 = { "α", "β", "γ", "δ", "ε", "ζ", "η", "θ", "ι", "κ" };
    private readonly string[] greekLowerRow2 = { "λ", "μ", "ν", "ξ", "ο", "π", "ρ", "σ", "τ" };
    private readonly string[] greekLowerRow3 = { "υ", "φ", "χ", "ψ", "ω", "ά", "έ", "ή", "ί" };
    private readonly string[] arabicRow1 = {
        "ض", "ص", "ث", "ق", "ف", "غ", "ع", "ه", "خ", "ح"
    };
    private readonly string[] arabicRow2 = {
        "ج", "د", "ش", "س", "ي", "ب", "ل", "ا", "ت", "ن"
    };
    /// <summary>
    /// The seventh entry is two characters long as a string, so it adds two UTF-16 units to the
    /// field, counts twice against the character limit and takes two Backspace presses to remove.
    /// </summary>
    private readonly string[] arabicRow3 = {
        "م", "ك", "ط", "ئ", "ؤ", "ر", "لا", "ى", "ة", "و"
    };
    private readonly string[] chineseRow1 = {
        "你", "好", "世", "界", "中", "国", "人", "大", "小", "多"
    };
    private readonly string[] chineseRow2 = {
        "一", "二", "三", "四", "五", "六", "七", "八", "九", "十"
    };
    private readonly string[] chineseRow3 = {
        "我", "爱", "游", "戏", "语", "言", "文", "化", "和", "的"
    };
    /// <summary>
    /// The panel that holds every row. It is toggled separately from this object because
    /// CreateKeyboard parents it as a sibling, not a child.
    /// </summary>
    private GameObject keyboardRoot;
    private AudioSource audioSource;
    /// <summary>
    /// When set, a letter typed into an empty or whitespace-only field in ABC mode comes out upper
    /// case even with caps lock off. Pressing the caps key clears it, and Show and ToggleLanguage
    /// set it again.
    /// </summary>
    private bool autoLowercase = true;
    [Header("Navigation")]
    public float navigationCooldown = 0.25f;
    [Header("Position Settings")]
    public float player1YPosition = 20f;
    public float player2YPosition = 100f;
    [Header("Visual Settings")]
    public Color normalKeyColor = Color.white;
    public Color selectedKeyColor = Color.yellow;
    public Color textColor = Color.black;
    public float keyWidth = 60f;
    public float keyHeight = 60f;
    public int fontSize = 28;
    public Sprite keySprite;
    public Sprite capsLockSprite;
    public Sprite backspaceSprite;
    public Sprite spaceSprite;
    public Sprite okSprite;
    /// <summary>
    /// Chooses the input keys read in Update at once, and the panel's rotation and height only on
    /// the next Show.
    /// </summary>
    [HideInInspector] public bool player1Turn = true;
    /// <summary>
    /// 0 is ABC; 1 and upward are the enabled languages numbered in the order Cyrillic, Greek,
    /// Hiragana, Hangul, Arabic, Chinese, with disabled ones skipped.
    /// </summary>
    private int keyboardMode = 0;
    /// <summary>
    /// Time.time of the last Move, compared against navigationCooldown in Update.
    /// </summary>
    private float lastNavTime = 0;
    /// <summary>
    /// Highlighted key: currentRow indexes keyGrid, and currentCol indexes that row and is kept
    /// within the row's visible keys only by Move.
    /// </summary>
    private int currentRow;
    private int currentCol;
    /// <summary>
    /// Read by UpdateKeyboardLayout for labels and by AddCharWithMode for the typed case; it only
    /// ever becomes true in ABC, Cyrillic or Greek.
    /// </summary>
    private bool capsLockActive = false;
    private int maxMode = 1; // start with ABC
    /// <summary>
    /// These flags decide how modes are numbered; changing one while the keyboard is shown
    /// renumbers the modes, so the current keyboardMode can come to mean a different language or
    /// none.
    /// </summary>
    [Header("Language Support")]
    [Tooltip("Enable Cyrillic alphabet layer")]
    public bool enableCyrillic = true;
    [Tooltip("Enable Chinese alphabet layer")]
    public bool enableChinese = true;
    [Tooltip("Enable Arabic alphabet layer")]
    public bool enableArabic = true;
    [Tooltip("Enable Japanese Hiragana layer")]
    public bool enableJapaneseHiragana = true;
    [Tooltip("Enable Korean Hangul layer")]
    public bool enableKoreanHangul = true;
    [Tooltip("Enable Greek alphabet layer")]
    public bool enableGreek = true;
    /// <summary>
    /// Builds the UI once up front, so Show normally only has to reveal it, and adds a dedicated
    /// AudioSource for key clicks with playOnAwake cleared so it stays silent until a key is
    /// pressed.
    /// </summary>
    void Awake()
    {
        CalculateMaxMode();
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        CreateKeyboard();
        // The panel is a sibling of this object, so deactivating this object alone would leave the
        // panel visible.
        keyboardRoot.SetActive(false);
        gameObject.SetActive(false);
    }

    void CalculateMaxMode()
    {
        maxMode = 1; // ABC always enabled
        if (enableCyrillic) maxMode++;
        if (enableGreek) maxMode++;
        if (enableJapaneseHiragana) maxMode++;
        if (enableKoreanHangul) maxMode++;
        if (enableArabic) maxMode++;
        if (enableChinese) maxMode++;
    }
    /// <summary>
    /// Resets the keyboard to a known start: ABC mode, caps off, auto-capitalisation on and the
    /// highlight on the top-left key. It then applies rotation, highlight and key labels.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        capsLockActive = false;
        autoLowercase = true;

        // Also true when the panel object has been destroyed, since Unity objects compare equal to
        // null after destruction.
        if (keyboardRoot == null)
        {
            CreateKeyboard();
        }

        keyboardRoot.SetActive(true);
        currentRow = currentCol = 0;
        keyboardMode = 0;
        UpdateKeyboardOrientation();
        UpdateSelection();
        UpdateKeyboardLayout();

        if (targetInput != null)
        {
            // Read-only and non-interactable stop physical typing from reaching the field, while
            // text assigned from code still changes it; Select and ActivateInputField keep it
            // focused so the caret stays visible.
            targetInput.interactable = false;
            targetInput.readOnly = true;
            targetInput.Select();
            targetInput.ActivateInputField();
        }
    }

    /// <summary>
    /// Reverses Show: hides the panel, gives the field back to normal typing and deactivates this
    /// object, which stops Update from polling.
    /// </summary>
    public void Hide()
    {
        if (keyboardRoot != null)
        {
            keyboardRoot.SetActive(false);
        }
        
        // Restore interactivity to the input field
        if (targetInput != null)
        {
            targetInput.interactable = true;
            targetInput.readOnly = false;
            targetInput.Select();
            targetInput.ActivateInputField();
        }
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Player two's layout is player one's turned half a turn about the z axis, applied to both the
    /// panel and the input field. The turn is about the bottom-centre pivot set in CreateKeyboard,
    /// so the flipped panel extends below its anchored point rather than above it.
    /// </summary>
    void UpdateKeyboardOrientation()
    {
        if (keyboardRoot == null) return;

        RectTransform rt = keyboardRoot.GetComponent<RectTransform>();
        if (player1Turn)
        {
            rt.localEulerAngles = Vector3.zero;
            rt.anchoredPosition = new Vector2(0, player1YPosition);
            if (targetInput != null)
            {
                targetInput.transform.localEulerAngles = Vector3.zero;
            }
        }
        else
        {
            rt.localEulerAngles = new Vector3(0, 0, 180);
            rt.anchoredPosition = new Vector2(0, player2YPosition);
            if (targetInput != null)
            {
                targetInput.transform.localEulerAngles = new Vector3(0, 0, 180);
            }
        }
    }

    /// <summary>
    /// Polls the physical keys every frame and does nothing until Show has activated the panel and
    /// a target field is assigned.
    /// </summary>
    void Update()
    {
        if (!keyboardRoot.activeSelf || targetInput == null) return;

        float h = 0;
        float v = 0;
        bool select = false;

        // Only the current player's keys are read, so presses by the other player are ignored.
        if (player1Turn)
        {
            // GetKey reports a held key every frame, which gives auto-repeat under the cooldown; D
            // wins over A and W over S when both are down.
            if (Input.GetKey(KeyCode.D))
                h = 1f;
            else if (Input.GetKey(KeyCode.A))
                h = -1f;

            if (Input.GetKey(KeyCode.W))
                v = 1f;
            else if (Input.GetKey(KeyCode.S))
                v = -1f;

            // GetKeyDown fires once per press, so holding the select key types a single character.
            select = Input.GetKeyDown(KeyCode.X);
        }
        else
        {
            if (Input.GetKey(KeyCode.RightArrow))
                h = 1f;
            else if (Input.GetKey(KeyCode.LeftArrow))
                h = -1f;

            if (Input.GetKey(KeyCode.UpArrow))
                v = 1f;
            else if (Input.GetKey(KeyCode.DownArrow))
                v = -1f;

            select = Input.GetKeyDown(KeyCode.Space);
        }

        if (Time.time - lastNavTime > navigationCooldown)
        {
            // One move per cooldown, with horizontal input checked first, so vertical input is
            // ignored while a horizontal key is held. Row 0 is the top row, so the down key (v =
            // -1) steps the row by +1 and the up key by -1.
            if (h > 0.5f) Move(0, 1);
            else if (h < -0.5f) Move(0, -1);
            else if (v < -0.5f) Move(1, 0);
            else if (v > 0.5f) Move(-1, 0);
        }

        if (select)
        {
            // onClick.Invoke calls the listeners directly without checking the button's
            // interactable flag, so a greyed-out key still runs its action; ToggleCapsLock's own
            // mode check is what stops caps in uncased layouts.
            keyGrid[currentRow][currentCol].onClick.Invoke();
            
            // Force input field to stay focused
            targetInput.Select();
            targetInput.ActivateInputField();
        }
    }

    /// <summary>
    /// The row is clamped first, then the column is clamped to the new row's shown keys. Moving from
    /// a ten-key row onto the five-key special row lands on its last key.
    /// </summary>
    void Move(int r, int c)
    {
        currentRow = Mathf.Clamp(currentRow + r, 0, keyGrid.Count - 1);
        // Counting active keys works because UpdateKeyboardLayout hides keys only from the end of
        // a row, so the visible keys are always indices 0 to count - 1. A change of layout does
        // not clamp currentCol; only a move does.
        currentCol = Mathf.Clamp(currentCol + c, 0, keyGrid[currentRow].Count(b => b.gameObject.activeSelf) - 1);
        // Set even when the clamp leaves the position unchanged, so pushing against an edge still
        // waits out the cooldown.
        lastNavTime = Time.time;
        UpdateSelection();
    }

    /// <summary>
    /// Repaints every key's Image, hidden keys included, so exactly one key carries
    /// selectedKeyColor; it has to run after any change to currentRow or currentCol.
    /// </summary>
    void UpdateSelection()
    {
        for (int i = 0; i < keyGrid.Count; i++)
        {
            for (int j = 0; j < keyGrid[i].Count; j++)
            {
                keyGrid[i][j].GetComponent<Image>().color = (i == currentRow && j == currentCol)
                    ? selectedKeyColor
                    : normalKeyColor;
            }
        }
    }

    /// <summary>
    /// Does nothing if no clip is assigned or the source is missing.
    /// </summary>
    void PlayClick()
    {
        if (audioSource && keyClickClip) audioSource.PlayOneShot(keyClickClip);
    }

    /// <summary>
    /// Builds the panel, three letter rows and then the special row; keyGrid indices follow this
    /// order, and UpdateKeyboardLayout treats indices 0 to 2 as letter rows and the last as the
    /// special row, so the special row must be added last.
    /// </summary>
    void CreateKeyboard()
    {
        // Root
        keyboardRoot = new GameObject("VirtualKeyboard_UI", typeof(RectTransform));
        // Passing false keeps the local position, rotation and scale values as set below rather
        // than preserving world values.
        keyboardRoot.transform.SetParent(transform.parent, false);

        // Background
        keyboardRoot.AddComponent<Image>().color = new Color(0.15f, 0.15f, 0.15f, 0.95f);

        // Positioning
        RectTransform rt = keyboardRoot.GetComponent<RectTransform>();
        // Anchor and pivot both sit at the parent's bottom centre, so anchoredPosition.y is the
        // gap between the parent's bottom edge and the panel's bottom edge.
        rt.anchorMin = new Vector2(0.5f, 0f);
        rt.anchorMax = new Vector2(0.5f, 0f);
        rt.pivot = new Vector2(0.5f, 0f);
        rt.sizeDelta = new Vector2(760, 340);
        rt.anchoredPosition = new Vector2(0, player1YPosition);
        // The scale applies to the 760 by 340 size as well, so the panel covers 988 by 442 parent
        // units.
        rt.localScale = Vector3.one * 1.3f; // Increase size by 30%

        // Layout
        VerticalLayoutGroup layout = keyboardRoot.AddComponent<VerticalLayoutGroup>();
        // With force-expand off, children keep their preferred sizes, so key widths come from the
        // LayoutElement set in CreateKey.
        layout.spacing = 8;
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childForceExpandHeight = false;
        layout.childForceExpandWidth = false;

        // QWERTY rows (store each in grid)
        CreateRow("QWERTYUIOP", 0);
        CreateRow("ASDFGHJKL", 1);
        CreateRow("ZXCVBNM", 2);

        // Special row
        CreateSpecialRow();
    }

    /// <summary>
    /// Builds ten blank keys, the widest row of any layout; UpdateKeyboardLayout later labels them
    /// and hides the ones a layout doesn't use. Each key calls AddCharWithMode with its row and
    /// column, so the character typed is looked up from the current mode at press time, not read
    /// from the label.
    /// </summary>
    void CreateRow(string letters, int rowIndex)
    {
        GameObject row = new GameObject("Row", typeof(RectTransform));
        row.transform.SetParent(keyboardRoot.transform, false);
        
        var layout = row.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = 6;
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childForceExpandWidth = false;
        
        // Fits the row's height to its keys' preferred height, which is keyHeight.
        var contentFitter = row.AddComponent<ContentSizeFitter>();
        contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var rowButtons = new List<Button>();
        for (int i = 0; i < 10; i++)
        {
            // A per-iteration copy: the for loop's i is one variable shared by every lambda, so
            // capturing it directly would make every key report column 10 once the loop ends.
            int index = i;
            Button b = CreateKey(row.transform, "", () => AddCharWithMode(rowIndex, index));
            rowButtons.Add(b);
        }
        // Appended in call order, so rowIndex must equal this row's position in keyGrid; otherwise
        // the labels (chosen by keyGrid position) and the typed characters (chosen by rowIndex)
        // would disagree.
        keyGrid.Add(rowButtons);
    }

    /// <summary>
    /// The five keys sit at fixed indices that other code relies on: 0 is caps lock and 1 is the
    /// language key, both looked up by position in UpdateKeyboardLayout.
    /// </summary>
    void CreateSpecialRow()
    {
        GameObject row = new GameObject("SpecialRow", typeof(RectTransform));
        row.transform.SetParent(keyboardRoot.transform, false);
        var layout = row.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = 6;
        layout.childAlignment = TextAnchor.MiddleCenter;
        var contentFitter = row.AddComponent<ContentSizeFitter>();
        contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var rowButtons = new List<Button>();

        rowButtons.Add(CreateKey(row.transform, "⇧", ToggleCapsLock, 60, capsLockSprite));
        rowButtons.Add(CreateKey(row.transform, "ABC", ToggleLanguage, 60));
        // Space goes through AddChar, so it obeys the character limit but ignores caps and the
        // current mode.
        rowButtons.Add(CreateKey(row.transform, "", () => AddChar(" "), 200, spaceSprite));
        rowButtons.Add(CreateKey(row.transform, "", Backspace, 60, backspaceSprite));
        rowButtons.Add(CreateKey(row.transform, "OK", () =>
        {
            // Looks up the confirm handler on each press; if none is found, the press only
            // refocuses the field.
            var manager = FindObjectOfType<SelectNameManager>();
            if (manager != null)
            {
                manager.OnConfirmClicked();
            }
            // Keep keyboard visible
            targetInput.Select();
            targetInput.ActivateInputField();
        }, 100, okSprite));

        keyGrid.Add(rowButtons);
    }

    /// <summary>
    /// Builds one key from an Image background, a Button whose listener wraps the action, a
    /// LayoutElement for size and a single stretched TextMeshPro child, the label
    /// UpdateKeyboardLayout finds with GetComponentInChildren.
    /// </summary>
    Button CreateKey(Transform parent, string label, UnityEngine.Events.UnityAction action, float width = 60f, Sprite customSprite = null)
    {
        GameObject keyObj = new GameObject("Key_" + label, typeof(RectTransform));
        keyObj.transform.SetParent(parent, false);

        var img = keyObj.AddComponent<Image>();
        img.color = normalKeyColor;
        
        // Use custom sprite if provided, otherwise use the default sprite
        if (customSprite != null)
        {
            img.sprite = customSprite;
        }
        else if (keySprite != null)
        {
            img.sprite = keySprite;
        }

        var btn = keyObj.AddComponent<Button>();
        // The click plays before the action and the field is refocused after it, so every key, the
        // caps and language keys included, leaves the field selected.
        btn.onClick.AddListener(() =>
        {
            PlayClick();
            action();
            
            targetInput.Select();
            targetInput.ActivateInputField();
        });

        var layoutElem = keyObj.AddComponent<LayoutElement>();
        // A width of zero or less falls back to keyWidth; when the argument is left out it is 60.
        layoutElem.preferredWidth = width > 0 ? width : keyWidth;
        layoutElem.preferredHeight = keyHeight;

        GameObject txtObj = new GameObject("Text", typeof(RectTransform));
        txtObj.transform.SetParent(keyObj.transform, false);
        var txt = txtObj.AddComponent<TextMeshProUGUI>();
        txt.fontSize = fontSize;
        txt.alignment = TextAlignmentOptions.Center;
        txt.color = textColor;
        txt.text = label;
        
        // Stretch to fit button
        RectTransform txtRect = txt.rectTransform;
        txtRect.anchorMin = Vector2.zero;
        txtRect.anchorMax = Vector2.one;
        txtRect.offsetMin = Vector2.zero;
        txtRect.offsetMax = Vector2.zero;

        return btn;
    }

    /// <summary>
    /// Flips case only in ABC, Cyrillic and Greek. GetModeIndexForLanguage returns -1 for a
    /// disabled language and keyboardMode is never negative, so a disabled alphabet never matches,
    /// and in every other mode the press does nothing.
    /// </summary>
    void ToggleCapsLock()
    {
        // Only allow caps lock for letter layouts
        if (keyboardMode == 0) // ABC
        {
            capsLockActive = !capsLockActive;
            autoLowercase = false; // Manual caps lock disables auto
            UpdateKeyboardLayout();
        }
        else if (keyboardMode == GetModeIndexForLanguage("Cyrillic"))
        {
            capsLockActive = !capsLockActive;
            autoLowercase = false;
            UpdateKeyboardLayout();
        }
        else if (keyboardMode == GetModeIndexForLanguage("Greek"))
        {
            capsLockActive = !capsLockActive;
            autoLowercase = false;
            UpdateKeyboardLayout();
        }
    }

    /// <summary>
    /// Advances keyboardMode to the next entry of GetAvailableModes and wraps to ABC. Example: with
    /// only Greek and Arabic enabled the list is [0, 1, 2], and from mode 2 the next index is (2 +
    /// 1) % 3 = 0, back to ABC. If keyboardMode is not in the list, the search leaves -1 and the
    /// next index is 0.
    /// </summary>
    void ToggleLanguage()
    {
        // Cycle only through enabled languages
        var availableModes = GetAvailableModes();
        if (availableModes.Count == 0) return;

        int currentIndex = -1;
        for (int i = 0; i < availableModes.Count; i++)
        {
            if (availableModes[i] == keyboardMode)
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = (currentIndex + 1) % availableModes.Count;
        keyboardMode = availableModes[nextIndex];

        // Each switch starts the new alphabet in lower case with auto-capitalisation on, dropping
        // any manual caps choice.
        capsLockActive = false;
        autoLowercase = true;
        UpdateKeyboardLayout();
    }

    /// <summary>
    /// Modes are dense: with n languages enabled the list runs from 0 to n, and the language each
    /// number means follows the order of these checks. Example: Cyrillic off with Greek and Chinese
    /// on gives [0, 1, 2], where 1 is Greek and 2 is Chinese.
    /// </summary>
    List<int> GetAvailableModes()
    {
        var modes = new List<int> { 0 }; // ABC always available
        int modeIndex = 1;
        
        if (enableCyrillic) { modes.Add(modeIndex); modeIndex++; }
        if (enableGreek) { modes.Add(modeIndex); modeIndex++; }
        if (enableJapaneseHiragana) { modes.Add(modeIndex); modeIndex++; }
        if (enableKoreanHangul) { modes.Add(modeIndex); modeIndex++; }
        if (enableArabic) { modes.Add(modeIndex); modeIndex++; }
        if (enableChinese) { modes.Add(modeIndex); modeIndex++; }
        
        return modes;
    }

    /// <summary>
    /// Walks the same order and counts only the enabled languages before the named one. Example:
    /// with Cyrillic off and Greek on, "Greek" returns 1. Returns -1 when the named language is
    /// disabled or the name is not one of the six spelled here.
    /// </summary>
    int GetModeIndexForLanguage(string language)
    {
        int index = 1; // Start after ABC
        if (language == "Cyrillic" && enableCyrillic) return index;
        if (enableCyrillic) index++;
        if (language == "Greek" && enableGreek) return index;
        if (enableGreek) index++;
        if (language == "JapaneseHiragana" && enableJapaneseHiragana) return index;
        if (enableJapaneseHiragana) index++;
        if (language == "KoreanHangul" && enableKoreanHangul) return index;
        if (enableKoreanHangul) index++;
        if (language == "Arabic" && enableArabic) return index;
        if (enableArabic) index++;
        if (language == "Chinese" && enableChinese) return index;
        return -1; // Not found
    }

    /// <summary>
    /// Rewrites the three letter rows for keyboardMode and capsLockActive, shows as many keys as
    /// the row's table has and hides the rest, then refreshes the caps and language keys. It has to
    /// run after any change to the mode, caps state or enable flags for the labels to match what
    /// AddCharWithMode types.
    /// </summary>
    void UpdateKeyboardLayout()
    {
        // Update letter rows and characters
        for (int rowIndex = 0; rowIndex < 3 && rowIndex < keyGrid.Count; rowIndex++)
        {
            string[] chars = null;
            
            if (keyboardMode == 0) // Normal QWERTY
            {
                if (capsLockActive)
                {
                    if (rowIndex == 0)
                        chars = "QWERTYUIOP".ToCharArray().Select(c => c.ToString()).ToArray();
                    else if (rowIndex == 1)
                        chars = "ASDFGHJKL".ToCharArray().Select(c => c.ToString()).ToArray();
                    else if (rowIndex == 2)
                        chars = "ZXCVBNM".ToCharArray().Select(c => c.ToString()).ToArray();
                }
                else
                {
                    if (rowIndex == 0)
                        chars = "qwertyuiop".ToCharArray().Select(c => c.ToString()).ToArray();
                    else if (rowIndex == 1)
                        chars = "asdfghjkl".ToCharArray().Select(c => c.ToString()).ToArray();
                    else if (rowIndex == 2)
                        chars = "zxcvbnm".ToCharArray().Select(c => c.ToString()).ToArray();
                }
            }
            else // Other languages
            {
                // Finds the table by walking the enabled languages in mode order: currentLang
                // counts the enabled languages seen so far, and the <= guard stops the walk once
                // the match is passed. Example: with only Greek and Arabic on, mode 2 gives
                // langModeIndex 1; Greek is number 0, Hiragana and Hangul are skipped, and Arabic
                // is number 1 and matches.
                int langModeIndex = keyboardMode - 1;
                int currentLang = 0;
                
                if (enableCyrillic)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (!capsLockActive)
                        {
                            if (rowIndex == 0) chars = cyrillicLowerRow1;
                            else if (rowIndex == 1) chars = cyrillicLowerRow2;
                            else chars = cyrillicLowerRow3;
                        }
                        else
                        {
                            if (rowIndex == 0) chars = cyrillicUpperRow1;
                            else if (rowIndex == 1) chars = cyrillicUpperRow2;
                            else chars = cyrillicUpperRow3;
                        }
                    }
                    currentLang++;
                }
                
                if (enableGreek && currentLang <= langModeIndex)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (!capsLockActive)
                        {
                            if (rowIndex == 0) chars = greekLowerRow1;
                            else if (rowIndex == 1) chars = greekLowerRow2;
                            else chars = greekLowerRow3;
                        }
                        else
                        {
                            if (rowIndex == 0) chars = greekUpperRow1;
                            else if (rowIndex == 1) chars = greekUpperRow2;
                            else chars = greekUpperRow3;
                        }
                    }
                    currentLang++;
                }
                
                if (enableJapaneseHiragana && currentLang <= langModeIndex)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (rowIndex == 0) chars = hiraganaRow1;
                        else if (rowIndex == 1) chars = hiraganaRow2;
                        else chars = hiraganaRow3;
                    }
                    currentLang++;
                }
                
                if (enableKoreanHangul && currentLang <= langModeIndex)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (rowIndex == 0) chars = hangulRow1;
                        else if (rowIndex == 1) chars = hangulRow2;
                        else chars = hangulRow3;
                    }
                    currentLang++;
                }
                
                if (enableArabic && currentLang <= langModeIndex)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (rowIndex == 0) chars = arabicRow1;
                        else if (rowIndex == 1) chars = arabicRow2;
                        else chars = arabicRow3;
                    }
                    currentLang++;
                }
                
                if (enableChinese && currentLang <= langModeIndex)
                {
                    if (currentLang == langModeIndex)
                    {
                        if (rowIndex == 0) chars = chineseRow1;
                        else if (rowIndex == 1) chars = chineseRow2;
                        else chars = chineseRow3;
                    }
                    currentLang++;
                }
            }
            
            // chars stays null only when keyboardMode matches no enabled language, for example
            // after an enable flag is cleared; then every key is shown and keeps its previous
            // label.
            if (chars != null)
            {
                // Example: ABC row 2 has 7 letters, so keys 0 to 6 get labels and keys 7 to 9 are
                // hidden, while Cyrillic row 2 shows 9 keys.
                for (int i = 0; i < chars.Length && i < keyGrid[rowIndex].Count; i++)
                {
                    var label = keyGrid[rowIndex][i].GetComponentInChildren<TextMeshProUGUI>();
                    if (label != null) label.text = chars[i];
                    keyGrid[rowIndex][i].gameObject.SetActive(true);
                }
                
                // Hide excess buttons
                for (int i = chars.Length; i < keyGrid[rowIndex].Count; i++)
                {
                    keyGrid[rowIndex][i].gameObject.SetActive(false);
                }
            }
            else
            {
                // Show all buttons if no chars
                foreach (var btn in keyGrid[rowIndex])
                {
                    btn.gameObject.SetActive(true);
                }
            }
        }

        // Update special row
        var capsLockButton = keyGrid[keyGrid.Count - 1][0];
        // Index 0 of the special row is the caps key, as built by CreateSpecialRow.
        var capsLockLabel = capsLockButton.GetComponentInChildren<TextMeshProUGUI>();
        if (capsLockLabel != null)
        {
            capsLockLabel.text = ""; // Empty text for sprite display
        }
        
        // Update caps lock button to use custom sprite and rotate when active
        var capsLockImage = capsLockButton.GetComponent<Image>();
        // Without a caps sprite the key keeps the image CreateKey gave it and is never rotated, so
        // on this key the caps state is shown only by its interactable state.
        if (capsLockImage != null && capsLockSprite != null)
        {
            capsLockImage.sprite = capsLockSprite;
            // Rotate 180 degrees when caps lock is active
            capsLockImage.rectTransform.localEulerAngles = capsLockActive ? new Vector3(0, 0, 180) : Vector3.zero;
        }

        // Caps lock is only usable for layouts with letter case
        capsLockButton.interactable = (keyboardMode == 0 ||
                                       keyboardMode == GetModeIndexForLanguage("Cyrillic") ||
                                       keyboardMode == GetModeIndexForLanguage("Greek"));

        // Index 1 is the language key; its label names the mode now shown, not the next one.
        var langLabel = keyGrid[keyGrid.Count - 1][1].GetComponentInChildren<TextMeshProUGUI>();
        if (langLabel != null) langLabel.text = GetLanguageLabel(keyboardMode);
    }

    /// <summary>
    /// Gives the three-letter tag for a mode using the same enabled-language walk as
    /// UpdateKeyboardLayout, and returns "LANG" when the mode matches no enabled language.
    /// </summary>
    string GetLanguageLabel(int mode)
    {
        if (mode == 0) return "ABC";
        
        int currentMode = mode - 1;
        int index = 0;
        
        if (enableCyrillic)
        {
            if (index == currentMode) return "CYR";
            index++;
        }
        if (enableGreek && index <= currentMode)
        {
            if (index == currentMode) return "GRK";
            index++;
        }
        if (enableJapaneseHiragana && index <= currentMode)
        {
            if (index == currentMode) return "HIR";
            index++;
        }
        if (enableKoreanHangul && index <= currentMode)
        {
            if (index == currentMode) return "KOR";
            index++;
        }
        if (enableArabic && index <= currentMode)
        {
            if (index == currentMode) return "ARB";
            index++;
        }
        if (enableChinese && index <= currentMode)
        {
            if (index == currentMode) return "CHN";
            index++;
        }
        
        return "LANG";
    }

    /// <summary>
    /// Types the character for a key from its row and column under the current mode, taken from the
    /// same tables UpdateKeyboardLayout shows. An index past a table's end, which belongs to a
    /// hidden key, leaves charToAdd empty and types nothing.
    /// </summary>
    void AddCharWithMode(int rowIndex, int charIndex)
    {
        if (!targetInput) return;
        
        // The limit is compared against the string length in UTF-16 units, the same unit Backspace
        // removes; a limit of zero means no limit.
        if (targetInput.characterLimit > 0 && targetInput.text.Length >= targetInput.characterLimit)
        {
            return;
        }

        string charToAdd = "";

        if (keyboardMode == 0) // Normal QWERTY
        {
            bool shouldBeUpper = capsLockActive;
            // Auto-capitalisation: with autoLowercase on, a field that is empty or only whitespace
            // makes this letter upper case. Example: on an empty field the key at row 0, column 0
            // types "Q", and the next key sees "Q" and types lower case. autoLowercase is only
            // true while caps is off, so the labels show lower case even for this capital.
            if (autoLowercase && string.IsNullOrEmpty(targetInput.text.Trim()))
            {
                shouldBeUpper = true;
            }

            if (shouldBeUpper)
            {
                // The charIndex bounds match the ABC row lengths 10, 9 and 7.
                if (rowIndex == 0 && charIndex < "QWERTYUIOP".Length)
                    charToAdd = "QWERTYUIOP"[charIndex].ToString();
                else if (rowIndex == 1 && charIndex < "ASDFGHJKL".Length)
                    charToAdd = "ASDFGHJKL"[charIndex].ToString();
                else if (rowIndex == 2 && charIndex < "ZXCVBNM".Length)
                    charToAdd = "ZXCVBNM"[charIndex].ToString();
            }
            else
            {
                if (rowIndex == 0 && charIndex < "qwertyuiop".Length)
                    charToAdd = "qwertyuiop"[charIndex].ToString();
                else if (rowIndex == 1 && charIndex < "asdfghjkl".Length)
                    charToAdd = "asdfghjkl"[charIndex].ToString();
                else if (rowIndex == 2 && charIndex < "zxcvbnm".Length)
                    charToAdd = "zxcvbnm"[charIndex].ToString();
            }

            // If field is empty and we just typed a letter, turn Caps Lock off for subsequent letters
            if (autoLowercase && string.IsNullOrEmpty(targetInput.text.Trim()))
            {
                // The field still reads as empty here because the letter is appended only at the
                // end of the method.
                capsLockActive = false;
                UpdateKeyboardLayout(); // Update visual keys to lowercase
            }
        }
        else // Other languages
        {
            // Same enabled-language walk as UpdateKeyboardLayout, so the character typed matches
            // the label on the same key.
            int langModeIndex = keyboardMode - 1;
            int currentLang = 0;
            
            if (enableCyrillic)
            {
                if (currentLang == langModeIndex)
                {
                    if (capsLockActive)
                    {
                        if (rowIndex == 0 && charIndex < cyrillicUpperRow1.Length)
                            charToAdd = cyrillicUpperRow1[charIndex];
                        else if (rowIndex == 1 && charIndex < cyrillicUpperRow2.Length)
                            charToAdd = cyrillicUpperRow2[charIndex];
                        else if (rowIndex == 2 && charIndex < cyrillicUpperRow3.Length)
                            charToAdd = cyrillicUpperRow3[charIndex];
                    }
                    else
                    {
                        if (rowIndex == 0 && charIndex < cyrillicLowerRow1.Length)
                            charToAdd = cyrillicLowerRow1[charIndex];
                        else if (rowIndex == 1 && charIndex < cyrillicLowerRow2.Length)
                            charToAdd = cyrillicLowerRow2[charIndex];
                        else if (rowIndex == 2 && charIndex < cyrillicLowerRow3.Length)
                            charToAdd = cyrillicLowerRow3[charIndex];
                    }
                }
                currentLang++;
            }
            
            if (enableGreek && currentLang <= langModeIndex)
            {
                if (currentLang == langModeIndex)
                {
                    if (capsLockActive)
                    {
                        if (rowIndex == 0 && charIndex < greekUpperRow1.Length)
                            charToAdd = greekUpperRow1[charIndex];
                        else if (rowIndex == 1 && charIndex < greekUpperRow2.Length)
                            charToAdd = greekUpperRow2[charIndex];
                        else if (rowIndex == 2 && charIndex < greekUpperRow3.Length)
                            charToAdd = greekUpperRow3[charIndex];
                    }
                    else
                    {
                        if (rowIndex == 0 && charIndex < greekLowerRow1.Length)
                            charToAdd = greekLowerRow1[charIndex];
                        else if (rowIndex == 1 && charIndex < greekLowerRow2.Length)
                            charToAdd = greekLowerRow2[charIndex];
                        else if (rowIndex == 2 && charIndex < greekLowerRow3.Length)
                            charToAdd = greekLowerRow3[charIndex];
                    }
                }
                currentLang++;
            }
            
            if (enableJapaneseHiragana && currentLang <= langModeIndex)
            {
                if (currentLang == langModeIndex)
                {
                    if (rowIndex == 0 && charIndex < hiraganaRow1.Length)
                        charToAdd = hiraganaRow1[charIndex];
                    else if (rowIndex == 1 && charIndex < hiraganaRow2.Length)
                        charToAdd = hiraganaRow2[charIndex];
                    else if (rowIndex == 2 && charIndex < hiraganaRow3.Length)
                        charToAdd = hiraganaRow3[charIndex];
                }
                currentLang++;
            }
            
            if (enableKoreanHangul && currentLang <= langModeIndex)
            {
                if (currentLang == langModeIndex)
                {
                    if (rowIndex == 0 && charIndex < hangulRow1.Length)
                        charToAdd = hangulRow1[charIndex];
                    else if (rowIndex == 1 && charIndex < hangulRow2.Length)
                        charToAdd = hangulRow2[charIndex];
                    else if (rowIndex == 2 && charIndex < hangulRow3.Length)
                        charToAdd = hangulRow3[charIndex];
                }
                currentLang++;
            }
            
            if (enableArabic && currentLang <= langModeIndex)
            {
                if (currentLang == langModeIndex)
                {
                    if (rowIndex == 0 && charIndex < arabicRow1.Length)
                        charToAdd = arabicRow1[charIndex];
                    else if (rowIndex == 1 && charIndex < arabicRow2.Length)
                        charToAdd = arabicRow2[charIndex];
                    else if (rowIndex == 2 && charIndex < arabicRow3.Length)
                        charToAdd = arabicRow3[charIndex];
                }
                currentLang++;
            }
            
            if (enableChinese && currentLang <= langModeIndex)
            {
                if (currentLang == langModeIndex)
                {
                    if (rowIndex == 0 && charIndex < chineseRow1.Length)
                        charToAdd = chineseRow1[charIndex];
                    else if (rowIndex == 1 && charIndex < chineseRow2.Length)
                        charToAdd = chineseRow2[charIndex];
                    else if (rowIndex == 2 && charIndex < chineseRow3.Length)
                        charToAdd = chineseRow3[charIndex];
                }
                currentLang++;
            }
        }

        // Empty means a hidden key or a mode that matches no enabled language; nothing is typed in
        // either case.
        if (!string.IsNullOrEmpty(charToAdd))
        {
            // Appending always writes at the end of the text, whatever the caret position.
            targetInput.text += charToAdd;
            
            // Force input field to stay focused with caret at end
            targetInput.Select();
            targetInput.ActivateInputField();
        }
    }

    /// <summary>
    /// Appends any string under the same limit check as AddCharWithMode; the space key calls it.
    /// </summary>
    void AddChar(string c)
    {
        if (!targetInput) return;
        
        if (targetInput.characterLimit > 0 && targetInput.text.Length >= targetInput.characterLimit)
        {
            return;
        }

        targetInput.text += c;
        
        // Force input field to stay focused with caret at end
        targetInput.Select();
        targetInput.ActivateInputField();
    }

    /// <summary>
    /// Drops the final UTF-16 unit from the end of the text, regardless of the caret. The two-unit
    /// seventh key of Arabic row 3 takes two presses, and the first press leaves its first letter
    /// behind.
    /// </summary>
    void Backspace()
    {
        // Returns at once on an empty field, so Substring never gets a negative length.
        if (!targetInput || targetInput.text.Length == 0) return;
        targetInput.text = targetInput.text.Substring(0, targetInput.text.Length - 1);
        
        // Force input field to stay focused with caret at end
        targetInput.Select();
        targetInput.ActivateInputField();
    }
}
