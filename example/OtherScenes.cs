/*
 * Builds three scenes in code, along with the UI helpers they share. Splash and SplashAndroid each
 * make a camera and one object carrying a VideoPlayer and that platform's splash script. They hand
 * the player to the script, then add an event system, a canvas and a skip button whose click calls
 * the script's SkipVideo. TwoPlayerMenu makes the camera, event system and canvas first. It then
 * adds a TwoPlayerMenu component and fills its button, field and keyboard members from
 * LegacyButton, LegacyField and Keyboard, and builds a dropdown sample beneath them. Keyboard
 * calls LegacyButton once per entry of PadKeys, so its returned array follows that order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>Desktop splash: the intro video from StreamingAssets, then the menu; a skip button.</summary>
        public static void Splash()
        {
            Build.MainCamera();
            GameObject splash = Build.Obj("SplashAnimation", null, typeof(VideoPlayer), typeof(SplashAnimationLinux));
            var script = splash.GetComponent<SplashAnimationLinux>();
            // Filled in by hand from the same object, so the splash script works with the player
            // created beside it instead of leaving its field unset.
            script.videoPlayer = splash.GetComponent<VideoPlayer>();
            SkipButton(script.SkipVideo);
        }

        /// <summary>Android splash: the video from StreamingAssets, then the menu; a skip button.</summary>
        public static void SplashAndroid()
        {
            Build.MainCamera();
            GameObject splash = Build.Obj("SplashAnimation", null, typeof(VideoPlayer), typeof(SplashAnimationAndroid));
            var script = splash.GetComponent<SplashAnimationAndroid>();
            script.videoPlayer = splash.GetComponent<VideoPlayer>();
            SkipButton(script.SkipVideo);
        }

        /// <summary>
        /// Each call adds its own event system and a new canvas named "Canvas", with the button
        /// placed at (800, -450) on it.
        /// </summary>
        private static void SkipButton(UnityEngine.Events.UnityAction skip)
        {
            Build.EventSystem();
            Build.Button("SkipButton", Build.Canvas("Canvas").transform, "SKIP", skip, new Vector2(800f, -450f));
        }

        /// <summary>The letters of the two on-screen keyboards, then the two command keys.</summary>
        private static readonly string[] PadKeys =
        {
            "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S",
            "T", "U", "V", "W", "X", "Y", "Z", "BACK", "OK"
        };

        /// <summary>
        /// The keyboard two-player menu: play and quit buttons, a legacy name field and on-screen keyboard
        /// per player (P1's field saves the territory name at its end of edit), and the dropdown sample.
        /// </summary>
        public static void TwoPlayerMenu()
        {
            Build.MainCamera();
            Build.EventSystem();
            Transform canvas = Build.Canvas("Canvas").transform;

            var menu = Build.Obj("TwoPlayerMenu", canvas, typeof(RectTransform)).AddComponent<TwoPlayerMenu>();
            menu.menuButtons = new[]
            {
                LegacyButton("PlayButton", canvas, "PLAY", new Vector2(0f, 60f), menu.PlayGame),
                LegacyButton("QuitButton", canvas, "QUIT", new Vector2(0f, -60f), menu.QuitGame)
            };
            // The players' controls sit in opposite corners: P1's field is up and left at (-500,
            // 300), and P2's is down and right at (500, -300). Each keyboard sits 100 units toward
            // the middle from its field.
            menu.player1Input = LegacyField("Player1Input", canvas, new Vector2(-500f, 300f));
            menu.player2Input = LegacyField("Player2Input", canvas, new Vector2(500f, -300f));
            menu.keyboard1Buttons = Keyboard("Keyboard1", canvas, "P1Key_", new Vector2(-500f, 200f));
            menu.keyboard2Buttons = Keyboard("Keyboard2", canvas, "P2Key_", new Vector2(500f, -200f));
            // Only P1's field gets a listener: readInput's ReadStringInput receives the text when
            // editing ends, while P2's field has none.
            var territory = menu.player1Input.gameObject.AddComponent<readInput>();
            menu.player1Input.onEndEdit.AddListener(territory.ReadStringInput);

            var sample = Build.Rect("DropdownSample", canvas, new Vector2(0f, -400f)).gameObject.AddComponent<DropdownSample>();
            TMP_Dropdown plain = Build.Rect("Dropdown", sample.transform, new Vector2(-200f, 0f)).gameObject.AddComponent<TMP_Dropdown>();
            TMP_Dropdown withPlaceholder = Build.Rect("DropdownWithPlaceholder", sample.transform, new Vector2(200f, 0f)).gameObject.AddComponent<TMP_Dropdown>();
            // Its placeholder shows until a choice is made: no option selected.
            withPlaceholder.value = -1;
            Build.Set(sample, "text", Build.Text("DropdownResult", sample.transform, "", new Vector2(0f, -60f)));
            Build.Set(sample, "dropdownWithoutPlaceholder", plain);
            Build.Set(sample, "dropdownWithPlaceholder", withPlaceholder);
            Build.Button("DropdownButton", sample.transform, "SHOW", sample.OnButtonClick, new Vector2(0f, 60f));
        }

        /// <summary>A button whose label is a legacy Text child named "Text".</summary>
        private static Button LegacyButton(string name, Transform parent, string label, Vector2 position, UnityEngine.Events.UnityAction onClick = null)
        {
            RectTransform rt = Build.Rect(name, parent, position, new Vector2(120f, 40f));
            rt.gameObject.AddComponent<Image>();
            Button button = rt.gameObject.AddComponent<Button>();
            Build.Rect("Text", rt).gameObject.AddComponent<Text>().text = label;
            // Keyboard keys come through here with no action, so only the menu buttons get a click
            // listener from this helper.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        private static InputField LegacyField(string name, Transform parent, Vector2 position)
        {
            RectTransform rt = Build.Rect(name, parent, position, new Vector2(300f, 40f));
            rt.gameObject.AddComponent<Image>();
            InputField field = rt.gameObject.AddComponent<InputField>();
            // The child Text is set as textComponent, the element in which the InputField shows
            // the typed text.
            field.textComponent = Build.Rect("Text", rt).gameObject.AddComponent<Text>();
            return field;
        }

        private static Button[] Keyboard(string name, Transform parent, string prefix, Vector2 position)
        {
            RectTransform pad = Build.Rect(name, parent, position);
            var keys = new Button[PadKeys.Length];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = LegacyButton(prefix + PadKeys[i], pad, PadKeys[i], new Vector2(-350f + 70f * (i % 10), -50f * (i / 10)));
            return keys;
        }
    }
}
