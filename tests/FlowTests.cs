/*
 * Drives one session through Play's scripted clicks, waits and taps, checks that piscgame is
 * active after the names step, then checks that the replay returns to MenuIniziale with TitlePanel
 * present and no exceptions recorded.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The whole flow in one session: splash, menu, names, Ready, the round, replay.</summary>
    public class FlowTests
    {
        [Fact]
        public void SplashMenuNamesReadyGameAndReplayRunInOneSession()
        {
            using var p = new Play();
            p.OpenNames().Do("click Key_OK", "wait 0.1", "click Key_OK", "wait 0.1");
            Assert.Equal("piscgame", Engine.ActiveScene);
            p.Do("wait 107").ToLeaderboard().Do("tap X", "tap Space", "wait 0.1", "tap X", "wait 0.05");
            Assert.Equal("MenuIniziale", Engine.ActiveScene);
            Assert.NotNull(p.Find("TitlePanel"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
