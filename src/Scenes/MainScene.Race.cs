/*
 * Builds the race scene's GameHandler and wires its fields: colour and seed tables, audio, the
 * finish flag, and a game canvas holding the HUD, results panel, pause, notifications, fade and
 * share text. BuildHud and BuildFinished each fill part of the canvas and leave their root
 * inactive. Clip and Controller make single-event animation clips for these builders and for
 * IntroScene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene {
    static GameHandler BuildRace(GameObject camera) {
        var game = new GameObject("GameHandler").AddComponent<GameHandler>();
        // Ten segment colours that lose red and gain blue: i 0 gives (1, 0.9, 0.8) and i 9 gives
        // (0.55, 0.9, 0.98).
        game.segmentColors = Enumerable.Range(0, 10).Select(i => new Color(1f - i * 0.05f, 0.9f, 0.8f + i * 0.02f)).ToArray();
        // Five dirt colours, with red rising from 0.6 at i 0 to 0.8 at i 4.
        game.dirtColors = Enumerable.Range(0, 5).Select(i => new Color(0.6f + i * 0.05f, 0.5f, 0.4f)).ToArray();
        // Five seeds, the same count as the stages in PlayerData.
        game.seeds = new[] { 11, 23, 37, 41, 53 };
        // The same ground mask as the cars' whatIsGround.
        game.mask = 1 << GroundLayer;
        // 22 sprites, matching the 22 achievement slots in PlayerData.
        game.achievementImages = Sprites("Achievement", 22);
        game.screenShotCamera = Thing(null, "ScreenshotCamera", typeof(Camera)).GetComponent<Camera>();
        game.audioSources = Sounds("GameAudio", 43);
        game.ambiance = Sounds("Ambiance", 5);
        game.levelMusic = Thing(null, "LevelMusic", typeof(AudioSource));
        game.invisibleWall = Thing(null, "InvisibleWall", typeof(BoxCollider2D));
        game.invisibleWall.GetComponent<BoxCollider2D>().size = new Vector2(2, 400);

        var flag = Thing(null, "Flag").AddComponent<S_Flag>();
        flag.transform.position = new Vector3(0, -250, 1);
        flag.whatIsGround = 1 << GroundLayer;
        flag.flag = Thing(flag.transform, "Pole", typeof(Animation), typeof(SpriteRenderer));
        Thing(flag.transform, "Confetti", typeof(ParticleSystem));
        game.flag = flag.gameObject;

        Transform canvas = Ui(null, "GameCanvas").transform;
        BuildHud(game, canvas);
        BuildFinished(game, canvas);
        var pause = Ui(canvas, "PauseCanvas", typeof(CanvasGroup));
        // The pause canvas is active but fully transparent until its alpha is raised.
        pause.GetComponent<CanvasGroup>().alpha = 0;
        Label(pause.transform, "Paused", "PAUSED");
        game.levelPauseCanvas = pause;

        var notifications = Ui(canvas, "LevelNotifications", typeof(CanvasGroup), typeof(Text));
        notifications.GetComponent<CanvasGroup>().alpha = 0;
        // Twelve rows: rows 0 to 4 get Label1 to Label5, row 5 stays empty, row 6 gets Total, and
        // rows 7 to 11 get Amount1 to Amount5 (i 7 gives Amount1).
        Transform[] rows = Slots(notifications.transform, 12, "Notification");
        for (int i = 0; i < 5; i++) Add<Text>(rows[i], "Label" + (i + 1));
        for (int i = 6; i < 12; i++) Add<Text>(rows[i], i == 6 ? "Total" : "Amount" + (i - 6));
        game.levelNotificationCanvas = notifications;

        var reached = Bounce(canvas, "LevelReached", typeof(CanvasGroup));
        Ui(reached.transform, "Glow", typeof(Image), typeof(S_AchievementGlow));
        var reach = Bounce(reached.transform, "Reach");
        Label(reach.transform, "Target");
        Label(reach.transform, "Bonus");
        Label(Ui(reached.transform, "Level").transform, "LevelText");
        // Built complete, then hidden until shown.
        reached.SetActive(false);
        game.levelReachedNotification = reached;

        var achievement = Ui(canvas, "AchievementNotification", typeof(CanvasGroup));
        var panel = Bounce(achievement.transform, "Panel");
        Ui(panel.transform, "Glow", typeof(Image), typeof(S_AchievementGlow));
        Ui(panel.transform, "Frame");
        Label(panel.transform, "Title");
        var badge = Bounce(panel.transform, "Badge");
        Ui(badge.transform, "Image", typeof(Image));
        game.achievementNotificationCanvas = achievement;

        var fade = Ui(canvas, "GameFade", typeof(Image));
        // Both fade layers start as fully transparent white.
        fade.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        game.fadeImage = Ui(fade.transform, "FadeImage", typeof(Image));
        game.fadeImage.GetComponent<Image>().color = new Color(1, 1, 1, 0);

        // Sits outside the game canvas and is hidden by zero alpha; only its distance label is
        // handed to the game.
        var share = Ui(null, "ShareCanvas", typeof(CanvasGroup));
        share.GetComponent<CanvasGroup>().alpha = 0;
        game.screenShotDistance = Label(share.transform, "ShareDistance");
        return game;
    }

    static void BuildHud(GameHandler game, Transform canvas) {
        var hud = Ui(canvas, "HUD", typeof(CanvasGroup));
        hud.SetActive(false);
        game.HUDCanvas = hud;
        Transform t = hud.transform;
        game.distancesText = Label(t, "Distance").gameObject;
        // The shadow label copies the main distance label's text through S_CopyText.
        Label(t, "DistanceShadow").gameObject.AddComponent<S_CopyText>().reference = game.distancesText.GetComponent<Text>();
        game.fuelMeter = Ui(t, "FuelMeter", typeof(Image));
        game.fuelMeterArrows = Ui(t, "FuelArrows", typeof(Image));
        game.fuelText = Label(Bounce(t, "NextFuel").transform, "FuelDistance").gameObject;
        game.fuelAlert = Ui(t, "FuelAlert", typeof(Animator), typeof(S_LowFuelAlert));
        Label(game.fuelAlert.transform, "Warning", "LOW FUEL");
        // A one-second clip whose event at time 0 calls PlayAlertSound as the clip begins.
        game.fuelAlert.GetComponent<Animator>().runtimeAnimatorController = Controller(Clip("Blink", 1f, 0f, "PlayAlertSound"));
        game.fuelAlert.SetActive(false);
        game.fuelIcon = Ui(t, "FuelIcon", typeof(Animator));
        game.rpmMeter = Ui(t, "RpmNeedle");
        game.speedMeter = Ui(t, "SpeedMeter", typeof(Image));
        game.speedMeterArrows = Ui(t, "SpeedArrows", typeof(Image));
        game.coinMeter = Label(t, "Coins").gameObject;
        game.leftPedalImage = Ui(t, "BrakePedal", typeof(Animator)).GetComponent<Animator>();
        game.rightPedalImage = Ui(t, "GasPedal", typeof(Animator)).GetComponent<Animator>();
        game.infoBubble = Bounce(t, "InfoBubble");
        Label(game.infoBubble.transform, "Hint", "Hold the pedals to drive");
        game.infoBubble.SetActive(false);
    }

    static void BuildFinished(GameHandler game, Transform canvas) {
        var finished = Ui(canvas, "LevelFinished");
        game.levelFinishedCanvas = finished;
        var panel = Bounce(finished.transform, "Panel");
        // Seventeen slots. Slots 0 to 2 hold the menu, title and cause; 3 to 7 the medals; 8 to 10
        // the three result texts handed to the game; and 11 to 16 continue, video, upgrade hint,
        // race again and share.
        Transform[] items = Slots(panel.transform, 17);
        Add<Text>(items[0], "Menu").text = "MENU";
        Add<Text>(items[1], "Title").text = "RACE OVER";
        Add<Text>(items[2], "Cause");
        string[] medals = { "CoinsMedal", "HighScoreMedal", "LongRunMedal", "AchievementMedal", "LevelMedal" };
        for (int i = 3; i < 8; i++) {
            // i 3 gets CoinsMedal through i 7 LevelMedal, each with a Text label.
            Add<Bounceback>(items[i], medals[i - 3]);
            Label(items[i], "Text");
        }
        game.finishedText1 = Add<Text>(items[8], "Distance").gameObject;
        game.finishedText2 = Add<Text>(items[9], "HighScore").gameObject;
        game.finishedText3 = Add<Text>(items[10], "CoinsCollected").gameObject;
        Add<Text>(items[11], "ContinueForGold").text = "Continue for coins";
        // Slot 12 is itself renamed rather than given a named child, then receives its own Text.
        items[12].name = "CoinsVideo";
        Label(items[12], "Text");
        Add<Text>(items[13], "ContinueVideo").text = "Watch a video to continue";
        game.carUpgradeText = Add<Text>(items[14], "UpgradeHint").gameObject;
        Add<Text>(items[15], "RaceAgain").text = "RACE AGAIN";
        Add<Text>(items[16], "Share").text = "SHARE";
        finished.SetActive(false);
    }

    /// <summary>
    /// Each clip carries a single event that calls the named function at eventTime; it is internal
    /// so IntroScene can use it.
    /// </summary>
    internal static AnimationClip Clip(string name, float length, float eventTime, string function) {
        var clip = new AnimationClip { name = name, length = length };
        clip.AddEvent(new AnimationEvent { time = eventTime, functionName = function });
        return clip;
    }

    internal static RuntimeAnimatorController Controller(params AnimationClip[] clips) {
        // The clips are handed over in the given order.
        return new RuntimeAnimatorController { animationClips = clips };
    }
}
