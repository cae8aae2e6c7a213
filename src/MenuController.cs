/*
 * Drives a vertical button menu from both keyboard and pointer. Up/down keys wrap a shared index,
 * while pointer enter and click set it directly. Every change goes through
 * UpdateHighlightAndSprite, which enables the matching highlight, swaps sprites (or tints colors
 * for buttons flagged in ignoreSprite) and plays the hover sound. Activation invokes the button,
 * hides menuRoot, plays the click sound and marks the button with the activated sprite. OpenPanel
 * and ClosePanel swap this object with menuRoot, and OnEnable and OpenPanel reset the selection to
 * the first button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuController : MonoBehaviour
{
    [Header("Button e highlight")]
    public Button[] buttons;
    /// <summary>
    /// Indexed in parallel with buttons, so it needs at least one entry per button; only the entry
    /// at index is enabled.
    /// </summary>
    public Image[] highlights;
    public Sprite normalSprite;
    public Sprite selectedSprite;
    public Sprite activatedSprite;

    [Header("Button speciali")]
    public bool[] ignoreSprite;
    public Color normalColor = Color.white;
    public Color hoverColor = Color.yellow;

    [Header("Audio")]
    public GameObject soundClickManager;
    private AudioSource hoverSource;
    private AudioSource clickSource;

    [Header("Input tasti")]
    public KeyCode up;
    public KeyCode down;
    public KeyCode submit;

    [Header("Menu Root Control")]
    public GameObject menuRoot;

    private int index;
    /// <summary>
    /// -1 means no button is activated, so none shows activatedSprite.
    /// </summary>
    private int activatedIndex = -1;
    /// <summary>
    /// Index that last played the hover sound; -1 forces the next refresh to play it even for
    /// button 0.
    /// </summary>
    private int lastIndex = -1;
    private EventSystem eventSystem;

    void Start()
    {
        eventSystem = EventSystem.current;

        if (buttons.Length == 0 || highlights.Length == 0)
        {
            Debug.LogError(name + ": Buttons o Highlights non assegnati!");
            enabled = false;
            return;
        }

        // Disabilita navigazione automatica per evitare conflitti
        foreach (Button btn in buttons)
        {
            // Selection then moves only through Move, SelectButtonByMouse and OnMouseClick.
            Navigation nav = btn.navigation;
            nav.mode = Navigation.Mode.None;
            btn.navigation = nav;
        }

        // A mismatched array is replaced by all-false flags, so every button then uses sprites;
        // Activate indexes this array directly.
        if (ignoreSprite.Length != buttons.Length)
        {
            ignoreSprite = new bool[buttons.Length];
        }

        if (soundClickManager != null)
        {
            AudioSource[] sources = soundClickManager.GetComponentsInChildren<AudioSource>();
            if (sources.Length >= 2)
            {
                hoverSource = sources[0];
                clickSource = sources[1];
            }
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            // The lambdas capture this per-iteration copy; capturing i itself would make every
            // listener see its final value, buttons.Length.
            int indexCopy = i;

            EventTrigger trigger = buttons[i].GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = buttons[i].gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entryEnter = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerEnter
            };
            entryEnter.callback.AddListener((eventData) => SelectButtonByMouse(indexCopy));

            EventTrigger.Entry entryClick = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerClick
            };
            entryClick.callback.AddListener((eventData) => OnMouseClick(indexCopy));

            // Entries are appended, so any entries already on an existing EventTrigger stay.
            trigger.triggers.Add(entryEnter);
            trigger.triggers.Add(entryClick);
        }

        index = 0;
        activatedIndex = -1;
        lastIndex = -1;
        UpdateHighlightAndSprite();
    }

    /// <summary>
    /// Unity runs OnEnable before Start on the first enable, so eventSystem is still null then and
    /// only the state reset and refresh happen; later enables also select button 0.
    /// </summary>
    void OnEnable()
    {
        activatedIndex = -1;
        index = 0;
        lastIndex = -1;

        if (eventSystem != null && buttons.Length > 0)
        {
            eventSystem.SetSelectedGameObject(buttons[index].gameObject);
        }

        UpdateHighlightAndSprite();
    }

    void Update()
    {
        if (Input.GetKeyDown(up)) Move(-1);
        if (Input.GetKeyDown(down)) Move(1);
        if (Input.GetKeyDown(submit)) Activate();
    }

    public void SelectButtonByMouse(int buttonIndex)
    {
        // Re-entering the already selected button does nothing.
        if (index != buttonIndex)
        {
            index = buttonIndex;
            eventSystem.SetSelectedGameObject(buttons[index].gameObject);
            UpdateHighlightAndSprite();
        }
    }

    void OnMouseClick(int buttonIndex)
    {
        index = buttonIndex;
        eventSystem.SetSelectedGameObject(buttons[index].gameObject);
        UpdateHighlightAndSprite();
        // The Button has already run its own onClick on this click.
        Activate(false);
    }

    void Move(int dir)
    {
        index += dir;

        // With 4 buttons, up from 0 gives -1 and lands on 3; down from 3 gives 4 and lands on 0.
        if (index < 0) index = buttons.Length - 1;
        if (index >= buttons.Length) index = 0;

        eventSystem.SetSelectedGameObject(buttons[index].gameObject);
        UpdateHighlightAndSprite();
    }

    void UpdateHighlightAndSprite()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            highlights[i].enabled = (i == index);

            if (i < ignoreSprite.Length && ignoreSprite[i])
            {
                buttons[i].image.color = (i == index) ? hoverColor : normalColor;
            }
            else
            {
                // activatedSprite wins over selectedSprite, so an activated button keeps it
                // whether or not the cursor is on it.
                if (i == activatedIndex)
                    buttons[i].image.sprite = activatedSprite;
                else if (i == index)
                    buttons[i].image.sprite = selectedSprite;
                else
                    buttons[i].image.sprite = normalSprite;
            }
        }

        // Plays once per index change; lastIndex only advances when hoverSource exists.
        if (index != lastIndex && hoverSource != null)
        {
            hoverSource.Play();
            lastIndex = index;
        }
    }

    void Activate(bool invokeClick = true)
    {
        // With invokeClick true the button's onClick runs before menuRoot is hidden and the
        // sprites refresh.
        if (!ignoreSprite[index])
            activatedIndex = index;

        if (invokeClick)
            buttons[index].onClick.Invoke();

        if (menuRoot != null)
            menuRoot.SetActive(false);

        if (clickSource != null)
            clickSource.Play();

        UpdateHighlightAndSprite();
    }

    /// <summary>
    /// Uses eventSystem without a null check, so Start must already have run.
    /// </summary>
    public void OpenPanel()
    {
        if (menuRoot != null)
            menuRoot.SetActive(false);

        gameObject.SetActive(true);

        activatedIndex = -1;
        index = 0;
        lastIndex = -1;

        eventSystem.SetSelectedGameObject(buttons[index].gameObject);

        UpdateHighlightAndSprite();
    }

    /// <summary>
    /// Clears the selection before deactivating, then brings menuRoot back.
    /// </summary>
    public void ClosePanel()
    {
        eventSystem.SetSelectedGameObject(null);

        gameObject.SetActive(false);

        if (menuRoot != null)
            menuRoot.SetActive(true);
    }

    /// <summary>
    /// Only clears the activated sprite; index and lastIndex are kept, so no hover sound plays.
    /// </summary>
    public void ResetActivatedState()
    {
        activatedIndex = -1;
        UpdateHighlightAndSprite();
    }
}
