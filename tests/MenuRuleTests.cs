/*
 * Checks the edge rules the menu scripts keep, through the MenuIniziale, TwoPlayerMenu and splash
 * scenes. These cover who may turn a panel, how shared-keyboard selection wraps, how colours,
 * names and the virtual keyboard clamp their input, how text falls back for an unknown language or
 * key, that the singleton managers survive a reload, and how the splash scenes meet a missing
 * video. Each test drives a fresh Play by clicks, taps and sent messages, then reads panel state,
 * the selection and stored PlayerPrefs through MenuSteps.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths the menu jobs rest on.</summary>
    public class MenuRuleTests
    {
        [Fact]
        public void MarkButtons_TheOtherPlayerRestartsTheCount_AndPressesAfterTheTitleDoNothing()
        {
            using var p = new Play("MenuIniziale");
            MainMenu menu = MenuSteps.Menu;
            // P1, then P2, then P1: the other player's press restarts the count, so the title
            // stays. A second P1 press in a row opens the main menu.
            p.Do("wait 0.1", "click MarkButtonP1", "click MarkButtonP2", "click MarkButtonP1");
            Assert.True(menu.titlePanel.activeSelf);
            p.Do("click MarkButtonP1");
            Assert.True(menu.mainMenuPanel.activeSelf);

            // Once the title is past, P2's two presses change nothing, so the languages panel
            // opened by the click stays up.
            p.Do("wait 0.1", "click LanguagesButton", "wait 0.1", "click MarkButtonP2", "click MarkButtonP2");
            Assert.True(menu.languagePanel.activeSelf);
            Assert.False(menu.mainMenuPanel.activeSelf);
        }

        [Fact]
        public void SharedKeyboard_TheTakingPressOnlyTurns_SelectionWraps_APanelStartsOnItsFirstButton()
        {
            using var p = new Play("MenuIniziale");
            MainMenu menu = MenuSteps.Menu;
            // The first Space hands the shared keyboard to P2 and only turns the still-shown title
            // to 180 degrees.
            p.Do("wait 0.1", "tap Space", "wait 0.05");
            Assert.True(menu.titlePanel.activeSelf);
            Assert.Equal(180f, menu.titlePanel.transform.localEulerAngles.z, 1);

            // UpArrow from the first main-menu button wraps to QuitButton at the bottom.
            p.Do("tap Space", "wait 0.05", "tap UpArrow", "wait 0.05");
            Assert.Equal("QuitButton", MenuSteps.Selected);
            // P1's X on QuitButton takes the keyboard back instead of quitting, turning the menu
            // to 0 degrees.
            p.Do("tap X", "wait 0.05");
            Assert.False(Engine.QuitRequested);
            Assert.Equal(0f, menu.mainMenuPanel.transform.localEulerAngles.z, 1);

            // W then X opens the languages panel, and its first button, EN, is selected.
            p.Do("tap W", "wait 0.05", "tap X", "wait 0.05");
            Assert.True(menu.languagePanel.activeSelf);
            Assert.Equal("EN", MenuSteps.Selected);
        }

        [Fact]
        public void Colours_OpeningResetsToAnOpaqueDefault_AnOutOfRangeIndexIsIgnored_ChoicesAreOpaque()
        {
            using var p = new Play("MenuIniziale");
            // Index 5 is out of range and leaves colour 3 chosen.
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP1_3", "send ColorSelectionManager SelectColor 5");
            Assert.Equal(Scenes.MenuColors[3], ColorSelectionManager.Instance.selectedColor);

            // A transparent default for P1 and an entry with alpha 0.2 for P2 test the alpha rule.
            // Reopening resets P1 to its default with alpha 1, and P2's pick is stored with alpha
            // 1.
            ColorSelectionManager.Instance.defaultColor = new Color(0.1f, 0.2f, 0.3f, 0f);
            ColorSelectionManagerP2.Instance.availableColors[0] = new Color(0.5f, 0.5f, 0.5f, 0.2f);
            p.Do("click DoneButton", "wait 0.1", "click NameBackButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP2_0");
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), ColorSelectionManager.Instance.selectedColor);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), ColorSelectionManagerP2.Instance.selectedColor);
        }

        [Fact]
        public void Names_BackRestoresTheMenu_ReopeningStartsAgainWithP1_BlankNamesGetTheDefaults()
        {
            using var p = new Play("MenuIniziale");
            p.OpenNames();
            Assert.Null(p.Find("MobileInterface"));
            Assert.Null(p.Find("Player1Button"));
            // One letter and OK complete P1's turn, so the back button must also reset whose turn
            // it is.
            p.Do("tap X", "wait 0.05", "click Key_OK", "wait 0.1", "click NameBackButton", "wait 0.1");
            Assert.True(MenuSteps.Menu.mainMenuPanel.activeSelf);
            Assert.NotNull(p.Find("MobileInterface"));
            Assert.NotNull(p.Find("Player1Button"));
            Assert.Null(p.Find("VirtualKeyboard_UI"));

            // Reopened, the panel is upright and asks P1 again.
            p.Do("click PacifyButton", "wait 0.1", "click DoneButton", "wait 0.1");
            Assert.Equal(0f, MenuSteps.Menu.selectNamePanel.transform.localEulerAngles.z, 1);
            Assert.NotNull(p.Find("Player1Instruction"));
            Assert.Null(p.Find("Player2Instruction"));

            // Only a space typed: trimmed, it gives the default name.
            p.Do("press S", "wait 1", "release S", "wait 0.3", "tap D", "wait 0.3", "tap D", "wait 0.3", "tap X", "wait 0.05");
            Assert.Equal(" ", MenuSteps.NameField);
            // Two OKs store both names. P1's lone space trims to nothing, so both players fall
            // back to Player 1 and Player 2.
            p.Do("click Key_OK", "wait 0.05", "click Key_OK", "wait 0.02");
            Assert.Equal("Player 1", PlayerPrefs.GetString("Player1Name"));
            Assert.Equal("Player 2", PlayerPrefs.GetString("Player2Name"));
        }

        [Fact]
        public void VirtualKeyboard_KeepsTheLimit_HeldKeysRepeat_AndTheColumnClampsIntoTheShortRow()
        {
            using var p = new Play("MenuIniziale");
            p.OpenNames();
            // 21 taps on the first key reach the limit of 20, with an automatic capital Q followed
            // by 19 lowercase q. The last tap is refused.
            for (int i = 0; i < 21; i++) p.Do("tap X", "wait 0.05");
            Assert.Equal("Q" + new string('q', 19), MenuSteps.NameField);

            // Right to the row's end, then down to the special row of five: the column lands on OK.
            p.Do("press D", "wait 3", "release D", "press S", "wait 1.2", "release S", "tap X", "wait 0.05");
            // OK passed the turn to P2 and cleared the field.
            Assert.NotNull(p.Find("Player2Instruction"));
            Assert.Equal("", MenuSteps.NameField);

            // Right along the seven-letter row stops on its last shown key, m.
            p.Do("tap DownArrow", "wait 0.3", "tap DownArrow", "wait 0.3", "press RightArrow", "wait 3", "release RightArrow", "tap Space", "wait 0.05");
            // The first letter again gets the automatic capital.
            Assert.Equal("M", MenuSteps.NameField);
        }

        [Fact]
        public void VirtualKeyboard_LayersCycleAndOnlyCasedLayersTakeCapsAndNoAutoCapitalOutsideAbc()
        {
            using var p = new Play("MenuIniziale");
            // The first key of the CYR layer comes out in lower case, so the automatic capital
            // applies only on ABC. After shift the next letter is a capital.
            p.OpenNames().Do("click Key_ABC", "tap X", "wait 0.05");
            Assert.Equal("а", MenuSteps.NameField);
            p.Do("click Key_⇧", "tap X", "wait 0.05");
            Assert.Equal("аА", MenuSteps.NameField);

            // Six more clicks walk every layer back to ABC. Shift is disabled on HIR and enabled
            // again on ABC.
            Func<string> layer = () => p.Find("Key_ABC").GetComponentInChildren<TMP_Text>().text;
            var seen = new[] { layer() }.ToList();
            for (int i = 0; i < 6; i++)
            {
                p.Do("click Key_ABC");
                seen.Add(layer());
                if (layer() == "HIR") Assert.False(p.Get<Button>("Key_⇧").interactable);
            }
            Assert.Equal(new[] { "CYR", "GRK", "HIR", "KOR", "ARB", "CHN", "ABC" }, seen);
            Assert.True(p.Get<Button>("Key_⇧").interactable);
        }

        [Fact]
        public void Localization_FallsBackToTheKeyForAnUnknownLanguageOrKey()
        {
            using var p = new Play("MenuIniziale");
            PlayerPrefs.SetString("Language", "FR");
            PlayerPrefs.Save();
            p.Start("MenuIniziale");
            // FR is not a known language, so the button shows its key PLAY_BUTTON. An unknown key
            // asked for in IT returns the key itself.
            p.Do("wait 0.1", "click StartButton", "wait 0.1");
            Assert.Equal("PLAY_BUTTON", MenuSteps.Label(p.Find("PacifyButton").transform));
            Assert.Equal("NO_SUCH_KEY", Localization.GetText("NO_SUCH_KEY", "IT"));
        }

        [Fact]
        public void Singletons_AMenuReloadKeepsTheFirstInstancesAndTheLanguage()
        {
            using var p = new Play("MenuIniziale");
            // After choosing IT and reloading the scene, the first LanguageManager instance stays,
            // only one object carries each of the three managers, and the texts stay in Italian.
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click LanguagesButton", "wait 0.1", "click IT");
            LanguageManager first = LanguageManager.Instance;
            p.Do("scene MenuIniziale", "wait 0.1", "click StartButton", "wait 0.1");
            Assert.Same(first, LanguageManager.Instance);
            Assert.Single(Engine.SceneObjects, o => o.GetComponent<LanguageManager>() != null);
            Assert.Single(Engine.SceneObjects, o => o.GetComponent<ColorSelectionManager>() != null);
            Assert.Single(Engine.SceneObjects, o => o.GetComponent<LeaderboardManager>() != null);
            Assert.Equal("LINGUE", MenuSteps.Label(p.Find("LanguagesButton").transform));
        }

        [Fact]
        public void Blink_TheTextIsOpaqueAgainWhenTheTitleHides()
        {
            using var p = new Play("MenuIniziale");
            // At 0.4 s the blink has dimmed the text. Hiding the title by StartButton sets it back
            // to alpha 1.
            p.Do("wait 0.4");
            TMP_Text blink = p.Get<TMP_Text>("BlinkText");
            Assert.True(blink.color.a < 0.9f);
            p.Do("click StartButton");
            Assert.Equal(1f, blink.color.a);
        }

        [Fact]
        public void Splash_AMissingVideoIsReportedAndTheSceneStaysUntilSkipped()
        {
            // Saved so that the finally block can put back the root that Play chose, for later
            // tests.
            string root = Directory.GetCurrentDirectory();
            using var p = new Play("MenuIniziale");
            try
            {
                // From the temporary directory, the relative video paths no longer lead to the
                // videos.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                p.Start("Splash");
                p.Do("wait 0.2");
                Assert.Equal("Splash", Engine.ActiveScene);
                Assert.Contains("ERROR: Video non trovato", p.Log);
                // Splash logs the missing video and waits until SkipButton loads MenuIniziale.
                p.Do("click SkipButton", "wait 0.02");
                Assert.Equal("MenuIniziale", Engine.ActiveScene);

                // SplashAndroid also stays, and logs a read error instead.
                p.Start("SplashAndroid");
                p.Do("wait 0.2");
                Assert.Equal("SplashAndroid", Engine.ActiveScene);
                Assert.Contains("ERROR: Video error: Cannot read file", p.Log);
            }
            finally
            {
                Directory.SetCurrentDirectory(root);
            }
        }

        [Fact]
        public void TwoPlayerMenu_WhileOneTypesTheMenuAndTheOtherKeyboardWait_ReopeningClearsTheField()
        {
            using var p = new Play("TwoPlayerMenu");
            // While P1 types on its keyboard, P2's keys leave P2's keyboard closed. PlayButton and
            // P1's key B both show the yellow highlight.
            p.Do("wait 0.1", "tap A", "wait 0.05", "tap Space", "wait 0.05", "tap LeftArrow", "wait 0.05", "tap S", "wait 0.05");
            Assert.Null(p.Find("P2Key_A"));
            Assert.Equal(Color.yellow, p.Get<Button>("PlayButton").colors.normalColor);
            Assert.Equal(Color.yellow, p.Get<Button>("P1Key_B").colors.normalColor);

            // Two W and a Space close P1's keyboard with A typed. Tapping A reopens it and clears
            // the field.
            p.Do("tap W", "wait 0.05", "tap W", "wait 0.05", "tap Space", "wait 0.05");
            Assert.Equal("A", p.Get<InputField>("Player1Input").text);
            p.Do("tap A", "wait 0.05");
            Assert.Equal("", p.Get<InputField>("Player1Input").text);
        }
    }
}
