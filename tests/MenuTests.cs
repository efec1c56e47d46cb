using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu's jobs (JOBS.md 2 to 5 and 10 to 15), from the start as a player works them, then the rules they rest on.
public class MenuTests {
    /// <summary>
    /// Each prefix ends in a slash, so a child name appends directly to form a path for
    /// GameObject.Find or Seen. Where the object itself is wanted, the slash is trimmed, as with
    /// Toggles.
    /// </summary>
    const string Coins = "MenuCanvas/CoinsCanvas/CoinsPanel/";
    const string Toggles = "MenuCanvas/CoinsCanvas/Settings/SettingsMenu/";
    const string UnlockCar = "MenuCanvas/UnlockVehicleCanvas/Popup/";
    const string UnlockStage = "MenuCanvas/UnlockStageCanvas/Popup/";
    const string Upgrades = "MenuCanvas/UpgradeCanvas/UpgradePanel/";
    const string UpgradePopup = "MenuCanvas/UpgradeVehicleCanvas/Popup/";
    const string Notice = "NotificationCanvas/Panel/";

    /// <summary>
    /// Read again on every use, because each Game.Start builds a new scene and with it a new
    /// GUIManager.
    /// </summary>
    static GUIManager Gui { get { return GUIManager._instance; } }

    // A player who has raced before: PLAY goes to the garage.
    static void Garage(int gold) {
        Game.Start();
        // These are set after Game.Start has loaded or created the player and before StartButton
        // is pressed. The press must already see a player who has crashed once, and the coins are
        // what the garage's prices are compared against.
        DataManager.player.CrashedForFirstTime = true;
        DataManager.player.Gold = gold;
        Game.Click("GUIManager", "StartButton");
    }

    // A card is picked as a tap does: the first centres it, the next opens it.
    static void Pick(string method, int card) {
        Game.Click("GUIManager", method, card);
        Game.Click("GUIManager", method, card);
    }

    // A race from the menu's button, left at once for the menu (its upgrade screen).
    static void RaceAndQuit(string button = "StartButton") {
        // The default StartButton is a fresh player's first race. Tests that race a second time
        // pass loadLevel instead.
        Game.Click("GUIManager", button);
        EngineHost.Run(2);
        Game.Click("GameHandler", "QuitGame");
        EngineHost.Run(2);
    }

    // What a person reads: an active, non-transparent text under no hidden canvas group (the example's show also
    // leaves out texts scaled to nothing; a pop-up read here may still be scaling in).
    static string Seen(string path) {
        GameObject go = GameObject.Find(path);
        // Assumes the path names an object with a Text. A missing object or a fully transparent
        // colour both return null, the same as a hidden text.
        if (go == null || go.GetComponent<Text>().color.a <= 0) return null;
        // Starts at the text itself, so a group on the text counts too, and climbs to the root. A
        // single ancestor group at alpha 0 hides an otherwise opaque text.
        for (Transform t = go.transform; t != null; t = t.parent) {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0) return null;
        }
        return go.GetComponent<Text>().text;
    }

    // The achievements panel, as a player not signed in to Google Play opens it.
    static void OpenAchievements() {
        // Reset immediately before the panel opens, so the not-signed-in state holds even after an
        // earlier OnAPhone in the same test.
        GooglePlayGames.PlayGamesPlatform.Reset();
        Game.Click("GUIManager", "DisplayMore");
        Game.Click("GUIManager", "DisplayAchievements");
    }

    static float Mixer(string level) {
        float value;
        // The mixer's GetFloat returns false for a level that was never set. The assertion
        // therefore fails the test instead of letting the default 0 pass as "on".
        Assert.True(Gui.audioMixer.GetComponent<MixLevels>().masterMixer.GetFloat(level, out value));
        return value;
    }

    // A US Android phone: Google Play billing (the Prime31 stand-in, with the store's catalogue the test gives) and sign-in.
    static void OnAPhone(Action action) {
        // The culture is saved so it can be put back. en-US is what formats a USD price as
        // "$4.99".
        CultureInfo culture = CultureInfo.CurrentCulture;
        Application.platform = RuntimePlatform.Android;
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        GooglePlayGames.PlayGamesPlatform.Reset();
        Prime31.GoogleIAB.ResetStore();
        try {
            action();
        } finally {
            // The finally block sets a fixed LinuxPlayer, not whatever platform was found at
            // entry. It runs even when an assertion inside the action throws.
            Application.platform = RuntimePlatform.LinuxPlayer;
            CultureInfo.CurrentCulture = culture;
            GooglePlayGames.PlayGamesPlatform.Reset();
            Prime31.GoogleIAB.ResetStore();
        }
    }

    static List<string> Logs(Action action) {
        var lines = new List<string>();
        // Keeps only the message text; the stack trace and log type are dropped.
        Application.LogCallback log = (text, trace, type) => lines.Add(text);
        Application.logMessageReceived += log;
        try {
            action();
        } finally {
            // Detached in finally, so a failing action does not leave the handler on the static
            // event to collect lines in later tests.
            Application.logMessageReceived -= log;
        }
        return lines;
    }

    [Fact]
    public void TheSettingsOpenAndCloseAndSoundAndMusicGoOffThroughTheMixerAndStaySoAfterARestart() {
        Game.Start();
        // Toggles is trimmed of its slash to name the SettingsMenu object itself, whose Bounceback
        // reports whether it has animated in or out.
        Bounceback settings = GameObject.Find(Toggles.TrimEnd('/')).GetComponent<Bounceback>();
        Assert.True(settings.AnimatedOut);
        Game.Click("GUIManager", "showSettings");
        Assert.True(settings.AnimatedIn);
        Game.Click("GUIManager", "SoundOff");
        Game.Click("GUIManager", "MusicOff");
        // The mixer reads -80 for off and, as the restart below shows, 0 for on.
        Assert.Equal(-80f, Mixer("sfxVol"));
        Assert.Equal(-80f, Mixer("musicVol"));
        Assert.Equal("SOUND OFF", Seen(Toggles + "SoundOff"));
        Assert.False(Game.Shown(Toggles + "SoundOn"));
        // A second showSettings closes the menu the first one opened.
        Game.Click("GUIManager", "showSettings");
        Assert.True(settings.AnimatedOut);
        Game.Click("GUIManager", "StartButton"); // the first race saves the game

        // fresh false keeps Folder, so the restarted game reads the save written by the race. Both
        // levels and the MusicOff toggle must come back from it.
        Game.Start(fresh: false);
        Assert.Equal(-80f, Mixer("sfxVol"));
        Assert.Equal(-80f, Mixer("musicVol"));
        Assert.True(Game.Shown(Toggles + "MusicOff"));
        Game.Click("GUIManager", "MusicOn");
        Assert.Equal(0f, Mixer("musicVol"));
        Assert.Equal("MUSIC ON", Seen(Toggles + "MusicOn"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ACarIsRefusedWithTooFewCoinsShowingTheShortfallAndBoughtWithEnough() {
        Garage(gold: 11000);
        // With 11000 coins against a price of 11250, the shortfall is 11000 - 11250 = -250, and
        // the popup offers a video instead of Buy.
        Assert.Equal("11250", Seen("MenuCanvas/VehicleCanvas/Vehicles/SandBuggy/PriceTag/Price"));
        Pick("chooseVehicle", 1);
        Assert.Equal("Sand Buggy", Seen(UnlockCar + "Title"));
        Assert.Equal("NOT ENOUGH COINS", Seen(UnlockCar + "NotEnough"));
        Assert.Equal("-250", Seen(UnlockCar + "Missing"));
        Assert.True(Game.Shown(UnlockCar + "WatchVideo"));
        Assert.False(Game.Shown(UnlockCar + "Buy"));
        Game.Click("GUIManager", "HidePopup");

        DataManager.player.Gold = 12000;
        Pick("chooseVehicle", 1);
        // With 12000 coins, 12000 - 11250 = 750 remain after buying. The text starts with a space,
        // and the buy leaves exactly 750 coins.
        Assert.Equal(" 750", Seen(UnlockCar + "Left"));
        Game.Click("GUIManager", "buyVehicle");
        Game.Click("GUIManager", "HidePopup");
        Assert.True(DataManager.player.VehiclesOwned[1]);
        Assert.Equal(750, DataManager.player.Gold);
        Assert.Equal(1, DataManager.player.achievementsAmount[6]);
        Assert.Equal("SELECT", Seen("MenuCanvas/VehicleCanvas/Vehicles/SandBuggy/Select"));
        // Picking a car that is now owned goes straight on to the stages instead of to a popup.
        Pick("chooseVehicle", 1);
        Assert.True(Game.Shown("MenuCanvas/StageCanvas"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AStageCardShowsItsRecordsAndALockedStageIsBoughtOnlyWithEnoughCoins() {
        Game.Start();
        Game.Race(100);
        Game.Click("GameHandler", "QuitGame");
        // The stage card is read only after returning to the stages, once the race has stored its
        // distance in Levels[0]. The best distance, rather than a fixed number, is what both
        // record texts must show.
        Game.Click("GUIManager", "ReturnToStages");
        int best = DataManager.player.Levels[0].Distance;
        Assert.True(best > 0);
        const string desert = "MenuCanvas/StageCanvas/Stages/Desert/Records/";
        Assert.Equal("Level 1", Seen(desert + "Level"));
        Assert.Equal("250m", Seen(desert + "Target"));
        Assert.Equal(best + "m", Seen(desert + "Distance"));
        Assert.Equal(best + "m", Seen(desert + "CarBest"));
        Assert.False(Game.Shown("MenuCanvas/StageCanvas/Stages/Forest/Records"));

        DataManager.player.Gold = 7000;
        Pick("chooseStage", 1);
        Assert.Equal("Forest", Seen(UnlockStage + "Title"));
        // The Forest costs 7500, so 7000 coins fall 500 short and 8000 coins leave 500. Note the
        // formats: " 7500", "-500" and "+ 500".
        Assert.Equal(" 7500", Seen(UnlockStage + "Price"));
        Assert.Equal("-500", Seen(UnlockStage + "Missing"));
        Assert.True(Game.Shown(UnlockStage + "WatchVideo"));
        Game.Click("GUIManager", "HidePopup");

        DataManager.player.Gold = 8000;
        Pick("chooseStage", 1);
        Assert.Equal("+ 500", Seen(UnlockStage + "Left"));
        Game.Click("GUIManager", "buyStage");
        Game.Click("GUIManager", "HidePopup");
        Assert.True(DataManager.player.StagesOwned[1]);
        Assert.Equal(500, DataManager.player.Gold);
        Assert.Equal("Level 1", Seen("MenuCanvas/StageCanvas/Stages/Forest/Records/Level"));
        Assert.Equal("225m", Seen("MenuCanvas/StageCanvas/Stages/Forest/Records/Target"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheFirstEngineUpgradeIsFreeOnceThenEachUpgradeCostsMore() {
        Game.Start();
        RaceAndQuit();
        Assert.True(Gui.upgradeInfoBubble.AnimatedIn);
        // The test name below gives price × (level + 2)²: with a base of 175, level 0 costs 175 ×
        // 4 = 700, level 1 costs 175 × 9 = 1575 and level 2 costs 175 × 16 = 2800.
        Assert.Equal("700", Seen(Upgrades + "Upgrade1/Price"));
        // The free engine upgrade raises the level to 1 without spending, so the coins stay at 0
        // and the offer bubble animates out.
        Game.Click("GUIManager", "UpgradeEngineFree");
        Assert.Equal(1, DataManager.player.VehiclesUpgrades[0][0]);
        Assert.Equal(0, DataManager.player.Gold);
        Assert.True(Gui.upgradeInfoBubble.AnimatedOut);
        Assert.Equal("Level 1 / 14", Seen(Upgrades + "Upgrade1/Level"));
        Assert.Equal("1575", Seen(Upgrades + "Upgrade1/Price"));

        DataManager.player.Gold = 2000;
        // The popup is opened, closed and opened again, so its level text is checked on a second
        // opening, not only on the first.
        Game.Click("GUIManager", "chooseUpgrade", 0);
        Assert.Equal(" 1575", Seen(UpgradePopup + "Price"));
        Game.Click("GUIManager", "HidePopup");
        Game.Click("GUIManager", "chooseUpgrade", 0);
        Assert.Equal("Level 1 / 14", Seen(UpgradePopup + "Level"));
        Game.Click("GUIManager", "buyUpgrade");
        Assert.Equal(2, DataManager.player.VehiclesUpgrades[0][0]);
        // 2000 - 1575 = 425, which is less than the next price of 2800, so the popup says NOT
        // ENOUGH COINS.
        Assert.Equal(425, DataManager.player.Gold);
        Assert.Equal("Level 2 / 14", Seen(UpgradePopup + "Level"));
        Assert.Equal(" 2800", Seen(UpgradePopup + "Price"));
        Assert.Equal("NOT ENOUGH COINS", Seen(UpgradePopup + "NotEnough"));
        Game.Click("GUIManager", "HidePopup");

        // A later race brings the player back to the upgrade screen, but the free offer has been
        // used and its bubble stays out.
        RaceAndQuit("loadLevel");
        Assert.True(Gui.upgradeInfoBubble.AnimatedOut);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void OffTheStoresThePacksHaveNoPriceAndAPurchaseFails() {
        Game.Start();
        Game.Click("GUIManager", "DisplayBuy", "coins_button_main_menu,clicked_on_button");
        // Off Android there is no store price, so the slot shows "0". The first BuyCoins press
        // only selects the pack; as the phone test shows, the second one tries to buy.
        Assert.Equal("160000 coins", Seen("MenuCanvas/BuyCanvas/Packs/Pack0/Coins"));
        Assert.Equal("0", Seen("MenuCanvas/BuyCanvas/Packs/Pack0/Slot4/Price"));
        Game.Click("GUIManager", "BuyCoins", 0);
        Game.Click("GUIManager", "BuyCoins", 0);
        Assert.Equal("Purchase failed!", Seen(Notice + "Title"));
        Assert.Equal(0, DataManager.player.Gold);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void OnAPhoneThePacksShowStorePricesAndAPaidPurchaseAddsItsCoins() {
        const string sku = "com.example.makingtracks.600000coins";
        OnAPhone(() => {
            // The product is added before Game.Start so that the buy screen finds it in the
            // store's catalogue. SetPurchase then arranges for the purchase to succeed.
            Prime31.GoogleIAB.AddStoreProduct(new Prime31.GoogleSkuInfo { productId = sku, title = "600000 coins", price = "4.99", priceCurrencyCode = "USD" });
            Game.Start();
            Game.Click("GUIManager", "DisplayBuy", "coins_button_main_menu,clicked_on_button");
            Assert.Equal("$4.99", Seen("MenuCanvas/BuyCanvas/Packs/Pack1/Slot4/Price"));
            Prime31.GoogleIAB.SetPurchase(sku);
            Game.Click("GUIManager", "BuyCoins", 1);
            // The coins are unchanged after the first press and 600000 after the second, both in
            // the data and in the coins panel.
            Assert.Equal(0, DataManager.player.Gold);
            Game.Click("GUIManager", "BuyCoins", 1);
            Assert.Equal("Purchase complete!", Seen(Notice + "Title"));
            Assert.Equal(600000, DataManager.player.Gold);
            Assert.Equal("600000", Seen(Coins + "Coins"));
        });
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AVideoGivesFiveThousandCoinsFiveTimesThenSaysWhenTheNextIsAvailable() {
        Game.Start();
        // Six presses, but only five pay 5000 each: 5 × 5000 = 25000. The sixth finds the window
        // used up, hides the button and shows the wait instead.
        for (int i = 0; i < 6; i++) Game.Click("GUIManager", "WatchVideo");
        Assert.Equal(25000, DataManager.player.Gold);
        Assert.Equal("25000", Seen(Coins + "Coins"));
        Assert.False(Game.Shown(Coins + "WatchVideo"));
        // A little under 8 hours remain once time has moved on, and the whole hours read 7.
        Assert.Equal("Available in 7 hours", Seen(Coins + "VideoAvailable"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheAchievementsPanelShowsProgressAndTheLeaderboardShowsTheStageBest() {
        Game.Start();
        // Mileage is set before the race, so the achievement percentages below are computed from
        // it plus the race.
        DataManager.player.mileage = 5000;
        Game.Race(100);
        Game.Click("GameHandler", "QuitGame");
        OpenAchievements();
        const string row = "MenuCanvas/AchievementCanvas/Panel/Achievements/Achievement";
        Assert.Equal("Vroooooom!", Seen(row + "0/Title"));
        Assert.True(Game.Shown(row + "0/Badge"));
        Assert.False(Game.Shown(row + "0/Progress"));
        Assert.Equal("Drive 10.000 m", Seen(row + "1/Description"));
        Assert.Equal("50%", Seen(row + "1/Progress/Percent"));
        Assert.Equal("5%", Seen(row + "2/Progress/Percent"));
        Assert.Equal("0%", Seen(row + "3/Progress/Percent"));

        var logs = new List<string>();
        int best = 0;
        // The leaderboard is opened inside OnAPhone, and its contents are read from log lines.
        // best and logs are captured inside the lambda and checked after the platform has been
        // restored.
        OnAPhone(() => {
            Game.Start();
            Game.Race(100);
            Game.Click("GameHandler", "QuitGame");
            best = DataManager.player.Levels[0].Distance;
            logs = Logs(() => Game.Click("GUIManager", "DisplayLeaderboard"));
        });
        Assert.True(best > 0);
        Assert.Contains("  LEADERBOARD_ID_1: 1. Player " + best, logs);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void RateUsComesAfterEnoughMileageAndEachAnswerDoesWhatItSays() {
        Game.Start();
        DataManager.player.mileage = 1000;
        RaceAndQuit();
        Assert.Equal("Enjoying Making Tracks? Rate us!", Seen("MenuCanvas/RateUsCanvas/Panel/Question"));
        // A bad rating marks the game as rated without opening any store page.
        List<string> logs = Logs(() => Game.Click("GUIManager", "BadRating"));
        Assert.True(DataManager.player.Rated);
        Assert.DoesNotContain(logs, line => line.StartsWith("Application.OpenURL"));
        Assert.False(Game.Shown("MenuCanvas/RateUsCanvas"));

        // Starts afresh, so the second half sees an unrated player again.
        Game.Start();
        DataManager.player.mileage = 1000;
        RaceAndQuit();
        Game.Click("GUIManager", "RateLater");
        Assert.False(Game.Shown("MenuCanvas/RateUsCanvas"));
        // RateLater defers the question until mileage reaches 7000. The race that follows, at
        // about 1000, shows nothing, and setting exactly 7000 brings the question back.
        Assert.Equal(7000, DataManager.player.RatingMileage);
        RaceAndQuit("loadLevel");
        Assert.False(Game.Shown("MenuCanvas/RateUsCanvas"));
        DataManager.player.mileage = 7000;
        RaceAndQuit("loadLevel");
        Assert.True(Game.Shown("MenuCanvas/RateUsCanvas"));
        logs = Logs(() => Game.Click("GUIManager", "RateButton"));
        Assert.Contains("Application.OpenURL: market://details?id=com.example.wheelsonhills", logs);
        Assert.True(DataManager.player.Rated);
        // Once the player has rated, the question no longer appears after a race.
        RaceAndQuit("loadLevel");
        Assert.False(Game.Shown("MenuCanvas/RateUsCanvas"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheSaveGameSurvivesARestartAndDeletingItStartsAfresh() {
        Game.Start();
        Game.Click("GUIManager", "WatchVideo");
        Game.Start(fresh: false);
        Assert.Equal("5000", Seen(Coins + "Coins"));
        Assert.Equal(1, DataManager.player.VideosWatched);

        // Deleting resets the loaded player at once. The save file still exists afterwards, yet a
        // restart from the same folder shows 0 coins and no videos watched.
        DataManager.DeleteSavedGame();
        Assert.Equal(0, DataManager.player.Gold);
        Assert.True(File.Exists(Path.Combine(Game.Folder, "savedGames.gd")));
        Game.Start(fresh: false);
        Assert.Equal("0", Seen(Coins + "Coins"));
        Assert.Equal(0, DataManager.player.VideosWatched);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void MenuCarsFallAndGoUntilPlayAndASelectedPackGlowsUntilAllFadeOut() {
        Game.Start();
        Transform spawner = GameObject.Find("CarSpawner").transform;
        GameObject first = spawner.GetChild(0).gameObject;
        Assert.EndsWith("Menu(Clone)", first.name);
        EngineHost.Run(6);
        // Compared with == so that, as with Unity objects, a destroyed car counts as null. A newly
        // spawned menu car takes its place under the spawner.
        Assert.True(first == null);
        Assert.EndsWith("Menu(Clone)", spawner.GetChild(0).name);

        Game.Click("GUIManager", "DisplayBuy", "coins_button_main_menu,clicked_on_button");
        const string pack = "MenuCanvas/BuyCanvas/Packs/Pack2";
        Game.Click(pack, "FadeIn");
        Assert.True(DataManager._instance.canBuy);
        // Precision 2 compares to two decimal places. A selected pack's slot is drawn at alpha
        // 0.75.
        Assert.Equal(0.75f, GameObject.Find(pack + "/Slot0").GetComponent<Image>().color.a, 2);
        Game.Click("GUIManager", "closeBuyCanvas");
        // While a pack is selected, closeBuyCanvas leaves the buy screen open. Only FadeOutAll
        // clears canBuy and fades the slots to 0.
        Assert.True(Game.Shown("MenuCanvas/BuyCanvas"));
        Game.Click(pack, "FadeOutAll");
        Assert.False(DataManager._instance.canBuy);
        Assert.Equal(0f, GameObject.Find(pack + "/Slot0").GetComponent<Image>().color.a, 2);

        Game.Click("GUIManager", "StartButton");
        EngineHost.Run(8);
        // After PLAY, no further menu cars spawn, and those already falling are gone within 8
        // seconds.
        Assert.Equal(0, spawner.childCount);
        Assert.Empty(EngineHost.Exceptions);
    }

    // The rules the jobs rest on.

    [Fact]
    public void EachLockedCarAndStageShowsItsPrice() {
        Garage(gold: 0);
        int[] cars = { 0, 11250, 15000, 22500, 37500 };
        // Index 0 is the car owned from the start and has no price tag; the loop therefore starts
        // at 1, and cars[0] only keeps the indices aligned.
        for (int i = 1; i < 5; i++) Assert.Equal(cars[i].ToString(), Seen("MenuCanvas/VehicleCanvas/Vehicles/" + MainScene.CarNames[i] + "/PriceTag/Price"));
        Assert.False(Game.Shown("MenuCanvas/VehicleCanvas/Vehicles/Offroader/PriceTag"));
        Pick("chooseVehicle", 0);
        string[] stages = { "Desert", "Forest", "MountainValley", "Arctic", "Volcano" };
        int[] prices = { 0, 7500, 13000, 19000, 25000 };
        // Picking car 0 first is what opens the stage canvas whose price tags are read here. The
        // Desert, like car 0, has no price tag.
        for (int i = 1; i < 5; i++) Assert.Equal(prices[i].ToString(), Seen("MenuCanvas/StageCanvas/Stages/" + stages[i] + "/PriceTag/Price"));
        Assert.False(Game.Shown("MenuCanvas/StageCanvas/Stages/Desert/PriceTag"));
    }

    [Fact]
    public void AnUpgradeCostsItsPriceTimesLevelPlusTwoSquaredUpToTheCarsMaximum() {
        Garage(gold: 30000);
        // The upgrade levels are set before the car and stage are picked, so the upgrade screen is
        // built from them. The second stat is at 13 of 13, while the engine goes up to 14.
        DataManager.player.VehiclesUpgrades[0] = new[] { 14, 13, 13, 12 };
        Pick("chooseVehicle", 0);
        Pick("chooseStage", 0);
        Assert.Equal("Level 14 / 14", Seen(Upgrades + "Upgrade1/Level"));
        Assert.Equal("Level 13 / 13", Seen(Upgrades + "Upgrade2/Level"));
        Assert.Equal("MAX", Seen(Upgrades + "Upgrade2/Max"));
        Assert.False(Game.Shown(Upgrades + "Upgrade2/Buy"));
        Assert.False(GameObject.Find(Upgrades + "Upgrade2").GetComponent<Button>().interactable);
        // Level 12 costs base × (12 + 2)² = 125 × 196 = 24500. Buying it from 30000 leaves 5500
        // and reaches 13, which for this stat is FULLY UPGRADED.
        Assert.Equal("24500", Seen(Upgrades + "Upgrade4/Price"));

        Game.Click("GUIManager", "chooseUpgrade", 3);
        Game.Click("GUIManager", "buyUpgrade");
        Assert.Equal(5500, DataManager.player.Gold);
        Assert.Equal("FULLY UPGRADED", Seen(UpgradePopup + "FullyUpgraded"));
        Assert.False(Game.Shown(UpgradePopup + "Buy"));
        Assert.Equal("MAX", Seen(Upgrades + "Upgrade4/Max"));
        Assert.Equal(1, DataManager.player.achievementsAmount[8]);
    }

    [Fact]
    public void AChasisUpgradeIsBoughtSavedAndRacedWith() {
        Garage(gold: 30000);
        // The prefab's fourth stat is switched to Chasis before the picks, so the fourth upgrade
        // slot shows and buys the chasis.
        DataManager._instance.carsPrefabs[0].GetComponent<SimpleControlVehicle>().stat4 = UpgradeType.Chasis;
        Pick("chooseVehicle", 0);
        Pick("chooseStage", 0);
        Assert.Equal("Chasis", Seen(Upgrades + "Upgrade4/Name"));
        Game.Click("GUIManager", "chooseUpgrade", 3);
        Game.Click("GUIManager", "buyUpgrade");
        Assert.Equal(1, DataManager.player.VehiclesUpgrades[0][3]);
        // FindLast takes the latest tracked event of that name. Both the purchase and the race's
        // fuel event must carry the new chasis level.
        Assert.Equal(1, Infinario.Infinario.GetInstance().Tracked.FindLast(e => e.Key == "vehicle_upgrade_bought").Value["current_chasis_level"]);
        Game.Click("GUIManager", "HidePopup");
        Game.Click("GUIManager", "loadLevel");
        EngineHost.Run(2);
        Game.Drive(GameHandler._instance.Player.GetComponent<SimpleControlVehicle>(), 201);
        Assert.Equal(1, Infinario.Infinario.GetInstance().Tracked.FindLast(e => e.Key == "fuel_collected").Value["current_chasis_level"]);
        Assert.Empty(EngineHost.Exceptions);
        // Exceptions are checked before the restart; afterwards, the restart must read the bought
        // level back from the save.
        Game.Start(fresh: false);
        Assert.Equal(1, DataManager.player.VehiclesUpgrades[0][3]);
    }

    [Fact]
    public void FiveVideosComeBackEightHoursAfterTheirWindowBegan() {
        Game.Start();
        for (int i = 0; i < 5; i++) Game.Click("GUIManager", "WatchVideo");
        DataManager.player.Timer = DateTime.Now.AddHours(-7.5).ToString();
        EngineHost.Run(1);
        // 7.5 hours into the 8-hour window, a little under 30 minutes remain, and the whole
        // minutes read 29.
        Assert.Equal("Available in 29 minutes", Seen(Coins + "VideoAvailable"));
        // At 8 hours the window is over: the count of watched videos resets and a sixth video pays
        // again, 25000 + 5000 = 30000.
        DataManager.player.Timer = DateTime.Now.AddHours(-8).ToString();
        EngineHost.Run(1);
        Assert.Equal(0, DataManager.player.VideosWatched);
        Assert.False(Game.Shown(Coins + "VideoAvailable"));
        Game.Click("GUIManager", "WatchVideo");
        Assert.Equal(30000, DataManager.player.Gold);
    }

    [Fact]
    public void ABoughtCarReachesItsAchievementsThresholdAndUnlocksItAtTheNextRace() {
        // Exactly the car's price, so the purchase succeeds and leaves 0 coins.
        Garage(gold: 11250);
        Pick("chooseVehicle", 1);
        Game.Click("GUIManager", "buyVehicle");
        Game.Click("GUIManager", "HidePopup");
        Pick("chooseVehicle", 1);
        Pick("chooseStage", 0);
        // The purchase has already counted toward the achievement, but the unlock is set only at
        // the next race.
        Assert.False(DataManager.player.achievementsUnlocked[6]);
        RaceAndQuit("loadLevel");
        Assert.True(DataManager.player.achievementsUnlocked[6]);
        OpenAchievements();
        const string row = "MenuCanvas/AchievementCanvas/Panel/Achievements/Achievement";
        Assert.True(Game.Shown(row + "6/Badge"));
        Assert.Equal("25%", Seen(row + "7/Progress/Percent"));
    }

    [Fact]
    public void TheHintsOfferWhatTheCoinsCanBuyAndLeadToIt() {
        Garage(gold: 3000);
        Transform hints = GameObject.Find("MenuCanvas/CoinsCanvas/Available").transform;
        // With 3000 coins nothing is affordable. One video makes 8000, enough for the 7500 stage,
        // so the first hint shows the Stage1 sprite.
        Assert.False(hints.GetChild(0).gameObject.activeSelf);
        Game.Click("GUIManager", "WatchVideo");
        Assert.True(hints.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Stage1", hints.GetChild(0).GetChild(1).GetComponent<Image>().sprite.name);
        Assert.False(hints.GetChild(1).gameObject.activeSelf);
        Game.Click("GUIManager", "WatchVideo");
        // A second video makes 13000, which also covers the 11250 car. The car now takes the first
        // hint and the stage moves to the second.
        Assert.Equal("Vehicle1", hints.GetChild(0).GetChild(1).GetComponent<Image>().sprite.name);
        Assert.Equal("Stage1", hints.GetChild(1).GetChild(1).GetComponent<Image>().sprite.name);

        // The hint is clicked through its button's listeners, as a tap would be. chooseStage is
        // then sent without a card, and the Forest popup it opens shows where the hint led.
        hints.GetChild(1).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(2);
        Game.Click("GUIManager", "chooseStage");
        Assert.Equal("Forest", Seen(UnlockStage + "Title"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
