/*
 * Checks game rules through a Play session from GameParts.Game, driving keys with Hold and
 * scripted steps with Do. Results are read from scores, the log text, notices, slider values and
 * found objects. Each class groups one area: blot scoring, the tank, map reversal,
 * CalcoloVincitore's winner and gates, and the saved leaderboard. Each test disposes its Play
 * through using. A test that needs a reload within one session uses a scene step or Start.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.GameParts;

namespace Tests
{
    /// <summary>The score of a blot, raised by IngrandisciMacchia's scale event and counted by marcata.</summary>
    public class GameScoreRuleTests
    {
        [Fact]
        public void ABlotUnderTheMinimumRadiusScoresNothing()
        {
            using Play p = Game();
            // The largest blot has radius (0.4 + 0.8) / 2 = 0.6.
            p.Get<marcata>("Player1").raggioMinimoPunteggio = 0.7f;
            // The 2 s hold grows the blot to radius 0.6, under the 0.7 minimum set above, so the
            // score stays 0 even though one stain is still placed.
            p.Hold("X", 2f);
            Assert.Equal(0f, p.Score("Player1"));
            Assert.Contains("Macchia troppo piccola (raggio=0.600)", p.Log);
            Assert.Single(All("MacchiaSprite(Clone)"));
        }

        [Fact]
        public void AScoreBelowTheGuaranteedMinimumIsRaisedToIt()
        {
            using Play p = Game();
            // A zero multiplier computes 0, so the 2 asserted below can only come from the
            // guaranteed minimum.
            p.Get<marcata>("Player1").moltiplicatorePunteggio = 0f;
            p.Hold("X", 2f);
            Assert.Equal(2f, p.Score("Player1"));
        }

        [Fact]
        public void OverlappingOnesOwnStainScoresLess()
        {
            using Play p = Game();
            p.Hold("X", 2f);
            float first = p.Score("Player1");
            // The 0.5 s move on A puts the second blot clear of the first, so it should score what
            // the first did.
            p.Hold("A", 0.5f).Hold("X", 2f);
            float apart = p.Score("Player1") - first;
            // A 0.1 s move back is too short to clear the earlier stain, so the third blot
            // overlaps it.
            p.Hold("D", 0.1f).Hold("X", 2f);
            float over = p.Score("Player1") - first - apart;
            Assert.Equal(first, apart, 3);
            // The overlapping blot keeps at least the 2-point minimum but scores at least 0.5 less
            // than a blot on clear ground.
            Assert.InRange(over, 2f, apart - 0.5f);
            Assert.Contains("Player 0 - Sovrapposizione rilevata", p.Log);
        }

        [Fact]
        public void AnOpponentsStainIsConqueredOnlyOnce()
        {
            using Play p = Game();
            p.Hold("X", 2f);
            float blot = p.Score("Player1");
            p.Hold("A", 0.5f).Hold("X", 2f).Hold("A", 0.5f).Hold("X", 2f);
            float total = p.Score("Player1");
            p.Hold("Space", 2f);
            // After Player2's blot, Player1 must have lost exactly two of its blots' worth.
            Assert.Equal(total - 2f * blot, p.Score("Player1"), 2);
            p.Hold("LeftArrow", 0.1f).Hold("Space", 2f);
            // A second Player2 blot after LeftArrow must take nothing more, and the log may show
            // BONUS CONQUISTA only once.
            Assert.Equal(total - 2f * blot, p.Score("Player1"), 2);
            Assert.Single(Regex.Matches(p.Log, "BONUS CONQUISTA"));
        }

        [Fact]
        public void ASecondRoundInTheSameSessionMarksTheFirstRoundsSpotsAgain()
        {
            using Play p = Game();
            for (int round = 1; round <= 2; round++)
            {
                // Round two reloads piscgame in the same session and waits 0.2 s before spawning
                // again.
                if (round == 2) p.Do("scene piscgame", "wait 0.2");
                // Each round spawns at points 2 and 3 before the blots, so round two's blots land
                // on round one's spots.
                p.Do("send SpawnManager SpawnInPuntoSpecifico 2").Hold("X", 1.5f);
                p.Do("send SpawnManager SpawnInPuntoSpecifico 3").Hold("Space", 1.5f);
            }
            Assert.True(p.Score("Player1") > 0f);
            Assert.True(p.Score("Player2") > 0f);
            // Two stains and one label per player remain, so round two replaced its stains instead
            // of adding new ones.
            Assert.Equal(2, All("MacchiaSprite(Clone)").Length);
            string[] labels = All("EtichettaTerra(Clone)").Select(l => l.GetComponent<TMP_Text>().text).ToArray();
            Assert.Equal(new[] { "Player 1", "Player 2" }, labels);
        }

        [Fact]
        public void ALargerBlotAtTheSameSpotReplacesTheSmallerStain()
        {
            using Play p = Game();
            // Each player blots for 0.5 s and then for 2 s at one spot, so the larger second blot
            // must replace the first.
            p.Hold("X", 0.5f).Hold("X", 2f).Hold("Space", 0.5f).Hold("Space", 2f);
            // Reached scale 0.4 plus the fixed 0.16 of every stain.
            Assert.All(All("MacchiaSprite(Clone)"), s => Assert.Equal(0.56f, s.transform.localScale.x, 2));
            Assert.Equal(2, All("MacchiaSprite(Clone)").Length);
        }

        [Fact]
        public void ABlotPressedRightAfterTheLastOneGetsTheSpeedBonus()
        {
            using Play p = Game();
            // Tapping X and pressing it again at once gives the 0.017 s interval in the log, which
            // earns the full 1.00 bonus and a FAST! notice.
            p.Do("wait 5", "tap X", "press X", "wait 1.5", "release X", "wait 0.05");
            Assert.Contains("BONUS VELOCITÀ TRA MACCHIE! intervallo=0.017s, bonus=1.00", p.Log);
            Assert.Contains("FAST!", p.Notices("P1"));
        }
    }

    /// <summary>The tank that a blot empties on release.</summary>
    public class GameTankRuleTests
    {
        [Fact]
        public void AnEmptyTankRefusesThePressWithEmpty()
        {
            using Play p = Game();
            p.Do("wait 5");
            // At a level of 10 the 2 s blot overdraws the tank and leaves it below zero.
            p.Get<GameTimer>("GameTimerP1").livelloLiquido = 10f;
            p.Hold("X", 2f);
            float level = p.Get<GameTimer>("GameTimerP1").livelloLiquido;
            Assert.True(level < 0f);
            // The next press must show EMPTY in red, spawn no particles under Player1 and leave
            // the level unchanged.
            p.Do("press X", "wait 1");
            Assert.Contains("EMPTY", p.Notices("P1"));
            Assert.Equal(RGBA(Color.red), p.Find("CanvasBonus/IndicatoreBonusP1/NotificaTesto").GetComponent<TMP_Text>().color.ToString());
            Assert.DoesNotContain(All("Particelle(Clone)"), o => o.transform.parent.name == "Player1");
            Assert.Equal(level, p.Get<GameTimer>("GameTimerP1").livelloLiquido);
        }

        [Fact]
        public void AReleaseBeforeTheBlotGrowsConsumesNothing()
        {
            using Play p = Game();
            // A release after 0.7 s comes before the blot grows: the slider stays at 500 while the
            // particles are still shown.
            p.Hold("X", 0.7f);
            Assert.Equal(500f, p.Get<Slider>("SerbatoioP1").value);
            Assert.Contains("Particelle(Clone)", p.Show());
            // The blot that was waiting is never made.
            p.Do("wait 1");
            Assert.Null(p.Find("Macchia"));
        }

        [Fact]
        public void AReleaseOfABlotHeldAtItsCapConsumesTheLiquid()
        {
            using Play p = Game();
            // With the radius capped at 0.1 the blot reaches its cap early, and holding it there
            // still drains the slider from 500 to about 498.
            p.Get<marcata>("Player1").raggioMassimo = 0.1f;
            p.Hold("X", 2f);
            Assert.Equal(498f, p.Get<Slider>("SerbatoioP1").value, 1);
        }

        private static string RGBA(Color c) => c.ToString();
    }

    /// <summary>Map reversal as each controller reads it.</summary>
    public class GameMapRuleTests
    {
        [Fact]
        public void P2sJoystickIsReadAsIsOnlyOnTheReversedMap()
        {
            using Play p = Game();
            p.Do("down JoystickP2", "drag JoystickP2 1760 240", "wait 0.3", "up JoystickP2", "wait 0.05");
            Assert.True(p.Pos("Player2").x < -1f);
            // Spawning at point 0 and switching Mappa to its alternative sprite reverses the map,
            // so the same drag now moves Player2 right while RightArrow moves it back.
            p.Do("send SpawnManager SpawnInPuntoSpecifico 0", "send Mappa UsaSpriteAlternativo", "wait 0.4");
            p.Do("down JoystickP2", "drag JoystickP2 1760 240", "wait 0.3", "up JoystickP2", "wait 0.05");
            Assert.True(p.Pos("Player2").x > 1f);
            p.Hold("RightArrow", 0.3f);
            Assert.True(p.Pos("Player2").x < 1f);
        }
    }

    /// <summary>CalcoloVincitore: the winner, a draw and the gates that keep both players in step.</summary>
    public class GameWinnerRuleTests
    {
        [Fact]
        public void TheWinnerIsShownOnlyOnceBothScoresAreIn()
        {
            using Play p = Game();
            CalcoloVincitore winner = CalcoloVincitore.instance;
            // Index 1 finishes first with 4 and nothing shows until index 0 reports 3, after which
            // Giocatore 2 has won, so index 1 is shown as player 2.
            winner.RegistraFineGioco(1, 4f);
            Assert.False(winner.EntrambiIGiocatoriHannoFinito());
            Assert.False(winner.HaVinto(1));
            Assert.Null(p.Find("VincitoreText"));
            winner.RegistraFineGioco(0, 3f);
            Assert.Equal("Ha vinto il Giocatore 2!", p.Get<TMP_Text>("VincitoreText").text);
            Assert.True(winner.HaVinto(1));
            Assert.False(winner.HaVinto(0));
            Assert.False(winner.IsPareggio());
        }

        [Fact]
        public void EqualScoresAreADrawThatShowsTheLosingScreenToBothAndNoGrosso()
        {
            using Play p = Game();
            // With no blots made the scores are equal, so the result is Pareggio.
            p.Do("wait 107");
            Assert.Equal("Pareggio!", p.Get<TMP_Text>("VincitoreText").text);
            Assert.True(CalcoloVincitore.instance.IsPareggio());
            // Each X and Space tap pair moves both players one screen on: first both see HaiPerso,
            // and then no Grosso appears in a draw.
            p.Do("wait 0.3", "tap X", "tap Space", "wait 0.1");
            Assert.NotNull(p.Find("HaiPersoP1"));
            Assert.NotNull(p.Find("HaiPersoP2"));
            Assert.Null(p.Find("VittoriaP1"));
            p.Do("wait 0.3", "tap X", "tap Space", "wait 0.1");
            Assert.Null(p.Find("GrossoP1"));
            Assert.Null(p.Find("GrossoP2"));
        }

        [Fact]
        public void TheStepGatesOpenOnlyWhenBothPlayersHavePassed()
        {
            using Play p = Game();
            CalcoloVincitore winner = CalcoloVincitore.instance;
            // Reporting indexes 1 and 2 leaves the gate shut, and index 0 opens it, so index 2 is
            // not counted as a player.
            winner.RegistraStep3Completato(1);
            winner.RegistraStep3Completato(2);
            Assert.False(winner.TuttiStep3Completati());
            winner.RegistraStep3Completato(0);
            Assert.True(winner.TuttiStep3Completati());

            winner.RegistraStepLeaderboardCompletato(0);
            Assert.False(winner.TuttiHannoConfermatoLeaderboard());
            Assert.True(winner.PlayerCompletatoLeaderboard(0));
            // An index outside the players, such as 5, reads as not completed.
            Assert.False(winner.PlayerCompletatoLeaderboard(5));
            winner.RegistraStepLeaderboardCompletato(1);
            Assert.True(winner.TuttiHannoConfermatoLeaderboard());
        }
    }

    /// <summary>LeaderboardManager's saved top ten and how the panel shows it.</summary>
    public class GameLeaderboardRuleTests
    {
        [Fact]
        public void OnlyTheTopTenAreKeptInOrderAndReadBackAfterARestart()
        {
            using Play p = Game();
            // Twelve records score 10 to 120, and only N3 to N12 are kept, highest first.
            for (int i = 1; i <= 12; i++)
                LeaderboardManager.Instance.AddRecord("N" + i, i * 10f);
            string[] expected = Enumerable.Range(3, 10).Reverse().Select(i => "N" + i).ToArray();
            Assert.Equal(expected, LeaderboardManager.Instance.GetTopRecords().Select(r => r.nome));

            // Restarting piscgame must read the same ten back from saved data, in order.
            p.Start("piscgame");
            Assert.Equal(expected, LeaderboardManager.Instance.GetTopRecords().Select(r => r.nome));
            Assert.Equal(120f, LeaderboardManager.Instance.GetTopRecords()[0].punteggio);
        }

        [Fact]
        public void ThePanelShortensLargeScoresAndColoursThePodium()
        {
            using Play p = Game();
            LeaderboardManager.Instance.AddRecord("Mega", 2500000f);
            LeaderboardManager.Instance.AddRecord("Kilo", 1500f);
            LeaderboardManager.Instance.AddRecord("Tre", 999.9f);
            LeaderboardManager.Instance.AddRecord("Quattro", 5f);
            p.Do("send LeaderboardP2 Show");
            // 2,500,000 shows as 2.5M and 1,500 as 1.5K, while 999.9 is cut to 999 rather than
            // rounded up.
            Assert.Equal(new[] { "2.5M", "1.5K", "999", "5" }, Enumerable.Range(0, 4).Select(i => p.Row("P2", i, "Punteggio").text));
            // The third row's name takes the podium colour (0.8, 0.5, 0.2), and the fourth stays
            // white.
            Assert.Equal(new Color(0.8f, 0.5f, 0.2f).ToString(), p.Row("P2", 2, "Nome").color.ToString());
            Assert.Equal(Color.white.ToString(), p.Row("P2", 3, "Nome").color.ToString());
            // Space confirms for P2, which closes the panel and makes CalcoloVincitore record
            // index 1 as done.
            p.Do("tap Space", "wait 0.05");
            Assert.Null(p.Find("CanvasUI/HudP2/LeaderboardP2/PanelP2"));
            Assert.True(CalcoloVincitore.instance.PlayerCompletatoLeaderboard(1));
        }
    }
}
