/*
 * Starting at scene 0 and running the host must land on scene 1 with PLAY, zero coins, menu music
 * playing and splash_screen tracked.
 */
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void IntroLeadsToTheStartScreenWithCoinsAndMusic() {
        Game.Start(scene: 0);
        EngineHost.Run(2);
        Assert.Equal(1, EngineHost.LoadedScene);
        Assert.Equal("PLAY", Game.Text("MenuCanvas/StartCanvas/Play/Text"));
        Assert.Equal("0", Game.Text("MenuCanvas/CoinsCanvas/CoinsPanel/Coins"));
        Assert.True(GameObject.Find("MenuMusic").GetComponent<AudioSource>().isPlaying);
        Assert.Contains(Infinario.Infinario.GetInstance().Tracked, e => e.Key == "splash_screen");
        // Fails on any exception the host recorded, even if every check above passed.
        Assert.Empty(EngineHost.Exceptions);
    }
}
