/*
 * Builds the main menu in code: one canvas per screen, filled with named children at fixed child
 * positions, then a GUIManager whose fields point at those objects. Nearly every screen canvas is
 * deactivated once its children exist. Child order carries meaning, since later steps and the
 * GUIManager wiring reach objects through GetChild, so adding or reordering a child shifts every
 * index after it. BuildMenu needs the GameHandler made first, as it copies that handler's audio
 * sources and object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class MainScene {
    /// <summary>
    /// Cards reads exactly titles 0 to 4 for object names and Name texts, so this needs at least
    /// five entries.
    /// </summary>
    static readonly string[] StageNames = { "Desert", "Forest", "MountainValley", "Arctic", "Volcano" };

    static void BuildMenu(GameHandler game) {
        Transform menu = Ui(null, "MenuCanvas").transform;
        GameObject coins = BuildCoins(menu);
        GameObject vehicleCanvas = Cards(menu, "VehicleCanvas", "Vehicles", CarNames, 8);
        GameObject stageCanvas = Cards(menu, "StageCanvas", "Stages", StageNames, 10);
        // Parallel arrays: index i gives a child's name and, at odd i, its fixed label, while even
        // i starts empty; i = 1 makes NextLabel reading Next:, i = 2 makes an empty Target.
        string[] records = { "Level", "Next:", "Target", "Best:", "Distance", "Car best:", "CarBest" };
        string[] names = { "Level", "NextLabel", "Target", "BestLabel", "Distance", "CarBestLabel", "CarBest" };
        // Stage cards were built with 10 parts, so children 8 and 9 exist; vehicle cards, with 8,
        // have neither.
        for (int a = 0; a < 5; a++) {
            Transform card = stageCanvas.transform.GetChild(1).GetChild(a);
            card.GetChild(8).name = "Records";
            for (int i = 0; i < records.Length; i++) Label(card.GetChild(8), names[i], i % 2 == 1 ? records[i] : "");
            Add<Bounceback>(card.GetChild(9), "Info");
        }
        // Child 5 of the row is End, added after the five cards; its fourth slot becomes the
        // leaderboard button.
        Add<Bounceback>(stageCanvas.transform.GetChild(1).GetChild(5).GetChild(3), "Leaderboard");

        var upgradeCanvas = Ui(menu, "UpgradeCanvas");
        // Slots 1 to 4 become upgrade entries and 6 to 8 the vehicle name, race and info; 0 and 5
        // get nothing.
        Transform[] panel = Slots(Ui(upgradeCanvas.transform, "UpgradePanel").transform, 9);
        for (int a = 1; a < 5; a++) {
            panel[a].name = "Upgrade" + a;
            panel[a].gameObject.AddComponent<Button>();
            Transform[] item = Slots(panel[a], 8);
            Add<Text>(item[0], "Name");
            Add<Image>(item[1], "Icon").gameObject.AddComponent<Bounceback>();
            Ui(item[1], "Image", typeof(Image));
            Add<Text>(item[2], "Level");
            Add<Text>(item[3], "Price");
            Add<Text>(item[5], "Buy").text = "UPGRADE";
            Add<Text>(item[6], "TooExpensive").text = "NOT ENOUGH COINS";
            Add<Text>(item[7], "Max").text = "MAX";
        }
        Add<Text>(panel[6], "VehicleName");
        Add<Text>(panel[7], "Race").text = "RACE";
        panel[7].gameObject.AddComponent<Bounceback>();
        Add<Text>(panel[8], "Info").gameObject.AddComponent<Bounceback>();
        var bubble = Closed(Bounce(upgradeCanvas.transform, "InfoBubble"));
        Label(bubble.transform, "Text", "Your first engine upgrade is free!");
        // Deactivated only after its children exist; GameObject.Find, used by the host's click
        // command, skips inactive objects, so nothing here is clickable until the canvas is
        // switched on.
        upgradeCanvas.SetActive(false);

        var upgradeVehicleCanvas = Ui(menu, "UpgradeVehicleCanvas");
        Popup(upgradeVehicleCanvas.transform, "Glow", "Popup");
        // Child 2 is the Popup panel, after the shade and Glow.
        Transform[] upgrade = Slots(upgradeVehicleCanvas.transform.GetChild(2), 18);
        // Unfilled slots (3, 5, 7, 8, 12) still hold their place, so every later slot keeps its
        // index.
        Add<Text>(upgrade[0], "NotEnough").text = "NOT ENOUGH COINS";
        Add<Text>(upgrade[1], "Title");
        Add<Image>(upgrade[2], "Image").gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[4], "Gold");
        Add<Text>(upgrade[6], "Price");
        Add<Text>(upgrade[9], "WatchVideo").text = "Watch a video for 5000 coins";
        upgrade[9].gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[10], "Close").text = "X";
        upgrade[10].gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[11], "BuyHint").text = "UPGRADE?";
        Add<Text>(upgrade[13], "Description");
        Add<Text>(upgrade[14], "Level").gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[15], "Buy").text = "BUY";
        upgrade[15].gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[16], "Max").text = "MAX";
        upgrade[16].gameObject.AddComponent<Bounceback>();
        Add<Text>(upgrade[17], "FullyUpgraded").text = "FULLY UPGRADED";
        upgradeVehicleCanvas.SetActive(false);

        GameObject unlockVehicleCanvas = Unlock(menu, "UnlockVehicleCanvas");
        GameObject unlockStageCanvas = Unlock(menu, "UnlockStageCanvas");

        var achievementCanvas = Ui(menu, "AchievementCanvas");
        Popup(achievementCanvas.transform, "Panel");
        // Child 1 is the Panel after the shade; its 22 rows match the 22 achievement sprites
        // loaded below.
        Transform list = Ui(achievementCanvas.transform.GetChild(1), "Achievements").transform;
        for (int a = 0; a < 22; a++) {
            Transform[] row = Slots(Ui(list, "Achievement" + a).transform, 5);
            Label(Add<Image>(row[1], "Progress").transform, "Percent");
            Add<Image>(row[2], "Badge").gameObject.SetActive(false);
            Add<Text>(row[3], "Title");
            Add<Text>(row[4], "Description");
        }
        achievementCanvas.SetActive(false);

        var moreCanvas = Ui(menu, "MoreCanvas");
        Popup(moreCanvas.transform, "Panel");
        Label(moreCanvas.transform.GetChild(1), "Achievements", "ACHIEVEMENTS");
        Label(moreCanvas.transform.GetChild(1), "Leaderboards", "LEADERBOARDS");
        moreCanvas.SetActive(false);

        var buyCanvas = Ui(menu, "BuyCanvas");
        Popup(buyCanvas.transform, "Packs", "Close");
        // Pack i goes into slot i + 3 of seven, so at most four packs fit: pack 0 lands in slot 3,
        // pack 3 in slot 6, and a fifth would index slot 7 and throw.
        Transform[] packs = Slots(buyCanvas.transform.GetChild(1), 7);
        for (int i = 0; i < CoinPacks.Length; i++) {
            Transform[] pack = Slots(Add<S_CardCoin>(packs[i + 3], "Pack" + i).transform, 5);
            pack[0].gameObject.AddComponent<Image>().color = new Color(1, 1, 1, 0);
            Add<Text>(pack[1], "Coins").text = CoinPacks[i];
            Label(pack[4], "Price");
        }
        Label(buyCanvas.transform.GetChild(2), "Text", "X");
        buyCanvas.SetActive(false);

        var startCanvas = Ui(menu, "StartCanvas");
        Label(Bounce(startCanvas.transform, "Play").transform, "Text", "PLAY");
        startCanvas.SetActive(false);

        var rateUs = Ui(menu, "RateUsCanvas");
        Popup(rateUs.transform, "Panel");
        Label(rateUs.transform.GetChild(1), "Question", "Enjoying Making Tracks? Rate us!");
        rateUs.SetActive(false);

        // AddComponent runs Awake at once, before any field below is set; only Start and later
        // calls see this wiring.
        var gui = new GameObject("GUIManager").AddComponent<GUIManager>();
        gui.coinsCanvas = coins;
        // Child 0 of the coins canvas is CoinsPanel, and its slot 1 holds the Coins text.
        gui.coinsText = coins.transform.GetChild(0).GetChild(1).gameObject;
        gui.vehicleCanvas = gui.vehiclesCanvas = vehicleCanvas;
        gui.vehicles = vehicleCanvas.transform.GetChild(1).gameObject;
        gui.stageCanvas = gui.stagesCanvas = stageCanvas;
        gui.stages = stageCanvas.transform.GetChild(1).gameObject;
        gui.settingsCanvas = Ui(menu, "SettingsCanvas");
        // Settings is child 2 of the coins canvas, after CoinsPanel and More.
        gui.settingsButton = coins.transform.GetChild(2).gameObject;
        gui.upgradeCanvas = upgradeCanvas;
        gui.upgradeInfoBubble = bubble.GetComponent<Bounceback>();
        gui.upgradeVehicleCanvas = upgradeVehicleCanvas;
        gui.unlockVehicleCanvas = unlockVehicleCanvas;
        gui.unlockStageCanvas = unlockStageCanvas;
        gui.achievementCanvas = achievementCanvas;
        gui.achievements = list.gameObject;
        gui.moreCanvas = moreCanvas;
        gui.buyCanvas = buyCanvas;
        gui.confirmBuyCanvas = Ui(menu, "ConfirmBuyCanvas");
        gui.startCanvas = startCanvas;
        gui.rateUsCanvas = rateUs;
        gui.splashCanvas = Ui(menu, "Splash", typeof(CanvasGroup));
        gui.splashCanvasGame = Ui(menu, "SplashGame", typeof(CanvasGroup));
        gui.splashCanvasCross = Ui(menu, "SplashCross", typeof(CanvasGroup));
        gui.bonusCarCanvas = Reward(menu, "BonusCarCanvas", "A new car, for free!");
        gui.bonusStageCanvas = Reward(menu, "BonusStageCanvas", "A new stage, for free!");

        var notification = Ui(null, "NotificationCanvas");
        Ui(notification.transform, "Shade", typeof(Image));
        var note = Bounce(notification.transform, "Panel");
        Label(note.transform, "Title");
        Label(note.transform, "Text");
        notification.SetActive(false);
        gui.notificationCanvas = notification;

        var fade = Ui(Ui(null, "MenuFade").transform, "FadeBackground", typeof(Image));
        gui.fadeImage = Ui(fade.transform, "FadeImage", typeof(Image));
        gui.menuMusic = Thing(null, "MenuMusic", typeof(AudioSource));
        var spawner = Thing(null, "CarSpawner").AddComponent<S_MainMenuCarSpawn>();
        spawner.transform.position = new Vector3(-6, 6, 0);
        spawner.cars = BuildMenuCars();
        // An empty, non-null array: the spawner is given no car sounds.
        spawner.carSounds = new AudioSource[0];
        gui.objectSpawner = spawner.gameObject;
        gui.audioMixer = Thing(null, "AudioMixer");
        // Resources.Load gives null when no AudioMixer of that name is in a Resources folder, and
        // masterMixer then stays null.
        gui.audioMixer.AddComponent<MixLevels>().masterMixer = Resources.Load<AudioMixer>("MasterMixer");
        gui.audioSources = Sounds("MenuAudio", 12);
        gui.audioSourcesIngame = game.audioSources;
        gui.gh = game.gameObject;
        // Counts follow the menu: 22 achievement images for 22 rows, five thumbnails each for the
        // five stage and vehicle cards.
        gui.upgradeImages = Sprites("Upgrade", 9);
        gui.achievementImages = Sprites("Achievement", 22);
        gui.stageThumbnails = Sprites("Stage", 5);
        gui.vehicleThumbnails = Sprites("Vehicle", 5);
        gui.spikySprites = Sprites("Spiky", 2);
    }

    // The coins, free video coins, settings and available-purchase hints of the menu's top bar.
    static GameObject BuildCoins(Transform menu) {
        var coins = Ui(menu, "CoinsCanvas");
        // Slot 0 gets nothing; 1 to 5 hold the count, the video reward, the buy button, the video
        // button and its hidden hint.
        Transform[] panel = Slots(Bounce(coins.transform, "CoinsPanel").transform, 6);
        Add<Text>(panel[1], "Coins");
        Add<Text>(panel[2], "VideoCoins").text = "5000";
        Add<Text>(panel[3], "BuyCoins").text = "+";
        Add<Text>(panel[4], "WatchVideo").text = "Watch a video";
        Add<Text>(panel[5], "VideoAvailable").gameObject.SetActive(false);
        // More must come before Settings so that Settings lands at child 2.
        Ui(coins.transform, "More");
        var settings = Bounce(coins.transform, "Settings");
        Ui(settings.transform, "Gear");
        Transform[] toggles = Slots(Closed(Bounce(settings.transform, "SettingsMenu")).transform, 5);
        string[] names = { "MusicOn", "MusicOff", "SoundOn", "SoundOff" };
        // i runs 1 to 4 against names[i - 1], so slot 1 gets MusicOn with text MUSIC ON, and
        // SoundOff becomes Sound OFF, then SOUND OFF.
        for (int i = 1; i < 5; i++) Add<Text>(toggles[i], names[i - 1]).text = names[i - 1].Replace("On", " ON").Replace("Off", " OFF").ToUpper();
        Transform available = Ui(coins.transform, "Available").transform;
        for (int i = 0; i < 2; i++) {
            Transform hint = Bounce(available, i == 0 ? "AvailableVehicle" : "AvailableStage", typeof(Button)).transform;
            Label(hint, "Text", "NEW!");
            Ui(hint, "Image", typeof(Image));
            Ui(hint, "Shadow", typeof(Image));
            hint.gameObject.SetActive(false);
        }
        return coins;
    }

    // A Bounceback that opens only when its script says so (its flag starts false: settingsOpen,
    // shouldShowUpgradeInfo): it scales in and out, and is not animated in on awake.
    static GameObject Closed(GameObject go) {
        // go must already carry a Bounceback; otherwise anim is null and the next line throws.
        var anim = go.GetComponent<Bounceback>();
        anim.type = AnimationType.ScaleIn;
        anim.startOnAwake = false;
        return go;
    }

    // A canvas of five cards (and a sixth, the end of the row) with a back button at child 2.
    static GameObject Cards(Transform menu, string name, string rowName, string[] titles, int parts) {
        var canvas = Ui(menu, name);
        // Title takes child 0, putting the row at child 1, which BuildMenu hands to GUIManager as
        // vehicles and stages.
        Ui(canvas.transform, "Title");
        Transform row = Ui(canvas.transform, rowName).transform;
        for (int a = 0; a < 5; a++) {
            Transform[] card = Slots(Ui(row, titles[a]).transform, parts);
            Add<Text>(card[0], "Name").text = titles[a];
            Add<Image>(card[1], "Image");
            Add<Bounceback>(card[2], "Stars");
            Bounce(card[2], "Star0");
            Bounce(card[2], "Star1");
            Bounce(card[2], "Star2");
            Add<Text>(card[3], "Select").text = "SELECT";
            card[4].name = "PriceTag";
            Label(card[4], "Price");
            card[4].gameObject.SetActive(false);
            Add<Text>(card[6], "Locked").text = "LOCKED";
            card[6].gameObject.SetActive(false);
            // Only 10-part stage cards hide slot 5; with 8 parts, as for vehicles, slot 5 stays
            // active.
            if (parts > 8) card[5].gameObject.SetActive(false);
        }
        Slots(Ui(row, "End").transform, 4);
        Label(Bounce(canvas.transform, "Back").transform, "Text", "BACK");
        canvas.SetActive(false);
        return canvas;
    }

    // A pop-up canvas: a shade (child 0), then its panels.
    static void Popup(Transform canvas, params string[] panels) {
        Ui(canvas, "Shade", typeof(CanvasGroup), typeof(Image));
        foreach (string panel in panels) {
            // Panels follow the shade in argument order, so Popup(canvas, "Glow", "Popup") yields
            // Shade 0, Glow 1, Popup 2; Glow is a bare image, every other panel comes from Bounce.
            if (panel == "Glow") Ui(canvas, panel, typeof(Image));
            else Bounce(canvas, panel);
        }
    }

    // The unlock pop-up of a car or a stage: price, coins, what is left or missing, buy, video and close.
    static GameObject Unlock(Transform menu, string name) {
        var canvas = Ui(menu, name);
        Popup(canvas.transform, "Popup");
        // Child 1 is the Popup panel; its 14 slots follow the parallel texts and names arrays.
        Transform[] parts = Slots(canvas.transform.GetChild(1), 14);
        string[] texts = { "UNLOCK", "NOT ENOUGH COINS", "", "", "", "", "", "", "", "", "", "BUY", "Watch a video for 5000 coins", "X" };
        string[] names = { "Unlock", "NotEnough", "Title", "Image", "Coin", "Gold", "Minus", "Price", "Line", "Left", "Missing", "Buy", "WatchVideo", "Close" };
        // Slot 3 gets an Image, slots 4, 6 and 8 no component, the rest a Text with the matching
        // text (i = 1: NotEnough, NOT ENOUGH COINS); slots 3 and 11 to 13 also get a Bounceback.
        for (int i = 0; i < 14; i++) {
            if (i == 3) Add<Image>(parts[i], names[i]);
            else if (i != 4 && i != 6 && i != 8) Add<Text>(parts[i], names[i]).text = texts[i];
            if (i == 3 || i >= 11) parts[i].gameObject.AddComponent<Bounceback>();
        }
        canvas.SetActive(false);
        return canvas;
    }

    /// <summary>
    /// A hidden canvas holding a single text label.
    /// </summary>
    static GameObject Reward(Transform menu, string name, string text) {
        var canvas = Ui(menu, name);
        Label(canvas.transform, "Text", text);
        canvas.SetActive(false);
        return canvas;
    }
}
