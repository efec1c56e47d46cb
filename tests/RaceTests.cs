/*
 * Plays the racing game end to end and checks what the player sees and what is saved: HUD and
 * finished-panel text, DataManager.player fields, tracked Infinario events and the engine's
 * exception list. Each test calls Game.Start and usually enters a race with Game.Race. It then
 * moves simulated time on with EngineHost.Run or Step, or drives with Game.Drive, before
 * asserting. Small helpers read the fuel meter, look up tracked events, gather coins and shift the
 * car onto the next fuel can. Game state lives in static singletons such as DataManager.player and
 * GameHandler._instance, so assertions read those directly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests {
    /// <summary>
    /// Scene path of the level-finished panel; child names such as Cause or Distance are appended
    /// to it for Game.Text lookups.
    /// </summary>
    const string Panel = "GameCanvas/LevelFinished/Panel/";

    /// <summary>
    /// Fuel is read as the meter's x scale: the first race test expects 1 on a fresh tank, and
    /// RunDry treats anything at or below 0 as empty.
    /// </summary>
    static float Fuel() {
        return GameObject.Find("GameCanvas/HUD/FuelMeter").transform.localScale.x;
    }

    /// <summary>
    /// True when any event the Infinario instance has tracked carries this key; neither how often
    /// it fired nor its payload is checked.
    /// </summary>
    static bool Tracked(string type) {
        return Infinario.Infinario.GetInstance().Tracked.Any(e => e.Key == type);
    }

    /// <summary>
    /// Every scene object carrying an S_Coin, with objects that lack one filtered out.
    /// </summary>
    static S_Coin[] Coins() {
        return EngineHost.SceneObjects().Select(go => go.GetComponent<S_Coin>()).Where(c => c != null).ToArray();
    }

    /// <summary>
    /// Twenty-five simulated seconds without input; the callers rely on this span being long enough
    /// for the tank to empty and the race to finish.
    /// </summary>
    static void RunOutOfFuel() {
        EngineHost.Run(25);
    }

    /// <summary>
    /// Steps one frame at a time, so the caller stops on the first frame the meter reaches 0 rather
    /// than some time after it; the engine-timing test counts its seconds from that frame.
    /// </summary>
    static void RunDry() {
        while (Fuel() > 0) EngineHost.Step();
    }

    // The car rolls onto the next fuel can ahead.
    static void RollOntoFuel(SimpleControlVehicle car) {
        // The nearest can whose x is greater than the car's; First throws when no can lies ahead.
        GameObject can = GameObject.FindGameObjectsWithTag("Fuel").Where(f => f.transform.position.x > car.transform.position.x).OrderBy(f => f.transform.position.x).First();
        // Shifts the car along x by exactly the gap to that can and keeps its height.
        EngineHost.Move(car.gameObject, new Vector2(can.transform.position.x - car.transform.position.x, 0), 0);
        // A tenth of a second lets the pickup take effect before the caller goes on.
        EngineHost.Run(0.1f);
    }

    [Fact]
    public void RaceDrivesBurnsFuelAndPicksUpCoinsAndFuel() {
        Game.Start();
        SimpleControlVehicle car = Game.Race();
        Assert.Equal("Offroader(Clone)", car.name);
        Assert.Equal("0 / 250 / 0", Game.Text("GameCanvas/HUD/Distance"));
        Assert.Equal(1f, Fuel());
        Game.Drive(car, 171);
        // Driving 171 is shown as 85, about half, which matches Race(100) ending at 50 m in the
        // finished-panel test; 250 is the first level target, which becomes 350 once passed.
        Assert.Equal("85 / 250 / 85", Game.Text("GameCanvas/HUD/Distance"));
        Assert.True(Fuel() < 1f);
        // Coins picked up on the way raise Gold, and the HUD counter shows the same number.
        Assert.True(DataManager.player.Gold > 0);
        Assert.Equal(DataManager.player.Gold.ToString(), Game.Text("GameCanvas/HUD/Coins"));
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Fuel"));
        // The level is kept so that the next 30 units of driving, which reach a can, can be shown
        // to refill more than they burn.
        float fuel = Fuel();
        Game.Drive(car, 30);
        Assert.True(Tracked("fuel_collected"));
        Assert.True(Fuel() > fuel);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// All three ends follow the same 100-unit race, so the panel shows the same 50 m, 25 coins and
    /// new high score each time; only the Cause text differs.
    /// </summary>
    [Theory]
    [InlineData("fuel", "You've ran out of fuel")]
    [InlineData("roof", "You've crashed")]
    [InlineData("meteor", "You've been struck by a smooth meteor")]
    public void EachEndShowsItsCauseOnTheFinishedScreen(string end, string cause) {
        Game.Start();
        SimpleControlVehicle car = Game.Race(100);
        if (end == "fuel") {
            RunOutOfFuel();
        } else if (end == "roof") {
            // A 180 degree turn about z leaves the car upside down, which is the roof case.
            car.transform.rotation = Quaternion.Euler(0, 0, 180);
        } else {
            // Takes the first segments9 prefab with an S_Stone among its children and spawns a
            // copy on the car; First throws if none has one.
            GameObject stone = PrefabManager.Instance.segments9.Select(s => s.GetComponentInChildren<S_Stone>()).First(s => s != null).gameObject;
            Object.Instantiate(stone, car.transform.position, Quaternion.identity);
        }
        // Three seconds let the end play out and the finished panel fill in.
        EngineHost.Run(3);
        Assert.Equal(cause, Game.Text(Panel + "Cause"));
        Assert.Equal("DISTANCE: 50m", Game.Text(Panel + "Distance"));
        Assert.Equal("NEW HIGH SCORE!", Game.Text(Panel + "HighScore"));
        Assert.Equal("Coins: +25", Game.Text(Panel + "CoinsCollected"));
        Assert.Equal("Upgrade your car and try again.", Game.Text(Panel + "UpgradeHint"));
        // The run's 50 m is stored on the first level entry.
        Assert.Equal(50, DataManager.player.Levels[0].Distance);
        Assert.Empty(EngineHost.Exceptions);
    }

    // Idle, the engine's pitch is its dying modifier: 1 while it runs, falling to 0 as it dies.
    [Fact]
    public void RunDryTheEngineDiesOnceTwoSecondsLaterUnlessFuelComesAndFuelRevivesIt() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(171);
        AudioSource engine = car.GetComponent<AudioSource>();
        RunDry();
        // First stint: one second dry is inside the two-second grace, so after the refuel the
        // engine is still alive and five seconds later its pitch is back at 1.
        EngineHost.Run(1);
        RollOntoFuel(car);
        EngineHost.Run(5);
        Assert.True(car.alive);
        Assert.Equal(1f, engine.pitch, 3);

        Game.Drive(car, 150);
        RunDry();
        // Second stint: 2.5 seconds dry passes the two seconds, so the engine is dead, yet a
        // refuel still revives it within one second.
        EngineHost.Run(2.5f);
        Assert.False(car.alive);
        Assert.InRange(engine.pitch, 0.9f, 1f);
        RollOntoFuel(car);
        EngineHost.Run(1);
        Assert.True(car.alive);
        Assert.Equal(1f, engine.pitch, 3);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ContinueForGoldPaysFromTheDistanceAndNeedsEnoughCoins() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(100);
        RunOutOfFuel();
        // At a 50 m run the price is 700: 699 gold is refused with nothing spent and the car left
        // in place, while 1000 gold leaves 300.
        DataManager.player.Gold = 699;
        Game.Click("GameHandler", "ContinueForGold");
        Assert.Equal(699, DataManager.player.Gold);
        Assert.False(GameHandler._instance.Player == null);
        DataManager.player.Gold = 1000;
        Game.Click("GameHandler", "ContinueForGold");
        Assert.Equal(300, DataManager.player.Gold);
        Assert.True(GameHandler._instance.Player.alive);
        // Continuing spawns a new vehicle and makes it the player instead of reusing the old car
        // object.
        Assert.NotSame(car, GameHandler._instance.Player);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void VideosContinueOrDoubleTheCoinsAndAFailedOneSaysNoInternet() {
        Game.Start();
        Game.Race(100);
        RunOutOfFuel();
        // While unreachable, the continue video shows the no-internet notice and the car stays
        // dead; the finally restores reachability so later steps and tests are online.
        Application.internetReachability = NetworkReachability.NotReachable;
        try {
            Game.Click("GameHandler", "ContinueVideo");
            Assert.Equal("No internet connection!", Game.Text("NotificationCanvas/Panel/Title"));
            Assert.False(GameHandler._instance.Player.alive);
        } finally {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
        Game.Click("GameHandler", "ContinueVideo");
        Assert.True(GameHandler._instance.Player.alive);
        RunOutOfFuel();
        int gold = DataManager.player.Gold;
        // The coins video doubles the gold held at the click and ends the race, leaving no player.
        Game.Click("GameHandler", "CoinsVideo");
        Assert.Equal(2 * gold, DataManager.player.Gold);
        Assert.True(GameHandler._instance.Player == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void RaceAgainQuitToTheMenuAndShareAScreenshot() {
        Game.Start();
        Game.Race(100);
        RunOutOfFuel();
        Game.Click("GameHandler", "ShareOnSocials");
        // Sharing writes hrz.png into the game folder; only its first four bytes are compared with
        // the expected ones.
        Assert.True(File.ReadAllBytes(Path.Combine(Game.Folder, "hrz.png")).Take(4).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
        // Racing again tracks a race_end event with reason restarted and the 50 m travelled,
        // slides the finished panel out and respawns a live car.
        Game.Click("GameHandler", "RespawnActors");
        var restarted = Infinario.Infinario.GetInstance().Tracked.Last(e => e.Key == "race_end").Value;
        Assert.Equal("restarted", restarted["reason"]);
        Assert.Equal(50, restarted["distance_travelled"]);
        Assert.True(GameHandler._instance.levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().AnimatedOut);
        Assert.True(GameHandler._instance.Player.alive);
        // The run figure restarts at 0, while the last figure and the mileage keep the finished
        // run's 50.
        Assert.Equal("0 / 250 / 50", Game.Text("GameCanvas/HUD/Distance"));
        Assert.Equal(50, DataManager.player.mileage);
        RunOutOfFuel();
        Game.Click("GameHandler", "QuitGame");
        // Quitting takes two seconds before the menu's upgrade panel shows, and by then the player
        // is gone.
        EngineHost.Run(2);
        Assert.True(Game.Shown("MenuCanvas/UpgradeCanvas/UpgradePanel/Race"));
        Assert.True(GameHandler._instance.Player == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void StoneBlocksFallAndSlowTheCarThatHitsThem() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(20);
        // Prefab 2 of segments5 is placed 10 units below the origin, and the car is sent into it
        // at 20 units per second along x.
        var segment = (GameObject)Object.Instantiate(PrefabManager.Instance.segments5[2], new Vector3(0, -10, 0), Quaternion.identity);
        Rigidbody2D body = car.GetComponent<Rigidbody2D>();
        body.velocity = new Vector2(20, 0);
        EngineHost.Move(car.gameObject, new Vector2(10, 0), 0);
        EngineHost.Run(0.1f);
        // Hitting the blocks slows the car within a tenth of a second, and every block then has
        // gravity scale 1.
        Assert.True(body.velocity.x < 20);
        Assert.All(segment.GetComponentsInChildren<S_StoneBlock>(), b => Assert.Equal(1f, b.GetComponent<Rigidbody2D>().gravityScale));
        // After 4.5 more seconds no S_StoneBlock is left under the segment.
        EngineHost.Run(4.5f);
        Assert.Empty(segment.GetComponentsInChildren<S_StoneBlock>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheFourByFourDrivesItsFrontWheelByItsUpgradeLevel() {
        Game.Start();
        // Car index 3 is marked owned and selected before the race spawns it.
        DataManager.player.VehiclesOwned[3] = true;
        DataManager.player.SelectedCar = 3;
        SimpleControlVehicle car = Game.Race(20);
        WheelJoint2D[] joints = car.GetComponents<WheelJoint2D>();
        // With a fresh start's upgrades, the second WheelJoint2D's motor speed is 0.33 of the
        // first's, to three decimals.
        Assert.Equal(0.33f, joints[1].motor.motorSpeed / joints[0].motor.motorSpeed, 3);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void PauseStopsTimeAndResumeStartsIt() {
        Game.Start();
        Game.Race(20);
        // Pause sets time scale 0 and shows the pause canvas, and resume restores 1.
        Game.Click("GameHandler", "stopTime");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, GameObject.Find("GameCanvas/PauseCanvas").GetComponent<CanvasGroup>().alpha);
        Game.Click("GameHandler", "startTime");
        Assert.Equal(1f, Time.timeScale);
        // Sending OnApplicationFocus(true) to every object stops time again within a second.
        EngineHost.SendToAll("OnApplicationFocus", true);
        EngineHost.Run(1);
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void PassingALevelTargetRaisesTheLevelPaysItsBonusAndSetsTheNextTarget() {
        Game.Start();
        // By the halving above, Race(524) is about 262 on the HUD, past the 250 target: the result
        // is level 2, a next target of 350, the level-reached banner and at least 500 gold with
        // the bonus.
        Game.Race(524);
        Assert.Equal(2, DataManager.player.Levels[0].Level);
        Assert.Contains(" / 350 / ", Game.Text("GameCanvas/HUD/Distance"));
        Assert.True(Game.Shown("GameCanvas/LevelReached"));
        Assert.True(DataManager.player.Gold >= 500);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void CoinsAreWorthMoreFurtherOn() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(50);
        // A 50-unit race leaves exactly one coin in the scene, worth 25.
        Assert.Equal(new[] { 25 }, Coins().Select(c => c.value));
        Game.Drive(car, 1140);
        // After 1140 more units, the coins beyond x 1200 include one worth 500.
        Assert.Contains(500, Coins().Where(c => c.transform.position.x > 1200).Select(c => c.value));
        Assert.Empty(EngineHost.Exceptions);
    }

    // Lifted, turned as the example's turn does (counter-clockwise is a back flip), and landed again.
    [Fact]
    public void AFrontFlipAndABackFlipInTheAirEachPay350WithTheirNotification() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(20);
        foreach (float degrees in new[] { 360f, -360f }) {
            // Each flip lifts the car 10 units and turns it a full circle over half a second;
            // after 0.6 s the gold has risen by exactly 350 and the first notification slot names
            // the flip.
            int gold = DataManager.player.Gold;
            EngineHost.Move(car.gameObject, new Vector2(0, 10), 0);
            EngineHost.Turn(car.gameObject, degrees, 0.5f);
            EngineHost.Run(0.6f);
            Assert.Equal(gold + 350, DataManager.player.Gold);
            Assert.Equal(degrees > 0 ? "Back flip" : "Front flip", Game.Text("GameCanvas/LevelNotifications/Label1"));
            Assert.Equal("+350", Game.Text("GameCanvas/LevelNotifications/Amount1"));
            // The car is lowered again and left for 4 seconds, so the next flip starts from the
            // ground.
            EngineHost.Move(car.gameObject, new Vector2(0, -10), 0);
            EngineHost.Run(4);
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AirTimePaysInSteps() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(20);
        int gold = DataManager.player.Gold;
        // Lifted 10 units with no turn, the car earns nothing by 0.85 s, 75 gold by 0.95 s and 175
        // by 1.2 s, another 100.
        EngineHost.Move(car.gameObject, new Vector2(0, 10), 0);
        EngineHost.Run(0.85f);
        Assert.Equal(gold, DataManager.player.Gold);
        EngineHost.Run(0.1f);
        Assert.Equal(gold + 75, DataManager.player.Gold);
        EngineHost.Run(0.25f);
        Assert.Equal(gold + 175, DataManager.player.Gold);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AchievementsUnlockAtTheirThresholdsWithANotification() {
        Game.Start();
        // Mileage and coins earned start at 990, so the race's own distance and coins carry them
        // over a threshold: achievements 0 and 10 unlock and 1 does not.
        DataManager.player.mileage = 990;
        DataManager.player.coinsEarned = 990;
        Game.Race(110);
        Assert.True(DataManager.player.achievementsUnlocked[0]);
        Assert.True(DataManager.player.achievementsUnlocked[10]);
        Assert.False(DataManager.player.achievementsUnlocked[1]);
        Assert.Equal("Cha-ching", Game.Text("GameCanvas/AchievementNotification/Panel/Title"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ALongRunGivesTheFreeCarAndStageAndItsMedals() {
        Game.Start();
        SimpleControlVehicle car = Game.Race(1820);
        // Before the run ends, car 1 is not yet given; it and stage 1 arrive when the run ends,
        // together with both reward canvases and the high-score and level medals.
        Assert.False(DataManager.player.VehiclesOwned[1]);
        RunOutOfFuel();
        Assert.True(DataManager.player.VehiclesOwned[1]);
        Assert.True(DataManager.player.StagesOwned[1]);
        Assert.True(GUIManager._instance.bonusCarCanvas.activeSelf);
        Assert.True(GUIManager._instance.bonusStageCanvas.activeSelf);
        Assert.Equal("New high score", Game.Text(Panel + "HighScoreMedal/Text"));
        Assert.EndsWith("th level", Game.Text(Panel + "LevelMedal/Text"));
        Assert.Empty(EngineHost.Exceptions);

        // Closing the rewards, then the garage: the stage chosen stays a stage.
        Game.Click("GUIManager", "HideStageReward");
        Game.Click("GUIManager", "HideCarReward");
        Game.Click("GameHandler", "QuitGame");
        Game.Click("GUIManager", "StartButton");
        // After the reward canvases are closed, choosing vehicle 0 in the garage must raise
        // nothing.
        Game.Click("GUIManager", "chooseVehicle", 0);
        Assert.Empty(EngineHost.Exceptions);
    }
}
