/*
 * Drives the game scene piscgame, and the Ready scene, through Play's typed commands, then checks
 * the results by reading objects, components, scores and the captured log. Most tests start from
 * GameParts.Game, which loads the scene and forces both players onto spawn point 0 so that
 * positions and scores begin the same. The few tests that need the scene's own spawn, the menu or
 * the intro build their own Play. GameParts turns key holds, notices, leaderboard rows and the
 * end-screen steps into short calls that return the Play so they chain. Waits are scene seconds,
 * and several asserted values follow from the exact wait lengths used.
 */
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.GameParts;

namespace Tests
{
    /// <summary>One short test for each job of the game scene, and S2.</summary>
    public class GameTests
    {
        [Fact]
        public void G1_MoveStopsAtTheBlockWrapsAtTheEdgeAndTheJoystickMovesP2()
        {
            using Play p = Game();
            // LeftArrow drives Player2, and the flag is read while the key is still down, because
            // the release below clears it.
            p.Do("press LeftArrow", "wait 1.5");
            Assert.True(p.Get<Animator>("Player2").GetBool("correndoSX"));
            // The short wait after the release lets the frame that clears the flag run before it
            // is read.
            p.Do("release LeftArrow", "wait 0.05");
            Assert.False(p.Get<Animator>("Player2").GetBool("correndoSX"));
            // 9 units left of x 0.03 is past the edge at -8: wrapped to 7.03.
            Assert.Equal(7.03f, p.Pos("Player2").x, 2);
            // At the 6 units per second implied by 9 units in 1.5 s, 0.8 s takes y from -0.05 to
            // 4.75. That is past the top edge at 4.5, and wrapping by the map's height of 9 gives
            // -4.25, inside the range.
            p.Do("press UpArrow", "wait 0.8", "release UpArrow");
            Assert.InRange(p.Pos("Player2").y, -4.5f, -4f);
            // From any point the step off the map is let through and wraps: 9 units left of x -4 is 3.
            p.Do("send SpawnManager SpawnInPuntoSpecifico 1").Hold("LeftArrow", 1.5f);
            Assert.Equal(3f, p.Pos("Player2").x, 1);

            // Back at spawn point 0, D moves Player1 right toward the block for 1 s.
            p.Do("send SpawnManager SpawnInPuntoSpecifico 0", "press D", "wait 1", "release D");
            // The transparent block starts at x 3: the step whose predicted point enters it is refused.
            Assert.Equal(2.79f, p.Pos("Player1").x, 2);

            // A pointer down, a drag and a pointer up on the on-screen JoystickP2, with no key
            // pressed, must carry Player2 more than 2 units left of its spawn x of 0.03.
            p.Do("down JoystickP2", "drag JoystickP2 1760 240", "wait 0.5", "up JoystickP2", "wait 0.05");
            Assert.True(p.Pos("Player2").x < -2f);
        }

        [Fact]
        public void G2_HoldingTheMarkKeyOrButtonLeavesAStainAndScores()
        {
            using Play p = Game();
            // A 2 s hold of X gives 27 here, the same figure the end screens in G8 and G9 show
            // after the same hold.
            p.Hold("X", 2f);
            Assert.StartsWith("Marked lands 27", p.Get<TMP_Text>("PunteggioP1").text);
            // Assert.Single also fails if the release left a second clone behind.
            SpriteRenderer first = Assert.Single(All("MacchiaSprite(Clone)")).GetComponent<SpriteRenderer>();
            Assert.StartsWith("macchia", first.sprite.name);

            // P2 marks through its on-screen MarcaP2 button, by pointer down and up, instead of a
            // key.
            p.Do("down MarcaP2", "wait 2", "up MarcaP2", "wait 0.05");
            Assert.True(p.Score("Player2") > 0f);
            // Play.Start resets MacchiaOrderManager.ordineCorrente to 0 before each run, which
            // lets this check expect the orders 0 and 1 exactly.
            int[] orders = All("MacchiaSprite(Clone)").Select(s => s.GetComponent<SpriteRenderer>().sortingOrder).ToArray();
            Assert.Equal(new[] { 0, 1 }, orders);
        }

        [Fact]
        public void G3_TheTankFallsOnReleaseAndRefillsAfterTheDelay()
        {
            using Play p = Game();
            // Three seconds of marking drain the SerbatoioP1 slider into the band from 400 to 490.
            p.Hold("X", 3f);
            float after = p.Get<Slider>("SerbatoioP1").value;
            Assert.InRange(after, 400f, 490f);
            // For 1.5 s after the release the value must not move at all, so the refill waits out
            // a delay instead of starting at once.
            p.Do("wait 1.5");
            Assert.Equal(after, p.Get<Slider>("SerbatoioP1").value);
            // By 3 s after the release the slider has risen by more than 10.
            p.Do("wait 1.5");
            Assert.True(p.Get<Slider>("SerbatoioP1").value > after + 10f);
        }

        [Fact]
        public void G4_AStainOverTheOpponentsTakesItOnce()
        {
            using Play p = Game();
            // G7 shows that marks made early in the round raise no notice, so the 5 s wait lets
            // the RECONQUEST notice below appear.
            p.Do("wait 5");
            p.Hold("X", 2f);
            // blot is P1's score after one 2 s mark.
            float blot = p.Score("Player1");
            // A step left with A and a second identical mark, so before is P1's score with two
            // marks in place.
            p.Hold("A", 0.5f).Hold("X", 2f);
            float before = p.Score("Player1");

            // P2 marks on the spot with Space for 2 s. P1 must lose exactly twice one mark's
            // score, so a second deduction for the same mark would show as a larger drop.
            p.Hold("Space", 2f);
            Assert.Equal(before - 2f * blot, p.Score("Player1"), 2);
            // The expected text is built with the invariant culture so that its two-decimal value
            // is written with a point.
            Assert.Contains(string.Format(CultureInfo.InvariantCulture, "BONUS CONQUISTA! +{0:F2}", 1.2f * blot), p.Log);
            // Notices returns the texts unchanged, so the tab in front is part of the expected
            // string.
            Assert.Contains("\tRECONQUEST!", p.Notices("P2"));
        }

        [Fact]
        public void G5_LabelsCarryTheSavedNameAndMergingGroupsPaysAFusionBonus()
        {
            using Play p = Game();
            // The name is saved before Start, so the restarted program finds it in the PlayerPrefs
            // file that Start keeps.
            PlayerPrefs.SetString("Player1Name", "Anna");
            PlayerPrefs.Save();
            p.Start("piscgame");
            // The restart discarded Game's placement, so the spawn call is made again.
            p.Do("wait 0.2", "send SpawnManager SpawnInPuntoSpecifico 0", "wait 5");
            // Two marks with a step between them give two labels, each showing the saved name.
            p.Hold("X", 2f).Hold("A", 0.5f).Hold("X", 2f);
            Assert.Equal(new[] { "Anna", "Anna" }, All("EtichettaTerra(Clone)").Select(l => l.GetComponent<TextMeshPro>().text));

            float before = p.Score("Player1");
            // A short step back right and a third mark join the two groups. The labels merge into
            // one, and P1 gains more than the 5.00 bonus alone.
            p.Hold("D", 0.25f).Hold("X", 2f);
            Assert.Single(All("EtichettaTerra(Clone)"));
            Assert.Contains("FUSION!", p.Notices("P1"));
            Assert.Contains("BONUS FUSIONE RICEVUTO! +5.00", p.Log);
            Assert.True(p.Score("Player1") - before > 5f);
            // The bonus notice's extra offset and the score notice came in one frame: the base is back.
            Assert.True(p.Get<IndicatoreBonusUI>("IndicatoreBonusP1").offsetDalGiocatore == new Vector3(0f, 40f, 0f));
        }

        [Fact]
        public void G6_TheReversedMapInvertsControlsAndFavoursP2()
        {
            using Play p = Game();
            // UsaSpriteAlternativo is sent after 5 s. At 0.07 s later the Mappa sprite still reads
            // mappa, and REVERSE! is already shown for P2.
            p.Do("wait 5", "send Mappa UsaSpriteAlternativo", "wait 0.07");
            string flashing = p.Get<SpriteRenderer>("Mappa").sprite.name;
            Assert.Contains("REVERSE!", p.Notices("P2"));
            // Only after 0.3 s more has the sprite settled on mappa_rovesciata.
            p.Do("wait 0.3");
            Assert.Equal("mappa_rovesciata", p.Get<SpriteRenderer>("Mappa").sprite.name);
            Assert.Equal("mappa", flashing);

            // With the map reversed, D moves P1 left, below -2 after 0.5 s.
            p.Hold("D", 0.5f);
            Assert.True(p.Pos("Player1").x < -2f);
            // Both players mark together for 2 s so their scores can be compared, and P2's must
            // come out at 1.5 times P1's.
            p.Do("press X", "press Space", "wait 2", "release X", "release Space", "wait 0.05");
            Assert.Equal(1.5f * p.Score("Player1"), p.Score("Player2"), 2);

            // UsaSpriteNormale restores the sprite, and D moves P1 right again.
            p.Do("send Mappa UsaSpriteNormale", "wait 0.4").Hold("D", 0.5f);
            Assert.Equal("mappa", p.Get<SpriteRenderer>("Mappa").sprite.name);
            Assert.True(p.Pos("Player1").x > 0f);
        }

        [Fact]
        public void G7_NoticesAreSilentAtFirstThenShownTurnedForP1AndDestroyed()
        {
            using Play p = Game();
            // A 1.5 s mark right after the start raises no notice for P1.
            p.Hold("X", 1.5f);
            Assert.Empty(p.Notices("P1"));
            // After a further 3.5 s wait, a step left and a 3.5 s mark raise GOOD!, with the clip
            // tempo on a TempAudioSourceTempo object.
            p.Do("wait 3.5").Hold("A", 0.3f).Do("press X", "wait 3.5", "release X", "wait 0.02");
            Assert.Contains("GOOD!", p.Notices("P1"));
            Assert.Equal("tempo", p.Get<AudioSource>("TempAudioSourceTempo").clip.name);
            // The score notice sits under CanvasBonus/IndicatoreBonusP1, begins with + and is
            // turned 180 degrees for P1.
            GameObject score = p.Find("CanvasBonus/IndicatoreBonusP1/NotificaPunteggio");
            Assert.StartsWith("+", score.GetComponent<TMP_Text>().text);
            Assert.Equal(180f, score.transform.localEulerAngles.z, 1);
            // 2.6 s later every notice under IndicatoreBonusP1 has been destroyed.
            p.Do("wait 2.6");
            Assert.Empty(p.Notices("P1"));
        }

        [Fact]
        public void G8_TheRoundEndsAndStepsEachPlayerThroughItsScreens()
        {
            using Play p = Game();
            // After 100 s TimerP1 reads Time 5. About 4.8 s later the round is over: FineGiocoP1
            // is up, SerbatoioP1 is gone, and VincitoreText names player 1, the only player who
            // marked.
            p.Hold("X", 2f).Do("wait 100");
            Assert.Equal("Time 5", p.Get<TMP_Text>("TimerP1").text);
            p.Do("wait 4.8");
            Assert.NotNull(p.Find("FineGiocoP1"));
            Assert.Null(p.Find("SerbatoioP1"));
            Assert.Equal("Ha vinto il Giocatore 1!", p.Get<TMP_Text>("VincitoreText").text);

            // Each screen moves on with X for P1 and Space for P2 after a 0.3 s pause. P1 lands on
            // HaiVintoP1 and P2 on HaiPersoP2.
            p.Do("wait 0.3", "tap X", "tap Space", "wait 0.1");
            Assert.NotNull(p.Find("HaiVintoP1"));
            Assert.NotNull(p.Find("HaiPersoP2"));
            Assert.StartsWith("Conquered lands\n27", p.Get<TMP_Text>("PunteggioP1").text);
            // Only X is tapped, so only P1 moves on to GrossoP1. Clicking PremiX then clears P1's
            // screens within 1.2 s.
            p.Do("wait 0.3", "tap X", "wait 0.1");
            Assert.NotNull(p.Find("GrossoP1"));
            Assert.Null(p.Find("GrossoP2"));
            p.Do("wait 0.2", "click PremiX", "wait 1.2");
            Assert.Null(p.Find("GrossoP1"));
            Assert.Null(p.Find("PanelP1"));
        }

        [Fact]
        public void G9_TheLeaderboardIsShownConfirmedAndKeptAcrossRuns()
        {
            using Play p = Game();
            // After the end screens both HUDs show the CLASSIFICA leaderboard. Row 0 on P2's panel
            // holds P1's 27 in gold (1, 0.84, 0), and row 1 is P2 under the default name.
            p.Hold("X", 2f).Do("wait 105").ToLeaderboard();
            Assert.Equal("CLASSIFICA", p.Get<TMP_Text>("TitoloP1").text);
            TMP_Text top = p.Row("P2", 0, "Punteggio");
            Assert.Equal("27", top.text);
            Assert.Equal(new Color(1f, 0.84f, 0f), top.color);
            Assert.Equal("Player 2", p.Row("P2", 1, "Nome").text);

            // X alone does not bring up RigiocaP1. It appears for both players only once P2 also
            // confirms, by clicking ConfermaP2.
            p.Do("tap X", "wait 0.1");
            Assert.Null(p.Find("RigiocaP1"));
            p.Do("click ConfermaP2", "wait 0.1");
            Assert.NotNull(p.Find("RigiocaP1"));
            Assert.NotNull(p.Find("RigiocaP2"));

            // After a restart the record kept in the PlayerPrefs file is shown by sending Show.
            // ResetLeaderboardOvunque then empties LeaderboardManager.Instance's records.
            p.Start("piscgame");
            p.Do("wait 0.05", "send LeaderboardP1 Show");
            Assert.Equal("Player 1", p.Row("P1", 0, "Nome").text);
            p.Do("send LeaderboardManager ResetLeaderboardOvunque");
            Assert.Empty(LeaderboardManager.Instance.GetTopRecords());
        }

        [Fact]
        public void G10_ReplayRestoresTimeAndLoadsTheMenu()
        {
            using Play p = Game();
            p.Do("wait 107").ToLeaderboard().Do("tap X", "tap Space", "wait 0.1");
            // timeScale is set to 0.5 just before the replay tap, so the check below proves that
            // the replay puts it back to 1.
            Time.timeScale = 0.5f;
            p.Do("tap X");
            Assert.Equal("MenuIniziale", Engine.ActiveScene);
            Assert.Equal(1f, Time.timeScale);

            p.Start("piscgame");
            // In a new run, sending Rigioca straight to CalcoloVincitore also loads MenuIniziale.
            p.Do("send CalcoloVincitore Rigioca", "wait 0.05");
            Assert.Equal("MenuIniziale", Engine.ActiveScene);
        }

        [Fact]
        public void G11_PauseStopsTimeAndMusicFacesTheCallerAndOffersRestartAndQuit()
        {
            using Play p = Game();
            // Escape pauses the game. By G8's count, 2 s of running time would have taken the
            // timer near 105, yet it still reads 107, and Musica has stopped.
            p.Do("tap Escape", "wait 2");
            Assert.Equal("Time 107", p.Get<TMP_Text>("TimerP1").text);
            Assert.False(p.Get<AudioSource>("Musica").isPlaying);
            // Opened by Escape, the pause menu is upright. Resumed and then reopened by PausaP2,
            // it is turned 180 degrees.
            Assert.Equal(0f, p.Find("PauseMenu").transform.localEulerAngles.z);
            p.Do("click Riprendi", "click PausaP2");
            Assert.Equal(180f, p.Find("PauseMenu").transform.localEulerAngles.z, 1);
            // Ricomincia loads Ready.
            p.Do("click Ricomincia", "wait 0.02");
            Assert.Equal("Ready", Engine.ActiveScene);

            p.Start("piscgame");
            // In a new run, Esci loads MenuIniziale, with timeScale back at 1.
            p.Do("tap Escape", "click Esci", "wait 0.05");
            Assert.Equal("MenuIniziale", Engine.ActiveScene);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void G12_BothPlayersSpawnTogetherAtASpawnPoint()
        {
            // Built directly instead of through Game, so the spawn the scene picks on its own is
            // checked before any forced placement.
            using var p = new Play("piscgame");
            p.Do("wait 0.2");
            Vector3 at = p.Pos("Player1");
            Assert.True(at == p.Pos("Player2"));
            // That spawn must coincide with one of SpawnPoints/Punto0 to Punto3.
            Assert.Contains(Enumerable.Range(0, 4), i => p.Pos("SpawnPoints/Punto" + i) == at);

            // Spawn point 2 is (4, -2.5, 0).
            p.Do("send SpawnManager SpawnInPuntoSpecifico 2");
            Assert.True(p.Pos("Player2") == new Vector3(4f, -2.5f, 0f));
            // Index 4 is refused with a logged error, and the players stay at point 2.
            p.Do("send SpawnManager SpawnInPuntoSpecifico 4");
            Assert.Contains("ERROR: SpawnManager: Indice 4 fuori range (0-3)", p.Log);
            Assert.True(p.Pos("Player1") == new Vector3(4f, -2.5f, 0f));
        }

        [Fact]
        public void G13_StainsFadeAfterTheirDelayAndTheCircleHidesWhileMarking()
        {
            using Play p = Game();
            // Cerchio1 under Player1 is fully transparent while X is held, and opaque again after
            // the release.
            p.Do("press X", "wait 0.5");
            Assert.Equal(0f, p.Get<SpriteRenderer>("Player1/Cerchio1").color.a);
            p.Do("wait 1", "release X", "wait 0.05");
            Assert.Equal(1f, p.Get<SpriteRenderer>("Player1/Cerchio1").color.a);
            // The stain is kept by reference so that the same object is read after the waits.
            SpriteRenderer stain = p.Get<SpriteRenderer>("MacchiaSprite(Clone)");
            // It stays white 1.5 s after the release. Comparing the three-decimal text of the
            // colour at 3.5 s avoids exact float equality on the faded value.
            p.Do("wait 1.5");
            Assert.Equal(Color.white, stain.color);
            p.Do("wait 2");
            Assert.Equal("RGBA(0.950, 0.900, 0.600, 0.700)", stain.color.ToString());
        }

        [Fact]
        public void G14_PlayersAreHeldInsideTheCameraView()
        {
            using Play p = Game();
            // A and W move P1 left and up far enough to reach the view limit on both axes.
            p.Do("press A", "wait 1.5", "release A", "press W", "wait 1", "release W", "wait 0.05");
            // The view is 21.3 x 12 units; P1's margin of 15% holds it at x -7.47, y 4.2, inside the 16 x 9 map.
            Assert.Equal(-7.47f, p.Pos("Player1").x, 2);
            Assert.Equal(4.2f, p.Pos("Player1").y, 2);
        }

        [Fact]
        public void G15_TheColoursChosenInTheMenuTintEachPlayer()
        {
            using var p = new Play("MenuIniziale");
            p.Do("wait 0.1", "click StartButton", "wait 0.1", "click PacifyButton", "wait 0.1", "click SelectColorP1_2", "click SelectColorP2_4");
            // The colours picked in MenuIniziale carry into piscgame when the scene command loads
            // it within the same run.
            p.Do("scene piscgame", "wait 0.05");
            // P1's index 2 tints both its sprite and its Cerchio1 circle.
            Assert.Equal(Example.Scenes.MenuColors[2], p.Get<SpriteRenderer>("Player1").color);
            Assert.Equal(Example.Scenes.MenuColors[2], p.Get<SpriteRenderer>("Player1/Cerchio1").color);
            Assert.Equal(Example.Scenes.MenuColors[4], p.Get<SpriteRenderer>("Player2").color);
        }

        [Fact]
        public void G16_TheOverlayHidesOnlyAfterTheNarrationAndTheFade()
        {
            // Without Game the intro runs from the start of the scene.
            using var p = new Play("piscgame");
            p.Do("wait 3");
            Assert.True(p.Get<AudioSource>("IntroNarrazione").isPlaying);
            // A missing CanvasGroup component counts as alpha 1 at this point.
            Assert.Equal(1f, p.Get<CanvasGroup>("IntroTesto1")?.alpha ?? 1f);
            // At 4 s the text is partway through its fade, and by 4.7 s the whole IntroCanvas is
            // gone.
            p.Do("wait 1");
            Assert.InRange(p.Get<CanvasGroup>("IntroTesto1").alpha, 0.1f, 0.9f);
            p.Do("wait 0.7");
            Assert.Null(p.Find("IntroCanvas"));
        }

        [Fact]
        public void S2_ReadyPlaysTheIntroAndLoadsTheGameKeepingIt()
        {
            // Ready moves on to piscgame within 0.05 s, and the IntroAudio source is still playing
            // there.
            using var p = new Play("Ready");
            p.Do("wait 0.05");
            Assert.Equal("piscgame", Engine.ActiveScene);
            Assert.True(p.Get<AudioSource>("IntroAudio").isPlaying);
            Assert.NotNull(p.Find("Player1"));
        }
    }

    /// <summary>Short ways to drive and read the game scene.</summary>
    internal static class GameParts
    {
        /// <summary>The game scene with both players placed at spawn point 0 (0.03, -0.05).</summary>
        public static Play Game()
        {
            // Waits 0.2 s for the scene's own setup, then forces spawn point 0 so each test starts
            // both players at the same point.
            var p = new Play("piscgame");
            p.Do("wait 0.2", "send SpawnManager SpawnInPuntoSpecifico 0");
            return p;
        }

        /// <summary>Holds a key for the given time, releases it and lets the release be handled.</summary>
        public static Play Hold(this Play p, string key, float seconds)
            => p.Do("press " + key, "wait " + seconds.ToString(CultureInfo.InvariantCulture), "release " + key, "wait 0.05");

        /// <summary>
        /// World position of the named object. It throws if no object is found.
        /// </summary>
        public static Vector3 Pos(this Play p, string name) => p.Find(name).transform.position;

        /// <summary>
        /// A player's score is the GetAreaTotale of the marcata component on the player object.
        /// </summary>
        public static float Score(this Play p, string player) => p.Get<marcata>(player).GetAreaTotale();

        /// <summary>Active objects of the loaded scenes with this name.</summary>
        public static GameObject[] All(string name)
            => Engine.SceneObjects.Where(o => o.name == name && o.activeInHierarchy).ToArray();

        /// <summary>Texts of the notices shown now for a player ("P1" or "P2").</summary>
        public static string[] Notices(this Play p, string player)
            => p.Find("IndicatoreBonus" + player).GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

        /// <summary>A text of a row of a player's leaderboard panel.</summary>
        public static TMP_Text Row(this Play p, string player, int row, string field)
            => p.Find("CanvasUI/Hud" + player + "/Leaderboard" + player + "/Panel" + player + "/Content" + player
                + "/LeaderboardRecord_" + row + "/" + field).GetComponent<TMP_Text>();

        /// <summary>From the end of the round, steps both players through the end screens to the leaderboard.</summary>
        public static Play ToLeaderboard(this Play p)
            => p.Do("wait 0.3", "tap X", "tap Space", "wait 0.3", "tap X", "tap Space", "wait 0.3", "tap X", "tap Space", "wait 1.2");
    }
}
