/*
 * Holds MenuSteps, helpers that find the menu objects and read labels, the selection and the name
 * field, and MenuTests, one test for each job of the menu, splash and two-player scenes. The
 * helpers look up MainMenu and MenuKeyboardController afresh on every read, so they follow a scene
 * reload. The tests drive Play with clicks, taps, holds and sent messages, then check panels,
 * rotations, colours, sounds, stored PlayerPrefs, the captured log and the active scene.
 */
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Steps shared by the menu tests.</summary>
    internal static class MenuSteps
    {
        /// <summary>
        /// Found anew on each read, so it always points at the instance in the scene loaded now.
        /// </summary>
        public static MainMenu Menu => Object.FindObjectOfType<MainMenu>();

        public static MenuKeyboardController Keys => Object.FindObjectOfType<MenuKeyboardController>();

        /// <summary>
        /// Includes inactive children, so a label under a hidden object can still be read.
        /// </summary>
        public static string Label(Transform button) => button.GetComponentInChildren<TMP_Text>(true).text;

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public static string Selected => EventSystem.current.currentSelectedGameObject?.name;

        /// <summary>From the title to the name panel, by the pointer.</summary>
        public static Play OpenNames(this Play p)
            => p.Do("wait 0.1", "click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click DoneButton", "wait 0.1");

        /// <summary>
        /// The InputField of the SelectNameManager on the name panel.
        /// </summary>
        public static string NameField => Menu.selectNamePanel.GetComponent<SelectNameManager>().nameInputField.text;
    }

    /// <summary>One test per job of the menus, the splash and the small scripts, through the example's scenes.</summary>
    public class MenuTests
    {
        [Fact]
        public void M1_MarkPressedTwiceBySamePlayerOpensTheMainMenu()
        {
            using var p = new Play("MenuIniziale");
            p.Do("wait 0.1", "click MarkButtonP1");
            Assert.True(MenuSteps.Menu.titlePanel.activeSelf);
            // The second press from the same player opens the main menu, and the engine recorded
            // no exception.
            p.Do("click MarkButtonP1");
            Assert.False(MenuSteps.Menu.titlePanel.activeSelf);
            Assert.True(MenuSteps.Menu.mainMenuPanel.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void M2_SharedKeyboardMovesSelectionAndTurnsEveryPanelForPlayer2()
        {
            using var p = new Play("MenuIniziale");
            // X, the shared keyboard's key for P1, passes the title. S then moves to
            // LanguagesButton, and P1's button shows green.
            p.Do("wait 0.1", "tap X", "wait 0.1", "tap S", "wait 0.05");
            MainMenu menu = MenuSteps.Menu;
            MenuKeyboardController keys = MenuSteps.Keys;
            Assert.True(menu.mainMenuPanel.activeSelf);
            Assert.Equal("LanguagesButton", MenuSteps.Selected);
            Assert.Equal(new Color(0.2f, 0.8f, 0.2f), keys.player1Button.colors.normalColor);

            // Space hands the keyboard to P2. Every panel turns 180 degrees, the hidden
            // languagePanel included; P2's button goes blue, P1's goes white, and a sound plays.
            p.Do("tap Space", "wait 0.05");
            Assert.Equal(180f, menu.mainMenuPanel.transform.localEulerAngles.z, 1);
            Assert.Equal(180f, menu.languagePanel.transform.localEulerAngles.z, 1);
            Assert.Equal(new Color(0.2f, 0.5f, 1f), keys.player2Button.colors.normalColor);
            Assert.Equal(Color.white, keys.player1Button.colors.normalColor);
            Assert.True(keys.audioSource.isPlaying);

            // Up returns to PacifyButton, and its panel opens turned for P2 with SelectColorP1_0
            // selected.
            p.Do("tap UpArrow", "wait 0.05", "tap Space", "wait 0.05");
            Assert.True(menu.panelPacify.activeSelf);
            Assert.Equal(180f, menu.panelPacify.transform.localEulerAngles.z, 1);
            Assert.Equal("SelectColorP1_0", MenuSteps.Selected);
        }

        [Fact]
        public void M3_MenuControllerFollowsHoverAndItsKeysAndActivates()
        {
            using var p = new Play("MenuIniziale");
            // Hovering QuitButton gives it the button_selected sprite, lights highlight 2 and
            // plays HoverSound.
            p.Do("wait 0.1", "click StartButton", "wait 0.3", "hover QuitButton");
            MenuController controller = MenuSteps.Menu.mainMenuPanel.GetComponent<MenuController>();
            Assert.Equal("button_selected", p.Get<Image>("QuitButton").sprite.name);
            Assert.Equal("button_normal", p.Get<Image>("PacifyButton").sprite.name);
            Assert.True(controller.highlights[2].enabled);
            Assert.False(controller.highlights[0].enabled);
            Assert.True(p.Get<AudioSource>("HoverSound").isPlaying);

            // W moves the selection up to LanguagesButton, with the same look and sound.
            p.Do("wait 0.3", "tap W", "wait 0.05");
            Assert.Equal("button_selected", p.Get<Image>("LanguagesButton").sprite.name);
            Assert.True(p.Get<AudioSource>("HoverSound").isPlaying);

            // Return activates the selected button and plays ClickSound.
            p.Do("tap Return", "wait 0.05");
            Assert.True(MenuSteps.Menu.languagePanel.activeSelf);
            Assert.False(MenuSteps.Menu.mainMenuPanel.activeSelf);
            Assert.True(p.Get<AudioSource>("ClickSound").isPlaying);

            // A mouse click runs the button's handler once.
            p.Do("click LanguageBackButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP1_2");
            // Exactly one log line for the pick proves that the click ran the handler once.
            Assert.Single(p.Log.Split('\n'), l => l.StartsWith("Player 1 - Colore selezionato"));
        }

        [Fact]
        public void M4_LanguageSwitchesEveryTextAndStaysAfterARestart()
        {
            using var p = new Play("MenuIniziale");
            // Choosing IT relabels the texts already on screen at once.
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click LanguagesButton", "wait 0.1", "click IT", "wait 0.05");
            Assert.Equal("INDIETRO", MenuSteps.Label(p.Find("LanguageBackButton").transform));
            Assert.Equal("LINGUE", MenuSteps.Label(MenuSteps.Menu.mainMenuPanel.transform.Find("LanguagesButton")));

            // After a restart the choice is read back from the kept PlayerPrefs file, and it also
            // reaches the game scene's timer.
            p.Start("MenuIniziale");
            p.Do("wait 0.1", "click StartButton", "wait 0.1");
            Assert.Equal("COMBATTI PER LA PACE", MenuSteps.Label(p.Find("PacifyButton").transform));

            p.Do("scene piscgame", "wait 0.1");
            Assert.StartsWith("Tempo ", p.Get<TMP_Text>("TimerP1").text);
        }

        [Fact]
        public void M5_EachPlayerPicksAColourAndAReloadResetsAndRebinds()
        {
            using var p = new Play("MenuIniziale");
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP1_2", "click SelectColorP2_4");
            Assert.Equal(Scenes.MenuColors[2], ColorSelectionManager.Instance.selectedColor);
            Assert.Equal(Scenes.MenuColors[4], ColorSelectionManagerP2.Instance.selectedColor);

            // Reloading MenuIniziale resets P1's colour to white, and the buttons act on the
            // managers of the new scene.
            p.Do("scene MenuIniziale", "wait 0.1");
            Assert.Equal(Color.white, ColorSelectionManager.Instance.selectedColor);
            p.Do("click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP1_1", "click SelectColorP2_3");
            Assert.Equal(Scenes.MenuColors[1], ColorSelectionManager.Instance.selectedColor);
            Assert.Equal(Scenes.MenuColors[3], ColorSelectionManagerP2.Instance.selectedColor);
        }

        [Fact]
        public void M6_NamesAreEnteredInTurnSavedAndTheGameLoads()
        {
            using var p = new Play("MenuIniziale");
            // P1 types Q, steps right for w, then presses OK. The panel turns 180 degrees for P2,
            // and the field is cleared.
            p.OpenNames().Do("tap X", "wait 0.3", "tap D", "wait 0.3", "tap X", "wait 0.1", "click Key_OK", "wait 0.1");
            Assert.Equal(180f, MenuSteps.Menu.selectNamePanel.transform.localEulerAngles.z, 1);
            Assert.Equal("", MenuSteps.NameField);

            // P2's OK with an empty field loads Ready.
            p.Do("click Key_OK", "wait 0.02");
            Assert.Equal("Ready", Engine.ActiveScene);
            // Read after a restart, so the names come from the kept PlayerPrefs file: P1 keeps Qw
            // and P2 gets the default.
            p.Start("MenuIniziale");
            Assert.Equal("Qw", PlayerPrefs.GetString("Player1Name"));
            Assert.Equal("Player 2", PlayerPrefs.GetString("Player2Name"));

            // With the virtual keyboard hidden the field takes typed text: X is a letter, Return confirms.
            p.OpenNames().Do("tap X", "wait 0.1", "send VirtualKeyboard Hide", "tap X", "wait 0.05");
            Assert.Equal("Q", MenuSteps.NameField);
            p.Do("tap Return", "wait 0.05");
            Assert.NotNull(p.Find("Player2Instruction"));
        }

        [Fact]
        public void M7_VirtualKeyboardTypesCapitalFirstCapsLayersSpaceAndBackspace()
        {
            using var p = new Play("MenuIniziale");
            // Outside the name panel, PadKey held down and a Space put A into PadField.
            p.Do("wait 0.1", "down PadKey", "tap Space", "wait 0.05");
            Assert.Equal("A", p.Get<TMP_InputField>("PadField").text);

            // Q, then w, then shift for W: the first letter is a capital, the rest lower case
            // unless shifted.
            p.OpenNames().Do("tap X", "wait 0.3", "tap D", "wait 0.3", "tap X", "wait 0.05", "click Key_⇧", "tap X", "wait 0.05");
            Assert.Equal("QwW", MenuSteps.NameField);

            // Down to the special row: the column clamps onto the layer key, then space and backspace.
            p.Do("tap S", "wait 0.3", "tap S", "wait 0.3", "tap S", "wait 0.3", "tap X", "wait 0.05");
            // X on the layer key switched the layer to CYR.
            Assert.Equal("CYR", p.Find("Key_ABC").GetComponentInChildren<TMP_Text>().text);
            // One step right is the space key.
            p.Do("tap D", "wait 0.3", "tap X", "wait 0.05");
            Assert.Equal("QwW ", MenuSteps.NameField);
            // The next key right is backspace, which removes the space. Three steps up on the CYR
            // layer then reach the key that types г.
            p.Do("tap D", "wait 0.3", "tap X", "wait 0.05", "tap W", "wait 0.3", "tap W", "wait 0.3", "tap W", "wait 0.3", "tap X", "wait 0.05");
            Assert.Equal("QwWг", MenuSteps.NameField);

            // Keys pressed as the panel opens, while the field keeps the default limit of zero (none).
            p.Start("MenuIniziale");
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click DoneButton",
                "click Canvas/VirtualKeyboard_UI/Row/Key_", "click Canvas/VirtualKeyboard_UI/SpecialRow/Key_");
            // Q from the Row key, then a space from the SpecialRow key.
            Assert.Equal("Q ", MenuSteps.NameField);
        }

        [Fact]
        public void M8_MusicBlinkDriftAndMobileOffset()
        {
            using var p = new Play("MenuIniziale");
            // Between 0.3 and 0.7 s the blink alpha and the Background position both change while
            // Music plays. MarkButtonP1 sits at (-700, -400).
            p.Do("wait 0.3");
            float alpha = p.Get<TMP_Text>("BlinkText").color.a;
            Vector3 drift = p.Find("Background").transform.position;
            p.Do("wait 0.4");
            Assert.True(p.Get<AudioSource>("Music").isPlaying);
            Assert.NotEqual(alpha, p.Get<TMP_Text>("BlinkText").color.a);
            Assert.NotEqual(drift, p.Find("Background").transform.position);
            Assert.Equal(new Vector2(-700f, -400f), ((RectTransform)p.Find("MarkButtonP1").transform).anchoredPosition);
        }

        [Fact]
        public void M9_QuitFromEitherMenuStopsTheHost()
        {
            using var p = new Play("MenuIniziale");
            // From the title, S twice reaches QuitButton, and X quits.
            p.Do("wait 0.1", "tap X", "wait 0.1", "tap S", "wait 0.05", "tap S", "wait 0.05", "tap X", "wait 0.05");
            Assert.True(Engine.QuitRequested);

            p.Start("TwoPlayerMenu");
            // In TwoPlayerMenu, DownArrow then X also quits.
            p.Do("wait 0.1", "tap DownArrow", "wait 0.05", "tap X", "wait 0.05");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void S1_SplashPlaysTheVideoThenLoadsTheMenu()
        {
            // With no scene given, the program starts at Splash.
            using var p = new Play();
            Assert.Equal("Splash", Engine.ActiveScene);
            // Within 0.1 s the video is prepared and the menu loads.
            p.Do("wait 0.1");
            Assert.Contains("Video prepared!", p.Log);
            Assert.Equal("MenuIniziale", Engine.ActiveScene);

            p.Start("SplashAndroid");
            p.Do("wait 0.1");
            Assert.Equal("MenuIniziale", Engine.ActiveScene);
        }

        [Fact]
        public void T1_TwoPlayerMenuTypesNamesOnTheOnScreenKeyboardsAndPlays()
        {
            using var p = new Play("TwoPlayerMenu");
            // A opens P1's keyboard on its first key.
            p.Do("wait 0.1", "tap A", "wait 0.05", "tap Space", "wait 0.05", "tap D", "wait 0.05", "tap Space", "wait 0.05");
            Assert.Equal("AB", p.Get<InputField>("Player1Input").text);
            // Up twice and a Space close P1's keyboard.
            p.Do("tap W", "wait 0.05", "tap W", "wait 0.05", "tap Space", "wait 0.05");
            Assert.Null(p.Find("P1Key_A"));

            // P2 likewise opens on A; two steps left wrap to BACK, which deletes it; right to OK closes.
            p.Do("tap LeftArrow", "wait 0.05", "tap X", "wait 0.05");
            Assert.Equal("A", p.Get<InputField>("Player2Input").text);
            p.Do("tap LeftArrow", "wait 0.05", "tap LeftArrow", "wait 0.05", "tap X", "wait 0.05", "tap RightArrow", "wait 0.05", "tap X", "wait 0.05");
            Assert.Equal("", p.Get<InputField>("Player2Input").text);
            Assert.Null(p.Find("P2Key_A"));

            // With both keyboards closed, Space loads piscgame.
            p.Do("tap Space", "wait 0.1");
            Assert.Equal("piscgame", Engine.ActiveScene);
        }

        [Fact]
        public void X1_SmallScripts()
        {
            using var p = new Play("TwoPlayerMenu");
            // Deactivating the input field stores its text under Territorio.
            p.Do("wait 0.1", "tap A", "wait 0.05", "tap Space", "wait 0.05", "down Player1Input", "send Player1Input DeactivateInputField");
            Assert.Equal("A", PlayerPrefs.GetString("Territorio"));

            // DropdownButton with nothing selected shows an error. A value set without notifying
            // is then reported.
            p.Do("click DropdownButton");
            Assert.Equal("Error: Please make a selection", p.Get<TMP_Text>("DropdownResult").text);
            p.Do("send DropdownWithPlaceholder SetValueWithoutNotify 2", "click DropdownButton");
            Assert.Equal("Selected values:\n0 - 2", p.Get<TMP_Text>("DropdownResult").text);

            // The two queries, typed as a user would: the map is opaque but for a block at x 3..5, y -1..1.
            p.Start("piscgame");
            // Each reply is printed to the log, so the lines follow the order of the sends.
            p.Do("wait 0.05", "send PlayerColorManager GetPlayerColor 0", "send PlayerColorManager GetPlayerColor 1",
                "send PlayerColorManager GetPlayerColor 2", "send Mappa ÈCalpestabile 0,0", "send Mappa ÈCalpestabile 4,0",
                "send Mappa ÈCalpestabile 8.5,0");
            Assert.Contains("RGBA(1.000, 0.000, 0.000, 1.000)\nRGBA(0.000, 0.000, 1.000, 1.000)\nRGBA(1.000, 1.000, 1.000, 1.000)\nTrue\nFalse\nFalse\n",
                p.Log.Replace("\r", ""));
            // A point that is not a number throws ArgumentException out of the send.
            Assert.Throws<System.ArgumentException>(() => p.Do("send Mappa ÈCalpestabile x"));
            // TerreText reads Terre:1, and the log reports a width of 16.
            Assert.Equal("Terre:1", p.Get<TMP_Text>("TerreText").text);
            Assert.Contains("Width:  16\n", p.Log.Replace("\r", ""));
        }
    }
}
