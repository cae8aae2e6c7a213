using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The five colours each player can pick, in button order.</summary>
        public static readonly Color[] MenuColors =
        {
            new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.7f, 0.3f), new Color(0.2f, 0.4f, 0.9f),
            new Color(0.95f, 0.8f, 0.1f), new Color(0.7f, 0.3f, 0.8f)
        };

        /// <summary>
        /// The menu scene: the kept managers, the title, main menu, colour, name and language panels
        /// driven by the shared keyboard, the virtual keyboard, music and background.
        /// Active at load: the title and "PacifyPanel" (the colour managers rebind its buttons on
        /// sceneLoaded; MainMenu.Start hides it); the name panel starts off so that its OnEnable does not
        /// take the menu from the keyboard controller before that picks the title.
        /// </summary>
        public static void MenuIniziale()
        {
            Build.MainCamera();
            Build.EventSystem();

            Build.Obj("LanguageManager", null, typeof(LanguageManager));
            var p1Colors = Build.Obj("ColorSelectionManager", null, typeof(ColorSelectionManager)).GetComponent<ColorSelectionManager>();
            p1Colors.availableColors = (Color[])MenuColors.Clone();
            var p2Colors = Build.Obj("ColorSelectionManagerP2", null, typeof(ColorSelectionManagerP2)).GetComponent<ColorSelectionManagerP2>();
            p2Colors.availableColors = (Color[])MenuColors.Clone();
            Build.Obj("LeaderboardManager", null, typeof(LeaderboardManager));

            GameObject audio = Build.Obj("audioManagerMenu");
            AudioSource music = Build.Audio(Build.Obj("Music", audio.transform), null, false, true);
            AudioSource sfx = Build.Audio(Build.Obj("SFX", audio.transform));
            var audioManager = audio.AddComponent<audioManagerMenu>();
            Build.Set(audioManager, "musicSource", music);
            Build.Set(audioManager, "SFXSource", sfx);
            audioManager.sottofondo = Build.Clip("menu_music", 90f);
            audioManager.clickButton = Build.Clip("click", 0.2f);

            GameObject background = Build.Obj("Background", null, typeof(SpriteRenderer), typeof(BackgroundDrift));
            background.GetComponent<SpriteRenderer>().sprite = Build.Sprite("menu_background", 1920, 1080);

            GameObject sounds = Build.Obj("SoundClickManager");
            Build.Audio(Build.Obj("HoverSound", sounds.transform), Build.Clip("hover", 0.15f));
            Build.Audio(Build.Obj("ClickSound", sounds.transform), Build.Clip("click", 0.2f));

            Transform canvas = Build.Canvas("Canvas").transform;
            GameObject manager = Build.Rect("MenuManager", canvas).gameObject;
            var mainMenu = manager.AddComponent<MainMenu>();
            var keys = manager.AddComponent<MenuKeyboardController>();
            keys.audioSource = Build.Audio(manager, Build.Clip("switch_player", 0.3f));
            keys.scrollSound = Build.Clip("scroll", 0.1f);
            keys.player1Button = Build.Button("Player1Button", canvas, "P1", null, new Vector2(-860f, 500f));
            keys.player2Button = Build.Button("Player2Button", canvas, "P2", null, new Vector2(860f, -500f));

            Transform menu = Build.Rect("Menu", canvas).transform;
            keys.menuRoot = menu.gameObject;

            // Title: blinking text, start button; the Mark buttons sit in the mobile interface.
            RectTransform title = Build.Rect("TitlePanel", menu);
            TextMeshProUGUI blink = Build.Text("BlinkText", title, "PRESS X OR SPACE", new Vector2(0f, -200f));
            blink.gameObject.AddComponent<TMPTextAdvancedBlink>().buttonText = blink;
            Button start = Build.Button("StartButton", title, "START", mainMenu.CloseTitleAndOpenMainMenu);
            Fill(keys.titlePanelData, "Title", title, start);

            // Main menu: three localized buttons under a MenuController.
            RectTransform main = Build.Rect("MainMenuPanel", menu);
            Button pacify = Localized(Build.Button("PacifyButton", main, "", mainMenu.OpenPacifyPanel, new Vector2(0f, 80f)), "PLAY_BUTTON");
            Button languages = Localized(Build.Button("LanguagesButton", main, "", mainMenu.OpenLanguageMenu), "LANGUAGES_BUTTON");
            Button quit = Localized(Build.Button("QuitButton", main, "", mainMenu.QuitGame, new Vector2(0f, -80f)), "QUIT_BUTTON");
            MenuController mainController = Controller(main.gameObject, sounds, false, pacify, languages, quit);
            mainController.up = KeyCode.W;
            mainController.down = KeyCode.S;
            mainController.submit = KeyCode.Return;
            mainController.menuRoot = main.gameObject;
            Fill(keys.mainMenuPanelData, "MainMenu", main, pacify, languages, quit);

            // Colours: five buttons per player, then done.
            RectTransform pacifyPanel = Build.Rect("PacifyPanel", menu);
            Localized(Build.Text("ColorTitle", pacifyPanel, "", new Vector2(0f, 300f)).gameObject, "COLOR_BUTTON");
            Button[] p1Buttons = ColorButtons("SelectColorP1", pacifyPanel, -200f, sounds);
            Button[] p2Buttons = ColorButtons("SelectColorP2", pacifyPanel, 200f, sounds);
            Button done = Localized(Build.Button("DoneButton", pacifyPanel, "", mainMenu.OpenSelectNamePanel, new Vector2(0f, -300f)), "DONE_BUTTON");
            // A second OnClick entry hides the colour panel, which OpenSelectNamePanel leaves on.
            done.onClick.AddListener(() => pacifyPanel.gameObject.SetActive(false));
            var pacifyButtons = new Button[11];
            p1Buttons.CopyTo(pacifyButtons, 0);
            p2Buttons.CopyTo(pacifyButtons, 5);
            pacifyButtons[10] = done;
            Fill(keys.pacifyPanelData, "Pacify", pacifyPanel, pacifyButtons);

            // Names: one field for both players, filled with the virtual keyboard.
            RectTransform names = Build.Rect("SelectNamePanel", menu);
            var nameManager = names.gameObject.AddComponent<SelectNameManager>();
            nameManager.player1InstructionText = Localized(Build.Text("Player1Instruction", names, "", new Vector2(0f, 200f)).gameObject, "INPUTNAME").GetComponent<TextMeshProUGUI>();
            nameManager.player2InstructionText = Localized(Build.Text("Player2Instruction", names, "", new Vector2(0f, 200f)).gameObject, "RENAME").GetComponent<TextMeshProUGUI>();
            nameManager.player1Indicator = Build.Image("Player1Indicator", names, new Vector2(-300f, 200f)).gameObject;
            nameManager.player2Indicator = Build.Image("Player2Indicator", names, new Vector2(300f, 200f)).gameObject;
            nameManager.nameInputField = NameField(names);
            nameManager.confirmButton = Build.Button("ConfirmButton", names, "OK", null, new Vector2(200f, 0f));
            nameManager.backButton = Localized(Build.Button("NameBackButton", names, "", mainMenu.CloseSelectNamePanel, new Vector2(-200f, 0f)), "BACK_BUTTON");
            nameManager.keyboardController = keys;
            nameManager.menuController = mainController;
            nameManager.mainMenu = mainMenu;
            nameManager.elementsToDisable = new[] { keys.player1Button.gameObject, keys.player2Button.gameObject };
            nameManager.selectNamePanel = names;
            // Its keys belong to the virtual keyboard, so the shared controller has none to press here.
            Fill(keys.selectNamePanelData, "SelectName", names);

            // Languages.
            RectTransform language = Build.Rect("LanguagePanel", menu);
            Button en = LanguageKey("EN", language, new Vector2(0f, 80f));
            Button it = LanguageKey("IT", language, Vector2.zero);
            Button back = Localized(Build.Button("LanguageBackButton", language, "", mainMenu.BackToMainMenu, new Vector2(0f, -80f)), "BACK_BUTTON");
            Fill(keys.languagePanelData, "Language", language, en, it, back);

            mainMenu.titlePanel = title.gameObject;
            mainMenu.mainMenuPanel = main.gameObject;
            mainMenu.panelPacify = pacifyPanel.gameObject;
            mainMenu.selectNamePanel = names.gameObject;
            mainMenu.languagePanel = language.gameObject;
            mainMenu.keyboardController = keys;
            main.gameObject.SetActive(false);
            names.gameObject.SetActive(false);
            language.gameObject.SetActive(false);

            // Mobile interface: each player's Mark button closes the title on a second press, and a
            // pad key types into its own field when selected.
            RectTransform mobile = Build.Rect("MobileInterface", canvas);
            MarkButton("MarkButtonP1", mobile, mainMenu.CloseTitleForPlayer1, -700f, -400f);
            MarkButton("MarkButtonP2", mobile, mainMenu.CloseTitleForPlayer2, 700f, 400f);
            var padField = Build.Rect("PadField", mobile, new Vector2(0f, -450f)).gameObject.AddComponent<TMP_InputField>();
            padField.textComponent = Build.Text("Text", padField.transform);
            var padKey = Build.Button("PadKey", mobile, "", null, new Vector2(200f, -450f)).gameObject.AddComponent<VirtualKeyboardButton>();
            padKey.key = "A";
            padKey.targetInput = padField;
            nameManager.mobileInterface = mobile.gameObject;

            // Active at load under the canvas: its Awake builds the keys beside it and hides itself.
            var keyboard = Build.Rect("VirtualKeyboard", canvas).gameObject.AddComponent<VirtualKeyboard>();
            keyboard.keyClickClip = Build.Clip("key_click", 0.05f);
            keyboard.keySprite = Build.Sprite("key");
            nameManager.virtualKeyboard = keyboard;
        }

        private static void Fill(MenuPanelData data, string name, Transform panel, params Button[] buttons)
        {
            data.panelName = name;
            data.panelToRotate = panel;
            data.buttons = buttons;
        }

        private static Button Localized(Button button, string key)
        {
            Localized(button.transform.Find("Text").gameObject, key);
            return button;
        }

        private static GameObject Localized(GameObject label, string key)
        {
            label.AddComponent<LocalizedText>().key = key;
            return label;
        }

        /// <summary>A MenuController over the buttons, each with a highlight image, sharing the hover and click sounds.</summary>
        private static MenuController Controller(GameObject panel, GameObject sounds, bool tint, params Button[] buttons)
        {
            var controller = panel.AddComponent<MenuController>();
            controller.buttons = buttons;
            controller.highlights = new Image[buttons.Length];
            controller.ignoreSprite = new bool[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                controller.highlights[i] = Build.Image("Highlight", buttons[i].transform);
                controller.ignoreSprite[i] = tint;
            }
            controller.normalSprite = Build.Sprite("button_normal");
            controller.selectedSprite = Build.Sprite("button_selected");
            controller.activatedSprite = Build.Sprite("button_activated");
            controller.soundClickManager = sounds;
            return controller;
        }

        /// <summary>A group of five colour buttons; the colour managers bind them by child order on sceneLoaded.</summary>
        private static Button[] ColorButtons(string name, Transform panel, float y, GameObject sounds)
        {
            RectTransform group = Build.Rect(name, panel, new Vector2(0f, y));
            var buttons = new Button[MenuColors.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = Build.Button(name + "_" + i, group, null, null, new Vector2(-240f + 120f * i, 0f));
                buttons[i].GetComponent<Image>().color = MenuColors[i];
            }
            Controller(group.gameObject, sounds, false, buttons);
            return buttons;
        }

        private static TMP_InputField NameField(Transform panel)
        {
            var field = Build.Rect("NameInputField", panel, Vector2.zero, new Vector2(400f, 60f)).gameObject.AddComponent<TMP_InputField>();
            RectTransform area = Build.Rect("Text Area", field.transform);
            Build.Text("Placeholder", area, "...");
            field.textComponent = Build.Text("Text", area);
            return field;
        }

        private static Button LanguageKey(string code, Transform panel, Vector2 position)
        {
            Button button = Build.Button(code, panel, code, null, position);
            var language = button.gameObject.AddComponent<LanguageButton>();
            language.languageCode = code;
            button.onClick.AddListener(language.OnClick);
            return button;
        }

        private static void MarkButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick, float x, float y)
        {
            Button button = Build.Button(name, parent, "MARK", onClick);
            var offset = button.gameObject.AddComponent<MobileOffsetApplier>();
            offset.offsetMobileX = x;
            offset.offsetMobileY = y;
        }
    }
}
