/*
 * Holds the persistent game data: the player's saved progress in a static PlayerData, plus stage,
 * vehicle, upgrade, achievement, leaderboard and level-tuning tables built in code. Awake keeps
 * the first instance alive across scenes, creates an empty PlayerData and loads the save file over
 * it, and hooks the social sign-in callbacks. Start then fills the tables, starts analytics and
 * in-app payment, and wires their events to the GUI manager. Save and Load binary-serialize the
 * player to one file under the persistent data path. Achievements unlocked while signed out are
 * kept locally and pushed once sign-in succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;
using Infinario;

public class DataManager : MonoBehaviour {
    /// <summary>
    /// The first instance to run Awake claims this, and later copies destroy themselves.
    /// </summary>
    public static DataManager _instance = null;
    /// <summary>
    /// Shared by every caller and replaced wholesale by Load and DeleteSavedGame, so don't cache a
    /// reference to it across those calls.
    /// </summary>
    public static PlayerData player;

    public GameObject[] carsPrefabs;

    public static int currentStage;
    public int[] stagePrice;
    public string[] stageTitle;
    public string[] stageDescription;
    /// <summary>
    /// Indexed [vehicle][upgrade slot], five vehicles by four slots, filled in Start.
    /// </summary>
    public int[][] vehiclesUpgradesMax;
    public int[][] vehiclesUpgradesPrice;
    public int[] vehiclePrice;
    public string[] vehicleTitle;
    public string[] vehicleDescription;

    public static int selectedLoadingText = 0;

    public string[] achievementTitle;
    public string[] achievementDescription;
    public int[] achievementsMaxAmount;
    public string[] achievementIds;
    public bool backFromLevel = false;

    public string[] leaderboardIds;
    
    public int[] levelStartDistance;
    public int[] levelIncrementDistance;
    public int[] startFuelDistance;
    public int[] coinStartDistance;
    public int[] coinIncrementDistance;

    public bool availableStage, availableVehicle;
    public int incrementalCount = 5;
    public int availableStageIndex = -1;
    public int availableVehicleIndex = -1;


    public bool canBuy = false;
    public bool transition = false;
    private string appVersion = "0.02";



    /// <summary>
    /// A duplicate saves the current static player before destroying itself, then returns so it
    /// never reaches DontDestroyOnLoad or subscribes the callbacks a second time.
    /// </summary>
    void Awake() {
        if (!_instance) {
            _instance = this;
            appVersion = Application.version;
            Application.targetFrameRate = 60;
        } else {
            Save();
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        // Must be set before Load: when no save file exists, Load calls Save, which serializes
        // this fresh object as the initial save.
        player = new PlayerData();

        Load();
        
        HyperionApi.HSocialController.Instance.AuthenticationSuccessCallback += ReportSuccessfulAuth;
        HyperionApi.HSocialController.Instance.AuthenticationFailedCallback += ReportFailAuth;
    }

    public void FixResolution() {
        StartCoroutine("FixResolutionIE");
    }
    /// <summary>
    /// Started by string name, so renaming this method stops FixResolution from finding it. Either
    /// dimension over 1920x1080 gives 1920x1080, either over 1280x720 gives 1280x720, and anything
    /// else gives 800x480. For example 2560x1440 goes to 1920x1080, 1600x900 to 1280x720, and
    /// exactly 1280x720 to 800x480.
    /// </summary>
    IEnumerator FixResolutionIE() {
        yield return new WaitForEndOfFrame();
        if (Screen.height > 1080 || Screen.width > 1920) {
            Screen.SetResolution(1920, 1080, true);
        } else {
            if (Screen.height > 1080 || Screen.width > 1920 ||
                Screen.height > 720 || Screen.width > 1280) {
                Screen.SetResolution(1280, 720, true);
            } else {
                Screen.SetResolution(800, 480, true);
            }
        }
    }

    /// <summary>
    /// Replays local progress after sign-in, covering unlocks made by ReportAchievement while
    /// signed out. The achievement loop expects achievementsUnlocked to be no longer than
    /// achievementIds, which has 22 entries. The score loop expects at least five entries in
    /// Levels.
    /// </summary>
    public void ReportSuccessfulAuth() {
        for(int i = 0; i < player.achievementsUnlocked.Length; i++) {
            if (player.achievementsUnlocked[i]) {
                Social.ReportProgress(achievementIds[i], 100, success => { });
            }
        }
        for(int i = 0; i < 5; i++) {
            if (player.Levels[i].Distance > 0) {
                Social.ReportScore(player.Levels[i].Distance, leaderboardIds[i], success => { });
            }
        }
    }

    public void ReportFailAuth() {
        print("Logged in fail via data manaager");
    }

    void Start() {
        // Index 0 of the price arrays is never assigned and stays 0. The purchase checks in
        // availableStages and availableVehicles start at index 1.
        vehiclePrice = new int[5];
        vehicleTitle = new string[5];
        vehicleDescription = new string[5];

        vehiclePrice[1] = 11250;
        vehiclePrice[2] = 15000;
        vehiclePrice[3] = 22500;
        vehiclePrice[4] = 37500;

        vehicleTitle[0] = "Offroader";
        vehicleTitle[1] = "Sand Buggy";
        vehicleTitle[2] = "Rally Car";
        vehicleTitle[3] = "Monster Truck";
        vehicleTitle[4] = "Dirt Bike";

        stagePrice = new int[5];
        stageTitle = new string[5];

        stagePrice[1] = 7500;
        stagePrice[2] = 13000;
        stagePrice[3] = 19000;
        stagePrice[4] = 25000;

        stageTitle[0] = "Desert";
        stageTitle[1] = "Forest";
        stageTitle[2] = "Mountain Valley";
        stageTitle[3] = "Arctic";
        stageTitle[4] = "Volcano";

        vehiclesUpgradesMax = new int[5][];
        for(int i = 0; i < 5; i++) {
            vehiclesUpgradesMax[i] = new int[4];
            for(int j = 0; j < 4; j++) {
                vehiclesUpgradesMax[i][j] = 13;
            }
        }
        // Every slot allows 13 upgrades except vehicle 0's first slot, which allows 14.
        vehiclesUpgradesMax[0][0] = 14;

        vehiclesUpgradesPrice = new int[5][];
        for (int i = 0; i < 5; i++) {
            vehiclesUpgradesPrice[i] = new int[4];
            for (int j = 0; j < 4; j++) {
                vehiclesUpgradesPrice[i][j] = 300;
            }
        }
        // These assignments cover all 20 entries, so the 300 fill above only shows if one is
        // removed.
        vehiclesUpgradesPrice[0][0] = 175;
        vehiclesUpgradesPrice[0][1] = 140;
        vehiclesUpgradesPrice[0][2] = 145;
        vehiclesUpgradesPrice[0][3] = 125;

        vehiclesUpgradesPrice[1][0] = 180;
        vehiclesUpgradesPrice[1][1] = 145;
        vehiclesUpgradesPrice[1][2] = 175;
        vehiclesUpgradesPrice[1][3] = 130;

        vehiclesUpgradesPrice[2][0] = 165;
        vehiclesUpgradesPrice[2][1] = 145;
        vehiclesUpgradesPrice[2][2] = 155;
        vehiclesUpgradesPrice[2][3] = 175;

        vehiclesUpgradesPrice[3][0] = 185;
        vehiclesUpgradesPrice[3][1] = 145;
        vehiclesUpgradesPrice[3][2] = 175;
        vehiclesUpgradesPrice[3][3] = 145;

        vehiclesUpgradesPrice[4][0] = 175;
        vehiclesUpgradesPrice[4][1] = 160;
        vehiclesUpgradesPrice[4][2] = 180;
        vehiclesUpgradesPrice[4][3] = 170;

        // The four achievement arrays are parallel by index, 22 entries each, and
        // achievementsMaxAmount holds the target count for the matching description.
        achievementTitle = new string[] {
            "Vroooooom!",
            "I drove all night",
            "Gallon after gallon",
            "Million mile baby",
            "New horizons",
            "The world is yours",
            "I woke up in a new Bugatti",
            "Hemi, Boxer, V8... Haters gonna hate",
            "I've got a fast car",
            "Pimpin', ballin', rollin'",
            "Cha-ching",
            "Money rolls",
            "I got money, money I got",
            "Mo' money, mo' problems",
            "No big deal",
            "Flipping awesome",
            "Flip and mix",
            "Carousel",
            "Flip the right way",
            "Somersault",
            "You spin me right round",
            "Ferris wheel"
        };

        achievementIds = new string[] {
            "ACHIEVEMENT_ID_01",
            "ACHIEVEMENT_ID_02",
            "ACHIEVEMENT_ID_03",
            "ACHIEVEMENT_ID_04",
            "ACHIEVEMENT_ID_05",
            "ACHIEVEMENT_ID_06",
            "ACHIEVEMENT_ID_07",
            "ACHIEVEMENT_ID_08",
            "ACHIEVEMENT_ID_09",
            "ACHIEVEMENT_ID_10",
            "ACHIEVEMENT_ID_11",
            "ACHIEVEMENT_ID_12",
            "ACHIEVEMENT_ID_13",
            "ACHIEVEMENT_ID_14",
            "ACHIEVEMENT_ID_15",
            "ACHIEVEMENT_ID_16",
            "ACHIEVEMENT_ID_17",
            "ACHIEVEMENT_ID_18",
            "ACHIEVEMENT_ID_19",
            "ACHIEVEMENT_ID_20",
            "ACHIEVEMENT_ID_21",
            "ACHIEVEMENT_ID_22"
        };

        achievementDescription = new string[] {
            "Drive 1.000 m",
            "Drive 10.000 m",
            "Drive 100.000 m",
            "Drive 1.000.000 m",
            "Unlock a stage",
            "Unlock all stages",
            "Unlock a vehicle",
            "Unlock all vehicles",
            "Fully upgrade a vehicle",
            "Fully upgrade all vehicles",
            "Earn 1.000 coins",
            "Earn 10.000 coins",
            "Earn 100.000 coins",
            "Earn 1.000.000 coins",
            "Do 10 back flips",
            "Do 100 back flips",
            "Do 500 back flips",
            "Do 1.000 back flips",
            "Do 10 front flips",
            "Do 100 front flips",
            "Do 500 front flips",
            "Do 1.000 front flips"
        };

        achievementsMaxAmount = new int[] {
            1000,
            10000,
            100000,
            1000000,
            1,
            4,
            1,
            4,
            1,
            5,
            1000,
            10000,
            100000,
            1000000,
            10,
            100,
            500,
            1000,
            10,
            100,
            500,
            1000
        };

        leaderboardIds = new string[] {
            "LEADERBOARD_ID_1",
            "LEADERBOARD_ID_2",
            "LEADERBOARD_ID_3",
            "LEADERBOARD_ID_4",
            "LEADERBOARD_ID_5"
        };

        // One entry per stage index, in the same order as stageTitle and leaderboardIds.
        levelStartDistance = new int[] { 200, 180, 230, 200, 150 };
        levelIncrementDistance = new int[] { 50, 45, 60, 50, 40 };
        startFuelDistance = new int[] { 90, 60, 100, 50, 40 };
        coinStartDistance = new int[] { 50, 40, 60, 50, 40 };
        coinIncrementDistance = new int[] { 30, 25, 40, 30, 20 };

        Infinario.Infinario infinario = Infinario.Infinario.GetInstance();
        infinario.Initialize("YOUR_INFINARIO_PROJECT_TOKEN", "0.0.1");
        infinario.TrackSessionStart();
        // Reads player.RaceIndex, which is available because Awake has already loaded the save
        // before Start runs.
        GameHandler.LogEvent(
            "splash_screen",
            new Dictionary<string, object>() {
                { "last_race_index", player.RaceIndex},
                { "app_version", _instance.appVersion}
        });

        Hyperion.Payment.initialize();
        // These handlers call GUIManager._instance directly, so the GUI manager must exist by the
        // time this Start runs.
        Hyperion.Payment.OnBillingNotSupported += (s) => { GUIManager._instance.PurchaseUnsupported(s); };
        Hyperion.Payment.OnPurchaseFailedEvent += (s) => { GUIManager._instance.PurchaseFailed(s); };
        Hyperion.Notify.OnNoInternet += GUIManager._instance.NoInternetNotification;
        Hyperion.Payment.OnCacheProducts += GUIManager._instance.UpdatePrices;
        Hyperion.Payment.cacheProducts();
    }

    /// <summary>
    /// Creates or truncates the file each call and writes the whole player object.
    /// </summary>
    public static void Save() {

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/savedGames.gd");
        bf.Serialize(file, player);
        file.Close();
    }

    /// <summary>
    /// If no file exists, it writes the current player out instead. This means player must be
    /// non-null on the first call.
    /// </summary>
    public static void Load() {
        if (File.Exists(Application.persistentDataPath + "/savedGames.gd")) {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + "/savedGames.gd", FileMode.Open);
            player = (PlayerData)bf.Deserialize(file);
            file.Close();
        } else {
            Save();
        }
    }

    /// <summary>
    /// Does nothing when there is no file. Otherwise the reset player is written back as a fresh
    /// save through Load's missing-file path.
    /// </summary>
    public static void DeleteSavedGame() {
        if (File.Exists(Application.persistentDataPath + "/savedGames.gd")) {
            File.Delete(Application.persistentDataPath + "/savedGames.gd");
            player = new PlayerData();
            Load();
        }
    }

    void OnFocusChanged(bool focus) {
        Infinario.Infinario infinario = Infinario.Infinario.GetInstance();
        // Passes true when focus is lost. Time is frozen while unfocused and restored to normal
        // speed on return.
        infinario.SessionStatus(!focus);
        if (!focus) {
            Time.timeScale = 0;
        } else {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Always records the unlock locally. If the user is signed out, the report waits for
    /// ReportSuccessfulAuth.
    /// </summary>
    public void ReportAchievement(int i) {
        player.achievementsUnlocked[i] = true;
        if (Social.localUser.authenticated) {
            Social.ReportProgress(achievementIds[i], 100, success => { });
        }
    }

    public void ReportScore(int level, int score) {
        // Compares against the stored best, so a stored 500 with score 480 is skipped, while 500
        // or more is reported. Call this before the stored distance is raised past the new score.
        if(score >= player.Levels[level].Distance) {
            Social.ReportScore(score, leaderboardIds[level], success => { });
        }
    }

    /// <summary>
    /// The getter and setter hand over the array reference itself. Start assigns new arrays to
    /// stagePrice, stageTitle and vehiclePrice, replacing anything set earlier through these
    /// setters.
    /// </summary>
    public int[] StagePrice {
        get {
            return stagePrice;
        }
        set {
            stagePrice = value;
        }
    }
    public string[] StageTitle {
        get {
            return stageTitle;
        }
        set {
            stageTitle = value;
        }
    }
    public string[] StageDescription {
        get {
            return stageDescription;
        }
        set {
            stageDescription = value;
        }
    }
    public int[] VehiclePrice {
        get {
            return vehiclePrice;
        }
        set {
            vehiclePrice = value;
        }
    }

    /// <summary>
    /// Finds the lowest stage index from 1 to 4 that is affordable and not owned. Each miss resets
    /// the flag, and a hit breaks the loop. If gold is 8000, stage 1 is unowned and stage 2 is
    /// owned, the result is true with index 1. If nothing matches, the result is false with index
    /// -1.
    /// </summary>
    public void availableStages() {
        for (int i = 1; i < 5; i++) {
            if (player.Gold >= stagePrice[i] && !player.StagesOwned[i]) {
                availableStage = true;
                availableStageIndex = i;
                break;
            } else {
                availableStage = false;
                availableStageIndex = -1;
            }
        }
    }
    /// <summary>
    /// Uses the same lowest-first scan as availableStages, applied to vehiclePrice and
    /// VehiclesOwned.
    /// </summary>
    public void availableVehicles() {
        for (int i = 1; i < 5; i++) {
            if (player.Gold >= vehiclePrice[i] && !player.VehiclesOwned[i]) {
                availableVehicle = true;
                availableVehicleIndex = i;
                break;
            } else {
                availableVehicle = false;
                availableVehicleIndex = -1;
            }
        }
    }

    public string AppVersion {
        get {
            return appVersion;
        }

        set {
            appVersion = value;
        }
    }
}
