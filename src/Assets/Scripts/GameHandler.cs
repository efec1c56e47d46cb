/*
 * Runs one play session on an endlessly scrolling stage. It spawns the chosen vehicle and keeps a
 * rolling window of five terrain segments around it. It drops fuel canisters and coins onto the
 * ground with downward raycasts, turns the car's x position into a distance score, and drives the
 * HUD meters, screen fade, bonus popups and end-of-run panel. StartLevel picks the stage's segment
 * set and seed, then calls Initialization to build the car and first segments; Update advances
 * score, terrain, pickups, levels and achievements every frame. A run ends through
 * levelCrashedMenu, then RespawnActors restarts it, ContinueForGold or ContinueVideoComplete
 * respawn the car in place, or loadLevel tears the stage down and returns control to GUIManager.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Infinario;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Parse;

/// <summary>
/// One instance is expected per scene: Awake publishes it through the static _instance, Start
/// caches UI references, and nothing happens on the road until another script calls StartLevel.
/// </summary>
public class GameHandler : MonoBehaviour
{
    // singleton
    public static GameHandler _instance;

    public Color[] segmentColors = new Color[10];
    /// <summary>
    /// Square camera that ShareOnSocialsIE renders into a 512×512 texture;
    /// DelayLevelFinishedCrashed parks it 5 units in front of the wrecked car.
    /// </summary>
    public Camera screenShotCamera;
    public Texture renderTex;
    /// <summary>
    /// Layers hit by every downward raycast that places coins and canisters; if the terrain is not
    /// on these layers, no pickup is ever placed.
    /// </summary>
    public LayerMask mask;

    // HUD
    public GameObject HUDCanvas;
    public GameObject levelFinishedCanvas;
    public GameObject levelPauseCanvas;
    /// <summary>
    /// Cached in Start; Update fades their alpha every frame instead of toggling the objects on and
    /// off.
    /// </summary>
    private CanvasGroup hudCanvasGroup, pauseCanvasGroup;
    public GameObject distancesText;
    public GameObject fuelMeter;
    public GameObject fuelMeterArrows;
    public GameObject fuelText;
    public GameObject fuelAlert;
    public GameObject fuelIcon;
    public GameObject rpmMeter;
    public GameObject speedMeter;
    public GameObject speedMeterArrows;
    public GameObject coinMeter;
    public GameObject finishedText1;
    public GameObject finishedText2;
    public GameObject finishedText3;
    public GameObject fadeImage;
    public GameObject carUpgradeText;
    /// <summary>
    /// Per-stage table indexed by SelectedStage and read one entry per canister in order. Each
    /// entry is added in score units to the next canister's spawn distance. Stages whose row is
    /// empty or missing, and spawns past the end of a row, use an offset of 0.
    /// </summary>
    public float[][] cannisterOffsets;

    public Animator leftPedalImage;
    public Animator rightPedalImage;

    private Image fadeImageImage;
    private Image fadeImageParent;
    public GameObject levelNotificationCanvas;
    public GameObject levelReachedNotification;
    public GameObject achievementNotificationCanvas;
    public GameObject infoBubble;
    public GameObject audioSources;
    public GameObject ambiance;

    /// <summary>
    /// Found by fixed child positions in Start, so reordering the finished panel's children breaks
    /// these references.
    /// </summary>
    private GameObject continueForGoldButton;
    private GameObject coinsVideoButton;
    private GameObject continueVideoButton;

    public GameObject flag;
    public Sprite[] achievementImages;
    /// <summary>
    /// One Random seed per stage index, applied before terrain generation so that a stage produces
    /// the same segment sequence on every run.
    /// </summary>
    public int[] seeds;
    /// <summary>
    /// Tire dust colour per stage index, applied to every particle system under a newly spawned
    /// car.
    /// </summary>
    public Color[] dirtColors;

    /// <summary>
    /// These defaults are overwritten from DataManager's per-stage arrays in StartLevel.
    /// startFuelDistance also grows by 2% after each canister placed during a run.
    /// </summary>
    private int startFuelDistance = 100;
    private int levelStartDistance = 200;
    private int levelIncrementDistance = 50;
    private int coinStartDistance = 50;
    private int coinIncrementDistance = 50;

    private SimpleControlVehicle player;

    public Text screenShotDistance;

    /// <summary>
    /// Starts as the saved stage best and is raised live as the score passes it, so it always holds
    /// the best distance including the current run.
    /// </summary>
    private int previousBest;
    private int previousVehicleBest;
    /// <summary>
    /// Distance score in integer units of half a world unit, measured from this object's x:
    /// (playerX - originX) / 2. One 200-unit terrain segment is worth 100. The score only ever
    /// increases during a run.
    /// </summary>
    private int currentScore;
    /// <summary>
    /// Stage level loaded from the save; Update increments it each time currentScore passes
    /// nextLevelBonus.
    /// </summary>
    private int currentLevelScore;
    private float RPMvalue;
    /// <summary>
    /// Score distance where the next canister belongs, before the table offset is added. It
    /// advances after each placement, by the grown startFuelDistance on a hit or by 20 on a missed
    /// raycast.
    /// </summary>
    private float currentFuelPositionSpawn;
    /// <summary>
    /// Score threshold for the next level: levelStartDistance + levelIncrementDistance *
    /// floor(level^1.65).
    /// </summary>
    private int nextLevelBonus;
    public GameObject levelMusic;

    /// <summary>
    /// Prefab set for the current stage; index 0 is the starting segment and the random picks start
    /// at index 1.
    /// </summary>
    private GameObject[] terrainSegments;
    private GameObject startingSegment;
    /// <summary>
    /// Prefab indices of the live segments, kept parallel to generatedSegmentsObjects with exactly
    /// five entries after Initialization; -1 marks the starting segment.
    /// </summary>
    private List<int> generatedSegments;
    public List<GameObject> generatedSegmentsObjects;
    /// <summary>
    /// Queue of score distances of canisters placed this run, oldest first; its head feeds the HUD
    /// countdown to the next fuel.
    /// </summary>
    private List<int> nextFuelDistance;

    /// <summary>
    /// Number of segments appended since the run began; the newest segment sits at originX +
    /// distanceGenerated * 200.
    /// </summary>
    private int distanceGenerated;
    private bool fadeOut;
    /// <summary>
    /// After a canister spawns this is set false, and the next ground-coin step only re-arms it
    /// without placing a coin, so no ground coin is placed right after a canister.
    /// </summary>
    private bool coinSpawnLock = true;
    /// <summary>
    /// Screen cover amount from 0 (clear) to 1 (covered); it starts at 1 so the stage fades in from
    /// a covered screen.
    /// </summary>
    private float fade = 1.0f;
    private bool showHudCanvas = true;

    public static string logFileName = "PlayLog.csv";

    private int coinsCollected;
    private bool pause;
    /// <summary>
    /// Surface offset taken from the starting segment; every pickup is placed 2 + topOffset above
    /// the raycast hit point.
    /// </summary>
    private float topOffset;

    /// <summary>
    /// Index 0 of the texts array is the canvas itself and index 0 of the amounts array is the
    /// running total. Rows 1 to 5 hold one bonus each.
    /// </summary>
    private GameObject[] levelNotificationTexts, levelNotificationAmounts;
    /// <summary>
    /// Parallel lists of bonus type (0 front flip, 1 back flip, 2 air time, 3 level bonus, 4 last
    /// drop) and summed amount. Each type appears at most once, so there are never more than five
    /// rows.
    /// </summary>
    private List<int> notificationsType, notificationsAmount;
    private bool showLevelNotification;
    /// <summary>
    /// Progress of the bonus popup from 0 to 1; displayNotifications treats exactly 0 as fully
    /// hidden.
    /// </summary>
    private float notificationLevelFade;
    private Vector2 startNotificationLoc;
    private string happening;
    private int causeOfDeath;

    /// <summary>
    /// Scroll phase in [0, 1) for the meter arrow materials; it loses one third per second, so one
    /// full cycle takes 3 seconds.
    /// </summary>
    private float arrowOffset;
    private Material speedArrows, fuelArrows;
    /// <summary>
    /// Fuel fraction as drawn; it can lag behind the real value while refilling, see setFuel.
    /// </summary>
    private float fuelValue;
    private bool flagRisen;
    /// <summary>
    /// True once the previous-best flag has been placed for this run, or from the start when the
    /// previous best is under 50, which means no flag is shown.
    /// </summary>
    private bool flagPlaced;
    private bool highScoreAchieved;
    private int achievementsUnlocked;
    private bool newLevelReached;
    private int backFlips;
    private int frontFlips;
    private float airTime;
    /// <summary>
    /// Index of the next unread entry in the stage's cannisterOffsets row, and the offset currently
    /// in effect for the pending canister.
    /// </summary>
    private int currentCannisterOffset;
    private float cannisterOffset;
    public bool paused;

    public static StreamWriter sr;
    /// <summary>
    /// Shared flag that the end-of-run panel resets to false.
    /// </summary>
    public static bool fuelGone;

    /// <summary>
    /// Per-run coin tallies reported in race_end: coins picked up from the ground and coins granted
    /// by level bonuses.
    /// </summary>
    private int totalGroundCoins;
    private int totalLevelBonusCoins;

    /// <summary>
    /// Stage best distance captured before the run, reported as old_level_max.
    /// </summary>
    private int oldLevelMax;
    private int fuelCount;
    private float startGameplayTime;
    /// <summary>
    /// Set the first time the end panel is shown in a run; a second end in the same run offers no
    /// continue video. StartLevel clears it.
    /// </summary>
    private bool alreadyCrashed;
    private bool continueUsed;
    private bool usedVideo, usedGold;
    /// <summary>
    /// World x of the wreck halved at the moment of a continue, reported as continue_distance.
    /// </summary>
    private int continueDistance;
    private int continueCost;
    private bool watchedVideoForCoins;
    /// <summary>
    /// True when the saved stage best is at most 10; such a run always gets the double-coins video
    /// offer and a score report.
    /// </summary>
    private bool firstTimePlayingStage;
    private bool upgradePossible;
    string raceEndReason;
    /// <summary>
    /// Analytics key for each of the car's four upgrade slots, built in Initialization from the
    /// prefab's stat types and reused by FileReportRaceEnd.
    /// </summary>
    private string[] upgradeLevelKeys;

    /// <summary>
    /// Moved to the oldest live segment whenever that changes.
    /// </summary>
    public GameObject invisibleWall;

    /// <summary>
    /// Every canister position placed this run, indexed the same as the S_Ignition counter given at
    /// placement, so a continue can rebuild the canisters still ahead.
    /// </summary>
    private List<Vector3> previousFuelPositions;

    /// <summary>
    /// Tops up the current car's fuel; it needs a spawned player.
    /// </summary>
    public void DebugRefill()
    {
        player.ResetFuel();
    }

    /// <summary>
    /// Publishes the instance before any Start runs, so other scripts' Start methods can already
    /// use GameHandler._instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Caches UI components and child references that StartLevel, Initialization and Update use
    /// later, and fills the canister offset table. It must have run before the first StartLevel
    /// call.
    /// </summary>
    void Start()
    {
        hudCanvasGroup = HUDCanvas.GetComponent<CanvasGroup>();
        pauseCanvasGroup = levelPauseCanvas.GetComponent<CanvasGroup>();
        fadeImageImage = fadeImage.GetComponent<Image>();
        fadeImageParent = fadeImage.transform.parent.GetComponent<Image>();
        // The three end-panel buttons are children 11, 12 and 13 of the panel's first child.
        continueForGoldButton = levelFinishedCanvas.transform.GetChild(0).GetChild(11).gameObject;
        coinsVideoButton = levelFinishedCanvas.transform.GetChild(0).GetChild(12).gameObject;
        continueVideoButton = levelFinishedCanvas.transform.GetChild(0).GetChild(13).gameObject;
        achievementNotificationCanvas.SetActive(true);

        // Five rows, one per stage index 0 to 4; rows 0 to 2 hold 30 entries each and rows 3 and 4
        // are empty.
        cannisterOffsets = new float[5][];

        cannisterOffsets[0] = new float[30];
        cannisterOffsets[0][0] = 10;
        cannisterOffsets[0][1] = 10;
        cannisterOffsets[0][2] = 8;
        cannisterOffsets[0][3] = 7;
        cannisterOffsets[0][4] = 9;
        cannisterOffsets[0][5] = 10;

        cannisterOffsets[0][6] = 85;
        cannisterOffsets[0][7] = 95;
        cannisterOffsets[0][8] = 120;
        cannisterOffsets[0][9] = 140;
        cannisterOffsets[0][10] = 170;
        cannisterOffsets[0][11] = 205;
        cannisterOffsets[0][12] = 235;
        cannisterOffsets[0][13] = 260;
        cannisterOffsets[0][14] = 290;
        cannisterOffsets[0][15] = 345;
        cannisterOffsets[0][16] = 375;
        cannisterOffsets[0][17] = 400;
        cannisterOffsets[0][18] = 440;
        cannisterOffsets[0][19] = 495;
        cannisterOffsets[0][20] = 610;
        cannisterOffsets[0][21] = 720;
        cannisterOffsets[0][22] = 830;
        cannisterOffsets[0][23] = 950;
        cannisterOffsets[0][24] = 1180;
        cannisterOffsets[0][25] = 1300;
        cannisterOffsets[0][26] = 1400;
        cannisterOffsets[0][27] = 1520;
        cannisterOffsets[0][28] = 1670;
        cannisterOffsets[0][29] = 1780;

        cannisterOffsets[1] = new float[30];
        cannisterOffsets[1][0] = 10;
        cannisterOffsets[1][1] = 5;
        cannisterOffsets[1][2] = 5;
        cannisterOffsets[1][3] = 10;
        cannisterOffsets[1][4] = 10;
        cannisterOffsets[1][5] = 5;

        cannisterOffsets[1][6] = 35;
        cannisterOffsets[1][7] = 55;
        cannisterOffsets[1][8] = 85;
        cannisterOffsets[1][9] = 115;
        cannisterOffsets[1][10] = 235;
        cannisterOffsets[1][11] = 350;
        cannisterOffsets[1][12] = 475;
        cannisterOffsets[1][13] = 610;
        cannisterOffsets[1][14] = 735;
        cannisterOffsets[1][15] = 885;
        cannisterOffsets[1][16] = 1025;
        cannisterOffsets[1][17] = 1110;
        cannisterOffsets[1][18] = 1250;
        cannisterOffsets[1][19] = 1500;
        cannisterOffsets[1][20] = 1700;
        cannisterOffsets[1][21] = 1900;
        cannisterOffsets[1][22] = 2100;
        cannisterOffsets[1][23] = 2350;
        cannisterOffsets[1][24] = 2650;
        cannisterOffsets[1][25] = 2950;
        cannisterOffsets[1][26] = 3250;
        cannisterOffsets[1][27] = 3610;
        cannisterOffsets[1][28] = 3800;
        cannisterOffsets[1][29] = 4000;

        cannisterOffsets[2] = new float[30];
        cannisterOffsets[2][0] = 0;
        cannisterOffsets[2][1] = 0;
        cannisterOffsets[2][2] = 0;
        cannisterOffsets[2][3] = 0;
        cannisterOffsets[2][4] = 0;
        cannisterOffsets[2][5] = 20;

        cannisterOffsets[2][6] = 115;
        cannisterOffsets[2][7] = 125;
        cannisterOffsets[2][8] = 140;
        cannisterOffsets[2][9] = 160;
        cannisterOffsets[2][10] = 172;
        cannisterOffsets[2][11] = 202;
        cannisterOffsets[2][12] = 227;
        cannisterOffsets[2][13] = 260;
        cannisterOffsets[2][14] = 290;
        cannisterOffsets[2][15] = 345;
        cannisterOffsets[2][16] = 375;
        cannisterOffsets[2][17] = 400;
        cannisterOffsets[2][18] = 440;
        cannisterOffsets[2][19] = 495;
        cannisterOffsets[2][20] = 610;
        cannisterOffsets[2][21] = 720;
        cannisterOffsets[2][22] = 830;
        cannisterOffsets[2][23] = 950;
        cannisterOffsets[2][24] = 1180;
        cannisterOffsets[2][25] = 1300;
        cannisterOffsets[2][26] = 1400;
        cannisterOffsets[2][27] = 1520;
        cannisterOffsets[2][28] = 1670;
        cannisterOffsets[2][29] = 1780;

        // Empty rows make the length check in Initialization and CreateCanister return an offset
        // of 0 for these stages.
        cannisterOffsets[3] = new float[0];
        cannisterOffsets[4] = new float[0];

        // Update writes _ParallaxOffset into these two materials each frame to animate the meter
        // arrows.
        speedArrows = speedMeterArrows.GetComponent<Image>().material;
        fuelArrows = fuelMeterArrows.GetComponent<Image>().material;
        notificationsType = new List<int>();
        notificationsAmount = new List<int>();
        // Slot 0 of the texts array is the canvas and slots 1 to 5 are its children 0 to 4. The
        // amount slots come from children 6 to 11, so child 5 is never addressed.
        levelNotificationTexts = new GameObject[6];
        levelNotificationTexts[0] = levelNotificationCanvas;
        levelNotificationTexts[1] = levelNotificationCanvas.transform.GetChild(0).gameObject;
        levelNotificationTexts[2] = levelNotificationCanvas.transform.GetChild(1).gameObject;
        levelNotificationTexts[3] = levelNotificationCanvas.transform.GetChild(2).gameObject;
        levelNotificationTexts[4] = levelNotificationCanvas.transform.GetChild(3).gameObject;
        levelNotificationTexts[5] = levelNotificationCanvas.transform.GetChild(4).gameObject;
        levelNotificationAmounts = new GameObject[6];
        levelNotificationAmounts[0] = levelNotificationCanvas.transform.GetChild(6).gameObject;
        levelNotificationAmounts[1] = levelNotificationCanvas.transform.GetChild(7).gameObject;
        levelNotificationAmounts[2] = levelNotificationCanvas.transform.GetChild(8).gameObject;
        levelNotificationAmounts[3] = levelNotificationCanvas.transform.GetChild(9).gameObject;
        levelNotificationAmounts[4] = levelNotificationCanvas.transform.GetChild(10).gameObject;
        levelNotificationAmounts[5] = levelNotificationCanvas.transform.GetChild(11).gameObject;
        // Resting position of the bonus popup; displayNotifications snaps back to it and Update
        // slides down from it by 16 per row.
        startNotificationLoc = levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition;
    }

    /// <summary>
    /// Plays the info bubble's reverse animation on the first player input, and only while the
    /// bubble is active.
    /// </summary>
    public void FirstInput()
    {
        if(infoBubble.active)
        {
            infoBubble.GetComponent<Bounceback>().animReverse();
        }
    }

    /// <summary>
    /// Waits 1.5 seconds of scaled time, then deactivates the info bubble.
    /// </summary>
    IEnumerator FirstInputIE()
    {
        yield return new WaitForSeconds(1.5f);
        infoBubble.SetActive(false);
    }

    /// <summary>
    /// Forwards an analytics event to the Infinario tracker instance; the overloads add a data
    /// dictionary and a time value.
    /// </summary>
    public static void LogEvent(string eventType)
    {
        Infinario.Infinario.GetInstance().Track(eventType);
    }

    public static void LogEvent(string eventType, Dictionary<string, object> data)
    {
        Infinario.Infinario.GetInstance().Track(eventType, data);
    }
    public static void LogEvent(string eventType, Dictionary<string, object> data, float time)
    {
        Infinario.Infinario.GetInstance().Track(eventType, data, time);
    }

    /// <summary>
    /// Entry point for each run, including restarts from RespawnForReal. It resets the continue,
    /// video and flip bookkeeping, starts music and the stage's ambiance, selects the stage's
    /// terrain set and distances, switches the camera background, and then calls Initialization.
    /// </summary>
    public void StartLevel()
    {
        previousFuelPositions = new List<Vector3>();
        usedVideo = false;
        usedGold = false;
        continueDistance = 0;
        continueCost = 0;
        alreadyCrashed = false;
        continueUsed = false;
        backFlips = 0;
        frontFlips = 0;
        airTime = 0;

        levelMusic.GetComponent<AudioSource>().Play();
        // Ambiance children are ordered by stage index, one AudioSource per stage.
        ambiance.transform.GetChild(DataManager.player.SelectedStage).GetComponent<AudioSource>().Play();
        coinMeter.GetComponent<UnityEngine.UI.Text>().text = DataManager.player.Gold.ToString();
        // Seeding with the stage seed before Initialization draws its random segment indices makes
        // the opening terrain identical on every run of the stage.
        Random.seed = seeds[DataManager.player.SelectedStage];
        // Several stage indices share a prefab set: stages 2 and 5 use segments5, 3 and 7 use
        // segments7, and 4 and 9 use segments9. Stage 1 reads segments2.
        switch (DataManager.player.SelectedStage)
        {
            case 0:
                startingSegment = PrefabManager.Instance.segments0[0];
                terrainSegments = PrefabManager.Instance.segments0;
                break;
            case 1:
                startingSegment = PrefabManager.Instance.segments2[0];
                terrainSegments = PrefabManager.Instance.segments2;
                break;
            case 2:
                startingSegment = PrefabManager.Instance.segments5[0];
                terrainSegments = PrefabManager.Instance.segments5;
                break;
            case 3:
                startingSegment = PrefabManager.Instance.segments7[0];
                terrainSegments = PrefabManager.Instance.segments7;
                break;
            case 4:
                startingSegment = PrefabManager.Instance.segments9[0];
                terrainSegments = PrefabManager.Instance.segments9;
                break;
            case 5:
                startingSegment = PrefabManager.Instance.segments5[0];
                terrainSegments = PrefabManager.Instance.segments5;
                break;
            case 6:
                startingSegment = PrefabManager.Instance.segments6[0];
                terrainSegments = PrefabManager.Instance.segments6;
                break;
            case 7:
                startingSegment = PrefabManager.Instance.segments7[0];
                terrainSegments = PrefabManager.Instance.segments7;
                break;
            case 8:
                startingSegment = PrefabManager.Instance.segments8[0];
                terrainSegments = PrefabManager.Instance.segments8;
                break;
            case 9:
                startingSegment = PrefabManager.Instance.segments9[0];
                terrainSegments = PrefabManager.Instance.segments9;
                break;
            // For any other stage index both fields keep whatever the previous run left in them.
            default:
                break;
        }

        // All five pickup and level distances come from DataManager arrays indexed by stage, so
        // startFuelDistance goes back to its base value on every run.
        coinStartDistance = DataManager._instance.coinStartDistance[DataManager.player.SelectedStage];
        coinIncrementDistance = DataManager._instance.coinIncrementDistance[DataManager.player.SelectedStage];
        startFuelDistance = DataManager._instance.startFuelDistance[DataManager.player.SelectedStage];
        levelStartDistance = DataManager._instance.levelStartDistance[DataManager.player.SelectedStage];
        levelIncrementDistance = DataManager._instance.levelIncrementDistance[DataManager.player.SelectedStage];
        // Camera child 0 is the menu background and child stage+1 is this stage's background;
        // CameraControl is told which one is active.
        Camera.main.transform.GetChild(0).gameObject.SetActive(false);
        Camera.main.transform.GetChild(DataManager.player.SelectedStage + 1).gameObject.SetActive(true);
        Camera.main.transform.position = new Vector3(transform.position.x, transform.position.y,
            Camera.main.transform.position.z);
        Camera.main.GetComponent<CameraControl>().activeBackground =
            Camera.main.transform.GetChild(DataManager.player.SelectedStage + 1).gameObject;
        HUDCanvas.SetActive(true);
        // Clearing transition lets stopTime pause the game and lets levelCrashedMenu open the end
        // panel again.
        DataManager._instance.transition = false;
        Initialization();
    }

    public void PlayCoinSound()
    {
        // Cycles the four coin clips (children 0 to 3) by position: for example x = 60 gives
        // floor(60 / 13) = 4, and 4 % 4 = 0, so child 0 plays.
        int i = Mathf.FloorToInt(player.transform.position.x / 13) % 4;
        audioSources.transform.GetChild(i).GetComponent<AudioSource>().Play();
    }

    public void PlayAchievementSound()
    {
        // Picks one of children 4 to 6 by position and skips the call while that clip is still
        // playing, so rapid unlocks do not restart it.
        int i = 4 + Mathf.FloorToInt(player.transform.position.x / 13) % 3;
        if (!audioSources.transform.GetChild(i).GetComponent<AudioSource>().isPlaying)
        {
            audioSources.transform.GetChild(i).GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// These helpers address audioSources by fixed child index, so reordering that object's
    /// children changes which clip each method plays.
    /// </summary>
    public void PlayFuelSound()
    {
        audioSources.transform.GetChild(10).GetComponent<AudioSource>().Play();
    }

    public void PlayCrashSound()
    {
        audioSources.transform.GetChild(11).GetComponent<AudioSource>().Play();
    }

    public void PlaySpinSound()
    {
        audioSources.transform.GetChild(13).GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Stops the spin clip (child 13) and starts child 21 unless it is already playing.
    /// </summary>
    public void StopSpinSound()
    {
        if (audioSources.transform.GetChild(13).GetComponent<AudioSource>().isPlaying)
        {
            audioSources.transform.GetChild(13).GetComponent<AudioSource>().Stop();
        }
        if (!audioSources.transform.GetChild(21).GetComponent<AudioSource>().isPlaying)
        {
            audioSources.transform.GetChild(21).GetComponent<AudioSource>().Play();
        }
    }

    public void PlayBrakeSound()
    {
        audioSources.transform.GetChild(12).GetComponent<AudioSource>().Play();
    }

    public void PlayDropSound()
    {
        audioSources.transform.GetChild(9).GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Sets up one run after StartLevel: it resets per-run counters, spawns the car, builds the
    /// first five segments, reads the stage bests and level, and computes the first level
    /// threshold. It also collects upgrade analytics and sends race_start. RaceIndex is incremented
    /// here, so restarts count as new races.
    /// </summary>
    private void Initialization()
    {
        watchedVideoForCoins = false;

        DataManager.player.RaceIndex++;

        leftPedalImage.SetBool("Pressed", false);
        rightPedalImage.SetBool("Pressed", false);

        fuelCount = 0;
        startGameplayTime = Time.time;
        oldLevelMax = DataManager.player.Levels[DataManager.player.SelectedStage].Distance;

       // A saved best of 10 or less counts as a first play of the stage.
       if (DataManager.player.Levels[DataManager.player.SelectedStage].Distance <= 10)
        {
            firstTimePlayingStage = true;
        }
        else
        {
            firstTimePlayingStage = false;
        }

        totalGroundCoins = 0;
        totalLevelBonusCoins = 0;

        // Consumes entry 0 of the stage's offset row for the first canister; CreateCanister
        // consumes the following entries.
        currentCannisterOffset = 0;
        cannisterOffset = 0;
        if (cannisterOffsets.Length > DataManager.player.SelectedStage && currentCannisterOffset < cannisterOffsets[DataManager.player.SelectedStage].Length)
        {
            cannisterOffset = cannisterOffsets[DataManager.player.SelectedStage][currentCannisterOffset];
            currentCannisterOffset++;
        }
        highScoreAchieved = false;
        achievementsUnlocked = 0;
        newLevelReached = false;
        fuelText.GetComponent<Text>().text = string.Empty;
        coinsCollected = 0;
        showHudCanvas = true;
        // Starts the canister schedule at the base distance that StartLevel just reloaded.
        currentFuelPositionSpawn = startFuelDistance;
        // The car spawns 3 units below this object, so the object's position is the origin for
        // both terrain and score.
        SpawnPlayer(transform.position + Vector3.up * -3f);

        nextFuelDistance = new List<int>();
        generatedSegments = new List<int>();
        generatedSegmentsObjects = new List<GameObject>();
        topOffset = startingSegment.GetComponent<Ferr2DT_PathTerrain>().surfaceOffset[0];

        // Segments sit 200 apart at originX - 600 + (i - 1) * 200. Indices 0 to 3 get random
        // segments at -800, -600, -400 and -200, and index 4 gets the starting segment at 0, all
        // 10 units below origin.
        for (int i = 0; i < 5; i++)
        {
            if (i == 4)
            {
                generatedSegments.Add(-1);
                generatedSegmentsObjects.Add((GameObject)Instantiate(startingSegment, new Vector3(transform.position.x - 600 + (i - 1) * 200, transform.position.y - 10, 0f),
                    Quaternion.identity));
            }
            else
            {
                // Random.Range with int bounds excludes the maximum, so this picks from 1 to
                // min(length, 5) - 1: indices 1 to 4 when the stage has at least five prefabs.
                // Repeats are allowed here.
                generatedSegments.Add(Random.Range(1, Mathf.Clamp(terrainSegments.Length, 1, 5)));
                generatedSegmentsObjects.Add((GameObject)Instantiate(terrainSegments[generatedSegments.ToArray()[i]],
                new Vector3(transform.position.x - 600 + (i - 1) * 200, transform.position.y - 10, 0f),
                Quaternion.identity));
            }
        }
        Camera.main.GetComponent<CameraControl>().enabled = true;
        Camera.main.GetComponent<CameraControl>().target = player.transform;
        // The high-score flag and the per-vehicle best are both measured against these saved
        // values for the rest of the run.
        previousBest = DataManager.player.GetStageData(DataManager.player.SelectedStage).Distance;
        previousVehicleBest = DataManager.player.GetStageData(DataManager.player.SelectedStage).vehiclesBest[DataManager.player.SelectedCar];
        currentLevelScore = DataManager.player.GetStageData(DataManager.player.SelectedStage).Level;

        StartRecording();

        fadeImageImage.sprite = PrefabManager.Instance.loadingTexts[DataManager.selectedLoadingText];

        // Achievements 4 to 9 are only checked here, at run start, against the amounts already
        // stored in the save.
        for (int i = 4; i < 10; i++)
        {
            if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
            {
                DataManager.player.achievementsUnlocked[i] = true;
                achievementNotification(i);
            }
        }

        // Example: with levelStartDistance 200, levelIncrementDistance 50 and level 2, 2^1.65 ≈
        // 3.14 floors to 3, so the next bonus is at 200 + 150 = 350.
        nextLevelBonus = (int)(levelStartDistance + levelIncrementDistance * (Mathf.Floor(Mathf.Pow(currentLevelScore, 1.65f))));

        currentScore = 0;
        distancesText.GetComponent<Text>().text = currentScore.ToString() + " / " + nextLevelBonus.ToString() + " / " +
                                                  previousBest.ToString();

        flagRisen = false;
        // A best under 50 never gets a flag; Update places it once the score comes within 30 of a
        // larger best.
        flagPlaced = previousBest < 50;

        startTime();

        upgradePossible = false;

        upgradeLevelKeys = new string[4];
        for (int i = 0; i < 4; i++)
        {
            // Price grows with the square of the level plus 2: a base price of 100 at upgrade
            // level 1 costs 100 * 3² = 900. Any one affordable slot sets upgradePossible.
            int upgradePrice = (int)(DataManager._instance.vehiclesUpgradesPrice[DataManager.player.SelectedCar][i] * Mathf.Pow(DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i] + 2, 2));

            if (DataManager.player.Gold >= upgradePrice)
            {
                upgradePossible = true;
            }

            // Stat types come from the selected car's prefab, so slot i of the player's upgrade
            // levels is labelled by stat i.
            UpgradeType[] upgrades = new UpgradeType[4];
            upgrades[0] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat1;
            upgrades[1] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat2;
            upgrades[2] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat3;
            upgrades[3] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat4;

            // A stat type not listed here leaves that key null.
            switch(upgrades[i])
            {
                case UpgradeType.Engine:
                    upgradeLevelKeys[i] = "current_engine_level";
                    break;
                case UpgradeType.Suspensions:
                    upgradeLevelKeys[i] = "current_suspension_level";
                    break;
                case UpgradeType.Tracks:
                    upgradeLevelKeys[i] = "current_tracks_level";
                    break;
                case UpgradeType.Fuel:
                    upgradeLevelKeys[i] = "current_fuel_level";
                    break;
                case UpgradeType.AirControl:
                    upgradeLevelKeys[i] = "current_air_control_level";
                    break;
                case UpgradeType.Downforce:
                    upgradeLevelKeys[i] = "current_downforce_level";
                    break;
                case UpgradeType.FourByFour:
                    upgradeLevelKeys[i] = "current_four_by_four_level";
                    break;
                case UpgradeType.Chasis:
                    upgradeLevelKeys[i] = "current_chasis_level";
                    break;
            }
        }

        // A collection initializer calls Dictionary.Add, which throws on a null or repeated key,
        // so the four upgrade keys must be distinct and set.
        string eventName = "race_start";
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar] },
            { "stage_name", DataManager._instance.stageTitle[DataManager.player.SelectedStage] },
            { upgradeLevelKeys[0], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][0] },
            { upgradeLevelKeys[1], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][1] },
            { upgradeLevelKeys[2], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][2] },
            { upgradeLevelKeys[3], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][3] },
            { "car_recently_upgraded", GUIManager._instance.recentlyUpgraded },
            { "was_upgrade_possible_before", upgradePossible },
            { "current_max_distance", DataManager.player.Levels[DataManager.player.SelectedStage].Distance },
            { "current_coins", DataManager.player.Gold },
            { "race_index", DataManager.player.RaceIndex },
            { "app_version", DataManager._instance.AppVersion }
        };
        LogEvent(eventName, eventData);

        // The hint bubble appears on every run until the player's first crash has been recorded.
        if(!DataManager.player.CrashedForFirstTime)
        {
            infoBubble.SetActive(true);
        }
    }

    /// <summary>
    /// Instantiates the selected car prefab at the given position, tints its tire particles with
    /// the stage dirt colour, hands it the HUD and finished canvases, and snaps the camera to it.
    /// It is used at run start and for continues.
    /// </summary>
    private void SpawnPlayer(Vector3 position)
    {
        player = ((GameObject)Instantiate(DataManager._instance.carsPrefabs[DataManager.player.GetCarPrefab()],
             position, Quaternion.identity)).GetComponent<SimpleControlVehicle>();

        ParticleSystem[] tireParticles = player.transform.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem ps in tireParticles)
        {
            ps.startColor = dirtColors[DataManager.player.SelectedStage];
        }

        player.levelFinishedCanvas = levelFinishedCanvas;
        player.HUDCanvas = HUDCanvas;

        Camera.main.GetComponent<CameraControl>().target = player.transform;
        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y,
            Camera.main.transform.position.z);
    }

    private void StartRecording()
    {
    }
    private void StopRecording()
    {
    }

    /// <summary>
    /// Restart button handler: it stops the looping clip at child 15, marks the car dead so Update
    /// stops scoring, starts the fade to cover, and returns the flag and invisible wall to the
    /// start. It then hides the fuel and finished panels and rebuilds the run after a delay.
    /// </summary>
    public void RespawnActors()
    {
        if (_instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().isPlaying)
        {
            _instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().Stop();
        }
        player.alive = false;
        fadeOut = true;
        pause = false;
        playClickSound();
        flag.GetComponent<S_Flag>().MoveToStart();
        invisibleWall.transform.position = generatedSegmentsObjects[0].transform.position;
        fuelText.transform.parent.GetComponent<Bounceback>().animReverse();
        levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().animReverse();
        StartCoroutine(DelayedRestart());
    }

    /// <summary>
    /// Chooses a fresh loading text under a time-based seed, waits 1 second so the fade covers the
    /// screen (the fade takes 0.5 seconds at normal time scale), and then rebuilds the run.
    /// </summary>
    IEnumerator DelayedRestart()
    {
        // The stage seed cannot be used for this choice because it would always pick the same
        // loading text. At Time.time 12.3 the seed is floor(246 % 65000) = 246.
        Random.seed = Mathf.FloorToInt(Time.time * 20 % 65000);
        DataManager.selectedLoadingText = Random.Range(0, PrefabManager.Instance.loadingTexts.Length);
        fadeImageImage.sprite = PrefabManager.Instance.loadingTexts[DataManager.selectedLoadingText];
        yield return new WaitForSeconds(1f);
        RespawnForReal();
        // Stopping by name works only because the panel coroutine was started by its string name.
        // This cancels a pending end panel so it cannot appear over the new run.
        StopCoroutine("DelayLevelFinishedCrashed");
    }

    /// <summary>
    /// Saves progress from the ended run, destroys its segments, pickups and car, and starts a new
    /// run on the same stage. race_end is sent before currentScore is cleared so that the report
    /// carries the final distance.
    /// </summary>
    private void RespawnForReal()
    {
        DataManager.player.mileage += currentScore;

        // Achievements 0 to 3 track lifetime mileage, 14 to 17 lifetime back flips, and 18 to 21
        // lifetime front flips.
        for (int i = 0; i < 4; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.mileage;
        }

        for (int i = 14; i < 18; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.backFlips;
        }

        for (int i = 18; i < 22; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.frontFlips;
        }

        DataManager.Save();

        // Destroying a segment also destroys the coins and canisters parented to it.
        foreach(GameObject go in generatedSegmentsObjects.ToArray())
        {
            Destroy(go);
        }

        nextFuelDistance = new List<int>();
        generatedSegments = new List<int>();
        generatedSegmentsObjects = new List<GameObject>();
        Destroy(player.gameObject);
        distanceGenerated = 0;
        // Reseeding here, before StartLevel reseeds again, keeps the segment picks tied to the
        // stage seed rather than the time-based seed used for the loading text.
        Random.seed = seeds[DataManager.player.SelectedStage];
        fadeOut = false;

        showHudCanvas = true;

        currentFuelPositionSpawn = startFuelDistance;

        FileReportRaceEnd("restarted");

        // The score is reported only on a new best, and before currentScore is reset.
        if(highScoreAchieved)
        {
            DataManager._instance.ReportScore(DataManager.player.SelectedStage, currentScore);
        }

        currentScore = 0;
        StartLevel();
    }

    /// <summary>
    /// Called when the run ends. cause 1 means out of fuel, 2 a crash and 3 a meteor strike, as the
    /// panel messages below show. The panel coroutine is started only when no transition is
    /// running, so repeated calls during one end are ignored.
    /// </summary>
    public void levelCrashedMenu(int cause)
    {
        fuelAlert.SetActive(false);
        fuelIcon.GetComponent<Animator>().SetBool("FuelLow", false);
        causeOfDeath = cause;
        if (!DataManager._instance.transition)
        {
            // Started by string name so that DelayedRestart can stop it by the same name.
            StartCoroutine("DelayLevelFinishedCrashed", 2f);
        }
    }

    /// <summary>
    /// Builds and shows the end-of-run panel after the delay: cause message, free unlocks, score
    /// texts, medals, the first-crash hint and the video or continue buttons. transition stays true
    /// while it runs, which blocks pausing and a second panel.
    /// </summary>
    private IEnumerator DelayLevelFinishedCrashed(float time)
    {
        DataManager._instance.transition = true;
        switch (causeOfDeath)
        {
            case 2:
                levelFinishedCanvas.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = "You've crashed";
                break;
            case 1:
                levelFinishedCanvas.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = "You've ran out of fuel";
                break;
            case 3:
                levelFinishedCanvas.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = "You've been struck by a smooth meteor";
                break;
            default:
                break;
        }
        // Medal slots are children 3 to 7 of the panel; all are hidden first and the earned ones
        // are re-enabled below.
        for (int i = 3; i < 8; i++)
        {
            levelFinishedCanvas.transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(time);
        levelFinishedCanvas.SetActive(true);
        levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().animRestart();

        // Stage 1 is granted free once a run exceeds 900, and car 1 once a run exceeds 700. Each
        // grant is logged as a zero-cost purchase, shown as a reward and saved at once.
        if (!DataManager.player.StagesOwned[1] && currentScore > 900)
        {
            DataManager.player.StagesOwned[1] = true;

            string eventName = "stage_bought";
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "stage_name", DataManager._instance.stageTitle[1] },
                { "stage_cost", 0 },
                { "current_coins", DataManager.player.Gold },
                { "last_race_index", DataManager.player.RaceIndex },
                { "app_version", DataManager._instance.AppVersion }
            };
            LogEvent(eventName, eventData);
            GUIManager._instance.ShowStageReward(1);
            DataManager.Save();
        }

        if (!DataManager.player.VehiclesOwned[1] && currentScore > 700)
        {
            DataManager.player.VehiclesOwned[1] = true;

            string eventName = "car_bought";
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "car_name", DataManager._instance.vehicleTitle[1] },
                { "car_cost", 0 },
                { "current_coins", DataManager.player.Gold },
                { "last_race_index", DataManager.player.RaceIndex },
                { "app_version", DataManager._instance.AppVersion }
            };
            LogEvent(eventName, eventData);
            GUIManager._instance.ShowCarReward(1);
            DataManager.Save();
        }

        finishedText1.GetComponent<Text>().text = "DISTANCE: " + currentScore + "m";
        finishedText2.GetComponent<Text>().text = "HIGH SCORE: " + previousBest + "m";
        finishedText3.GetComponent<Text>().text = "Coins: +" + coinsCollected;
        int totalMedals = 0;
        // One medal each for more than 50000 coins in a run, a new best, a run over 2500, any
        // achievement unlocked, and a new level.
        if (coinsCollected > 50000)
        {
            totalMedals++;
            levelFinishedCanvas.transform.GetChild(0).GetChild(3).gameObject.SetActive(true);
            levelFinishedCanvas.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Text>().text = "Bling, bling\n" + coinsCollected.ToString();
        }
        if (highScoreAchieved)
        {
            totalMedals++;
            levelFinishedCanvas.transform.GetChild(0).GetChild(4).gameObject.SetActive(true);
            levelFinishedCanvas.transform.GetChild(0).GetChild(4).GetChild(0).GetComponent<Text>().text = "New high score";
            finishedText2.GetComponent<Text>().text = "NEW HIGH SCORE!";
        }
        if (currentScore > 2500)
        {
            totalMedals++;
            levelFinishedCanvas.transform.GetChild(0).GetChild(5).gameObject.SetActive(true);
            levelFinishedCanvas.transform.GetChild(0).GetChild(5).GetChild(0).GetComponent<Text>().text =
                "Long run\n" + currentScore.ToString();
        }
        if (achievementsUnlocked > 0)
        {
            totalMedals++;
            levelFinishedCanvas.transform.GetChild(0).GetChild(6).gameObject.SetActive(true);
            if (achievementsUnlocked == 1)
            {
                levelFinishedCanvas.transform.GetChild(0).GetChild(6).GetChild(0).GetComponent<Text>().text =
                achievementsUnlocked.ToString() + " achievement";
            }
            else
            {
                levelFinishedCanvas.transform.GetChild(0).GetChild(6).GetChild(0).GetComponent<Text>().text =
                achievementsUnlocked.ToString() + " achievements";
            }
        }

        // An unlisted cause keeps the previous value of happening, which loadLevel("back") later
        // reports.
        switch (causeOfDeath)
        {
            case 2:
                happening = "crashed";
                break;
            case 1:
                happening = "ran_out_of_fuel";
                break;
            case 3:
                happening = "hit_by_meteor";
                break;
            default:
                break;
        }

        raceEndReason = happening;

        if (newLevelReached)
        {
            totalMedals++;
            levelFinishedCanvas.transform.GetChild(0).GetChild(7).gameObject.SetActive(true);

            // Picks the ordinal suffix from the last digit, with 11, 12 and 13 handled separately:
            // 21 gives 21st, 12 gives 12th and 23 gives 23rd.
            switch (currentLevelScore % 10)
            {
                case 1:
                    if (currentLevelScore == 11)
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "th level";
                    }
                    else
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "st level";
                    }
                    
                    break;
                case 2:
                    if (currentLevelScore == 12)
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "th level";
                    }
                    else
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "nd level";
                    }
                    break;
                case 3:
                    if (currentLevelScore == 13)
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "th level";
                    }
                    else
                    {
                        levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "rd level";
                    }
                    break;
                default:
                    levelFinishedCanvas.transform.GetChild(0).GetChild(7).GetChild(0).GetComponent<Text>().text =
                                    currentLevelScore.ToString() + "th level";
                    break;
            }
        }

        // Centres the active medals 150 apart at x = -75 * total + 75 + 150 * j. With three medals
        // the positions are -150, 0 and 150; with two they are -75 and 75.
        if (totalMedals > 0)
        {
            int j = 0;
            for (int i = 3; i < 8; i++)
            {
                if (levelFinishedCanvas.transform.GetChild(0).GetChild(i).gameObject.activeSelf)
                {
                    levelFinishedCanvas.transform.GetChild(0).GetChild(i).GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(-totalMedals * 75 + 75 + j * 150, -22f);
                    levelFinishedCanvas.transform.GetChild(0).GetChild(i).GetComponent<Bounceback>().animStart();
                    j++;
                }
            }
        }

        carUpgradeText.GetComponent<UnityEngine.UI.Text>().text = string.Empty;
        // The upgrade hint appears only on the first crash ever; the flag is saved the next time
        // DataManager.Save runs.
        if (!DataManager.player.CrashedForFirstTime)
        {
            carUpgradeText.GetComponent<UnityEngine.UI.Text>().text = "Upgrade your car and try again.";
            DataManager.player.CrashedForFirstTime = true;
        }

        StopRecording();
        showHudCanvas = false;
        player.alive = false;
        DataManager._instance.transition = false;

        // A new best or a first play of the stage offers double coins. Otherwise the first end of
        // a run offers a continue video, and a later end offers neither. The panel's first child
        // shifts to x 392.3 when a button shows and is centred at 0 when none does.
        if (highScoreAchieved || firstTimePlayingStage)
        {
            DataManager._instance.ReportScore(DataManager.player.SelectedStage, currentScore);
            levelFinishedCanvas.transform.GetChild(0).GetChild(0)
                    .GetComponent<RectTransform>()
                    .anchoredPosition = new Vector2(392.3f, -295f);
            coinsVideoButton.SetActive(true);
            continueVideoButton.SetActive(false);
            coinsVideoButton.transform.GetChild(0).GetComponent<Text>().text = "Watch video for <color=#9DEEFFFF>DOUBLE</color> coins.";
        }
        else
        {
            if (!alreadyCrashed && !highScoreAchieved)
            {
                levelFinishedCanvas.transform.GetChild(0).GetChild(0)
                        .GetComponent<RectTransform>()
                        .anchoredPosition = new Vector2(392.3f, -295f);
                coinsVideoButton.SetActive(false);
                continueVideoButton.SetActive(true);
            }
            else
            {
                levelFinishedCanvas.transform.GetChild(0).GetChild(0)
                        .GetComponent<RectTransform>()
                        .anchoredPosition = new Vector2(0f, -295f);
                coinsVideoButton.SetActive(false);
                continueVideoButton.SetActive(false);
            }
        }

        if (!continueUsed)
        {
            // Rounds 500 + 4 * score down to a multiple of 5: a score of 123 gives 992, then 992 /
            // 5 = 198, then 990.
            continueCost = (500 + currentScore * 4) / 5 * 5;
        }

        fuelGone = false;
        // Marks this run as having ended once, which removes the continue option from any later
        // end panel in the same run.
        alreadyCrashed = true;
        screenShotDistance.text = currentScore.ToString() + "m";
        // The screenshot camera is moved now so that a later share shows the wreck and the
        // distance text set just above.
        screenShotCamera.transform.position = player.transform.position + new Vector3(0, 0, -5);
    }

    /// <summary>
    /// Sends share_score with the run's results, then starts the screenshot and share coroutine.
    /// </summary>
    public void ShareOnSocials()
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "total_coins_collected", coinsCollected },
            { "distance_travelled", currentScore },
            { "has_max_improved", highScoreAchieved },
            { "old_level_max", oldLevelMax },
            { "new_level_max", DataManager.player.Levels[DataManager.player.SelectedStage].Distance },
            { "end_race_reason", raceEndReason },
            { "car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar] },
            { "stage_name", DataManager._instance.stageTitle[DataManager.player.SelectedStage] },
            { "current_coins", DataManager.player.Gold },
            { "race_index", DataManager.player.RaceIndex },
            { "app_version", DataManager._instance.AppVersion }
        };
        string eventName = "share_score";
        LogEvent(eventName, eventData);
        StartCoroutine("ShareOnSocialsIE");
    }

    /// <summary>
    /// Renders the screenshot camera into a temporary 512×512 texture, waits for end of frame, and
    /// copies the pixels into a Texture2D. ReadPixels reads from RenderTexture.active, so the
    /// texture is made active first. The image is saved as PNG under persistentDataPath and handed
    /// to the native share call.
    /// </summary>
    IEnumerator ShareOnSocialsIE()
    {
        int sqr = 512;
        screenShotCamera.aspect = 1.0f;

        RenderTexture tempRT = new RenderTexture(sqr, sqr, 24);
        screenShotCamera.targetTexture = tempRT;
        screenShotCamera.Render();
        yield return new WaitForEndOfFrame();
        RenderTexture.active = tempRT;
        Texture2D virtualPhoto = new Texture2D(sqr, sqr, TextureFormat.RGB24, false);
        virtualPhoto.ReadPixels(new Rect(0, 0, sqr, sqr), 0, 0);

        // Clearing the active texture and the camera target returns both to normal rendering
        // before the temporary texture is destroyed.
        RenderTexture.active = null;
        screenShotCamera.targetTexture = null;
        Destroy(tempRT);

        byte[] dataToSave = virtualPhoto.EncodeToPNG();
        Destroy(virtualPhoto);
        string destination = Path.Combine(Application.persistentDataPath, "hrz.png");

        File.WriteAllBytes(destination, dataToSave);
        Hyperion.Share.Native("Look at how far I've come!", "Look at how far I've come!", "Look at how far I've come!", destination);
    }

    /// <summary>
    /// Spends gold to resume a lost run in place. It respawns the car on a segment behind the
    /// wreck, closes the finished panel and brings back the HUD. It also rebuilds the canisters at
    /// or ahead of the respawn point. Nothing happens when the player cannot afford the price.
    /// </summary>
    public void ContinueForGold()
    {
        playClickSound();
        // Recomputes the same price as continueCost from the current score.
        if (DataManager.player.Gold >= ((500 + currentScore * 4) / 5 * 5))
        {
            continueUsed = true;
            usedGold = true;

            DataManager.player.Gold -= (500 + currentScore * 4) / 5 * 5;
            coinMeter.GetComponent<UnityEngine.UI.Text>().text = DataManager.player.Gold.ToString();

            float oldPosition = player.transform.position.x;
            // Uses absolute world x halved, not the origin-relative score.
            continueDistance = Mathf.FloorToInt(player.transform.position.x / 2);

            Destroy(player.gameObject);
            float fixedXPos = 0;

            // Checks the five live segments from newest to oldest and uses the first whose x minus
            // 100 lies behind the wreck. The car respawns 100 units before that segment's origin,
            // or 50 after it when the segment is named TerrainSegment0(Clone). It spawns at height
            // 210 so it drops onto the ground. Example: newest segment at 800, next at 600, wreck
            // at 730: 730 is not above 700 but is above 500, so x is 500.
            if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x - 100)
            {
                if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].name == "TerrainSegment0(Clone)")
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x + 50;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
                else
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x - 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
            }
            else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x - 100)
            {
                if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].name == "TerrainSegment0(Clone)")
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x + 50;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
                else
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x - 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
            }
            else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x - 100)
            {
                if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].name == "TerrainSegment0(Clone)")
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x + 50;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
                else
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x - 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
            }
            else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x - 100)
            {
                if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].name == "TerrainSegment0(Clone)")
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x + 50;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
                else
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x - 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
            }
            else if(oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x - 100)
            {
                if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].name == "TerrainSegment0(Clone)")
                {
                    // For the oldest segment both branches spawn 100 ahead of its origin.
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x + 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
                else
                {
                    fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x + 100;
                    SpawnPlayer(new Vector3(fixedXPos, 210, 0));
                }
            }
            else
            {
                // If the wreck lies behind every segment, the car respawns at the run's start
                // point.
                fixedXPos = (transform.position + Vector3.up * -3f).x;
                SpawnPlayer(transform.position + Vector3.up * -3f);
            }

            levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().animReverse();
            showHudCanvas = true;

            // Removes every live canister: only objects both tagged Fuel and named Fuel, the name
            // given at placement.
            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Fuel"))
            {
                if(go.name == "Fuel")
                {
                    Destroy(go);
                }
            }

            // Recreates each recorded canister at or ahead of the respawn x with its original
            // counter, parented to the newest segment.
            for(int j = 0; j < previousFuelPositions.Count; j++)
            {
                if(previousFuelPositions[j].x >= fixedXPos)
                {
                    GameObject fPI = (GameObject)Instantiate(PrefabManager.Instance.FuelPrefab, previousFuelPositions[j], Quaternion.identity);
                    fPI.transform.parent = generatedSegmentsObjects[4].transform;
                    fPI.name = "Fuel";
                    fPI.GetComponent<S_Ignition>().counter = j;
                }
            }
        }
    }

    /// <summary>
    /// Requests a rewarded ad for a continue. Removing each handler before adding
    /// ContinueVideoComplete leaves exactly one subscription however many times this runs. It also
    /// drops the coins-video and GUIManager handlers so a finished ad triggers only the continue.
    /// TurnOffMaster is undone by TurnOnMaster in both outcome handlers.
    /// </summary>
    public void ContinueVideo()
    {
        playClickSound();
        Hyperion.Ads.FinishedCallback -= CoinsVideoComplete;
        Hyperion.Ads.FinishedCallback -= ContinueVideoComplete;
        Hyperion.Ads.FinishedCallback -= GUIManager._instance.WatchVideoComplete;
        Hyperion.Ads.FinishedCallback += ContinueVideoComplete;
        Hyperion.Ads.FailedCallback -= CoinsVideoFailed;
        Hyperion.Ads.FailedCallback -= ContinueVideoFailed;
        Hyperion.Ads.FailedCallback += ContinueVideoFailed;
        Hyperion.Ads.TriggerRewardedAds();
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOffMaster();
    }

    /// <summary>
    /// Ad failure path: shows the no-internet notice and restores the audio mix; the run stays
    /// ended.
    /// </summary>
    public void ContinueVideoFailed()
    {
        GUIManager._instance.NoInternetNotification();
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOnMaster();
    }

    /// <summary>
    /// Ad reward: restores audio and performs the same respawn and canister rebuild as
    /// ContinueForGold, without charging gold.
    /// </summary>
    public void ContinueVideoComplete()
    {
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOnMaster();
        continueUsed = true;
        usedVideo = true;

        float oldPosition = player.transform.position.x;
        continueDistance = Mathf.FloorToInt(player.transform.position.x / 2);

        Destroy(player.gameObject);
        float fixedXPos = 0;

        if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x - 100)
        {
            if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].name == "TerrainSegment0(Clone)")
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x + 50;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
            else
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 1].transform.position.x - 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
        }
        else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x - 100)
        {
            if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].name == "TerrainSegment0(Clone)")
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x + 50;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
            else
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 2].transform.position.x - 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
        }
        else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x - 100)
        {
            if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].name == "TerrainSegment0(Clone)")
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x + 50;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
            else
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 3].transform.position.x - 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
        }
        else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x - 100)
        {
            if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].name == "TerrainSegment0(Clone)")
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x + 50;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
            else
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 4].transform.position.x - 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
        }
        else if (oldPosition > generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x - 100)
        {
            if (generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].name == "TerrainSegment0(Clone)")
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x + 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
            else
            {
                fixedXPos = generatedSegmentsObjects[generatedSegmentsObjects.Count - 5].transform.position.x + 100;
                SpawnPlayer(new Vector3(fixedXPos, 210, 0));
            }
        }
        else
        {
            fixedXPos = (transform.position + Vector3.up * -3f).x;
            SpawnPlayer(transform.position + Vector3.up * -3f);
        }

        levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().animReverse();
        showHudCanvas = true;

        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Fuel"))
        {
            if (go.name == "Fuel")
            {
                Destroy(go);
            }
        }

        for (int i = 0; i < previousFuelPositions.Count; i++)
        {
            if (previousFuelPositions[i].x >= fixedXPos)
            {
                GameObject fPI = (GameObject)Instantiate(PrefabManager.Instance.FuelPrefab, previousFuelPositions[i], Quaternion.identity);
                fPI.transform.parent = generatedSegmentsObjects[4].transform;
                fPI.name = "Fuel";
                fPI.GetComponent<S_Ignition>().counter = i;
            }
        }
    }

    /// <summary>
    /// Same subscription pattern as ContinueVideo, but the ad's finished event triggers
    /// CoinsVideoComplete.
    /// </summary>
    public void CoinsVideo()
    {
        playClickSound();
        Hyperion.Ads.FinishedCallback -= ContinueVideoComplete;
        Hyperion.Ads.FinishedCallback -= CoinsVideoComplete;
        Hyperion.Ads.FinishedCallback -= GUIManager._instance.WatchVideoComplete;
        Hyperion.Ads.FinishedCallback += CoinsVideoComplete;
        Hyperion.Ads.FailedCallback -= ContinueVideoFailed;
        Hyperion.Ads.FailedCallback -= CoinsVideoFailed;
        Hyperion.Ads.FailedCallback += CoinsVideoFailed;
        Hyperion.Ads.TriggerRewardedAds();
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOffMaster();
    }

    public void CoinsVideoFailed()
    {
        GUIManager._instance.NoInternetNotification();
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOnMaster();
    }

    /// <summary>
    /// Grants this run's collected coins a second time, marks the run as doubled for race_end, and
    /// leaves the stage through loadLevel("back").
    /// </summary>
    public void CoinsVideoComplete()
    {
        GUIManager._instance.audioMixer.GetComponent<MixLevels>().TurnOnMaster();
        DataManager.player.Gold += coinsCollected;
        DataManager.player.coinsEarned += coinsCollected;

        watchedVideoForCoins = true;
        loadLevel("back");
    }

    /// <summary>
    /// Quit from the pause menu. It stops the looping clips at children 18, 15 and 42, stops the
    /// car's fuel coroutine and marks the car dead. It reports a new best, then leaves with reason
    /// cancelled.
    /// </summary>
    public void QuitGame()
    {

        if (audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying)
        {
            audioSources.transform.GetChild(18).GetComponent<AudioSource>().Stop();
        }
        if (audioSources.transform.GetChild(15).GetComponent<AudioSource>().isPlaying)
        {
            audioSources.transform.GetChild(15).GetComponent<AudioSource>().Stop();
        }

        _instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Stop();

        player.StopDelayFuelCoroutine();

        StopRecording();
        player.alive = false;

        if (highScoreAchieved)
        {
            DataManager._instance.ReportScore(DataManager.player.SelectedStage, currentScore);
        }

        loadLevel("cancelled");
    }

    /// <summary>
    /// Leaves the stage for the menu. It sends race_end, then either the crash cause (for "back")
    /// or the given reason. It stops ambiance, hides the HUD and finished panel, flags
    /// backFromLevel, and starts the delayed teardown. Only the continue-video handlers are
    /// unsubscribed here.
    /// </summary>
    public void loadLevel(string reason)
    {
        if (reason == "back")
        {
            FileReportRaceEnd(happening);
        }
        else
        {
            FileReportRaceEnd(reason);
        }

        ambiance.transform.GetChild(DataManager.player.SelectedStage).GetComponent<AudioSource>().Stop();
        showHudCanvas = false;
        levelFinishedCanvas.transform.GetChild(0).GetComponent<Bounceback>().animReverse();
        pause = false;
        DataManager._instance.backFromLevel = true;
        playClickSound();
        StartCoroutine(DelayedLoad());

        if (_instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().isPlaying)
        {
            _instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Stop();
        }

        fuelAlert.SetActive(false);

        Hyperion.Ads.FinishedCallback -= ContinueVideoComplete;
        Hyperion.Ads.FailedCallback -= ContinueVideoFailed;
    }

    /// <summary>
    /// Holds transition true, starts the cover fade with a new loading text, and waits half a
    /// second of scaled time (the fade's full length at normal speed) before tearing down.
    /// </summary>
    IEnumerator DelayedLoad()
    {
        DataManager._instance.transition = true;
        fadeOut = true;
        DataManager.selectedLoadingText = Random.Range(0, PrefabManager.Instance.loadingTexts.Length);

        fadeImageImage.sprite = PrefabManager.Instance.loadingTexts[DataManager.selectedLoadingText];
        fuelText.transform.parent.GetComponent<Bounceback>().animReverse();
        yield return new WaitForSeconds(.5f);

        LoadForReal();
    }

    /// <summary>
    /// Saves lifetime stats, destroys the run's segments and car, and resets score and terrain
    /// counters. It restores the menu background and a camera at the origin with orthographic size
    /// 5, then hands control to GUIManager.StartAllOver. The saved progress updates match
    /// RespawnForReal.
    /// </summary>
    private void LoadForReal()
    {
        levelMusic.GetComponent<AudioSource>().Stop();
        flag.GetComponent<S_Flag>().MoveToStart();
        invisibleWall.transform.position = generatedSegmentsObjects[0].transform.position;
        DataManager.player.mileage += currentScore;

        for (int i = 0; i < 4; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.mileage;
        }

        for (int i = 14; i < 18; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.backFlips;
        }

        for (int i = 18; i < 22; i++)
        {
            DataManager.player.achievementsAmount[i] = DataManager.player.frontFlips;
        }
        DataManager.Save();

        // ScrollUp runs before the terrain is destroyed; SnapUp runs after StartAllOver.
        Camera.main.transform.GetChild(0).GetChild(0).GetComponent<S_VerticalParallax>().ScrollUp();

        foreach (GameObject go in generatedSegmentsObjects.ToArray())
        {
            Destroy(go);
        }

        Camera.main.GetComponent<CameraControl>().enabled = false;
        nextFuelDistance = new List<int>();
        generatedSegments = new List<int>();
        generatedSegmentsObjects = new List<GameObject>();
        Destroy(player.gameObject);
        currentScore = 0;
        distanceGenerated = 0;
        showHudCanvas = false;
        pause = false;
        fadeOut = false;
        Camera.main.transform.GetChild(0).gameObject.SetActive(true);
        Camera.main.transform.GetChild(DataManager.player.SelectedStage + 1).gameObject.SetActive(false);

        Camera.main.transform.position = new Vector3(0, 0, Camera.main.transform.position.z);
        Camera.main.orthographicSize = 5;

        GUIManager._instance.StartAllOver();
        Camera.main.transform.GetChild(0).GetChild(0).GetComponent<S_VerticalParallax>().SnapUp();
    }

    /// <summary>
    /// Resumes play: the pause panel stops taking input and Update raises Time.timeScale back to 1
    /// over about ten frames.
    /// </summary>
    public void startTime()
    {
        levelPauseCanvas.GetComponent<CanvasGroup>().interactable = false;
        levelPauseCanvas.GetComponent<CanvasGroup>().blocksRaycasts = false;
        pause = false;
        achievementNotificationCanvas.GetComponent<CanvasGroup>().alpha = 1;
        levelReachedNotification.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// Pauses only while the car is alive and no transition is running. Update then lowers
    /// Time.timeScale toward 0 and fades the pause panel in.
    /// </summary>
    public void stopTime()
    {
        if (!DataManager._instance.transition && player.alive)
        {
            levelPauseCanvas.GetComponent<CanvasGroup>().interactable = true;
            levelPauseCanvas.GetComponent<CanvasGroup>().blocksRaycasts = true;
            pause = true;
            achievementNotificationCanvas.GetComponent<CanvasGroup>().alpha = 0f;
            levelReachedNotification.GetComponent<CanvasGroup>().alpha = 0f;
        }
    }

    /// <summary>
    /// When the app regains focus during a live run (the car exists and the finished panel is not
    /// shown), it pauses at once with timeScale 0 and a fully visible pause panel rather than
    /// ramping down.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && player != null && !levelFinishedCanvas.activeSelf)
        {
            paused = focusStatus;
            pause = true;
            levelPauseCanvas.GetComponent<CanvasGroup>().interactable = true;
            levelPauseCanvas.GetComponent<CanvasGroup>().blocksRaycasts = true;
            levelPauseCanvas.GetComponent<CanvasGroup>().alpha = 1;
            Time.timeScale = 0f;
            achievementNotificationCanvas.GetComponent<CanvasGroup>().alpha = 0;
        }
    }

    /// <summary>
    /// Refills animate upward at 2 per second of scaled time, clamped to 1, while drops show
    /// immediately. The low-fuel alert follows the real value, at 0.2 or below. The bar scales with
    /// the shown fraction, its alpha runs from 0.2 at empty to 1 at full, and the arrow moves from
    /// x 38.4 to 120.9.
    /// </summary>
    public void setFuel(float value)
    {
        if (value > fuelValue)
        {
            fuelValue = Mathf.Clamp01(fuelValue + Time.deltaTime * 2f);
        }
        else
        {
            fuelValue = value;
        }

        if (value > .2f)
        {
            fuelAlert.SetActive(false);
            fuelIcon.GetComponent<Animator>().SetBool("FuelLow", false);
        }
        else
        {
            fuelAlert.SetActive(true);
            fuelIcon.GetComponent<Animator>().SetBool("FuelLow", true);
        }

        fuelMeter.transform.localScale = new Vector3(fuelValue, 1f, 1f);
        fuelMeter.GetComponent<Image>().color = new Color(1f, 1f, 1f, .2f + .8f*fuelValue);
        fuelMeterArrows.transform.localPosition = new Vector3(38.4f + 82.5f * Mathf.Clamp01(fuelValue), -11.5f);
    }

    /// <summary>
    /// A value of 0 rotates the needle to +100 degrees and 1 to -100; 0.25 gives t 0.75, which is
    /// 50 degrees.
    /// </summary>
    public void setRPM(float value)
    {
        rpmMeter.transform.localRotation = Quaternion.Euler(Vector3.Lerp(new Vector3(0f, 0f, -100f),
            new Vector3(0f, 0f, 100f), 1f - value));
    }

    /// <summary>
    /// The bar scales with the clamped value and the arrows slide from x -123.9 at 0 to 0 at 1: a
    /// value of 0.5 puts them at -61.95.
    /// </summary>
    public void setSpeed(float value)
    {
        speedMeter.transform.localScale = new Vector3(Mathf.Clamp01(value), 1f, 1f);
        speedMeterArrows.transform.localPosition = new Vector3(-123.9f * Mathf.Clamp01(1f - value), 12.7f);
    }

    /// <summary>
    /// A negative value reverses or brakes and shows the left pedal pressed; zero or positive
    /// releases it.
    /// </summary>
    public void SetBackwardAxis(int val)
    {
        player.SetBackwardAxis(val);
        if (val < 0)
        {
            leftPedalImage.SetBool("Pressed", true);
        }
        else
        {
            leftPedalImage.SetBool("Pressed", false);
        }
    }

    /// <summary>
    /// A positive value accelerates and shows the right pedal pressed.
    /// </summary>
    public void SetForwardAxis(int val)
    {
        player.SetForwardAxis(val);
        if (val > 0)
        {
            rightPedalImage.SetBool("Pressed", true);
        }
        else
        {
            rightPedalImage.SetBool("Pressed", false);
        }
    }

    /// <summary>
    /// Per-frame driver, idle until a car exists. It animates meters, the HUD, pause, fade and
    /// bonus popup. It appends terrain as the score grows and, while the car is alive, updates
    /// score, bests, flag, coins, canisters, levels and the fuel countdown. Most UI steps are fixed
    /// per frame, while the fades use scaled deltaTime.
    /// </summary>
    void Update()
    {
        if (player != null)
        {
            arrowOffset -= Time.deltaTime / 3f;
            if (arrowOffset < 0)
            {
                arrowOffset += 1;
            }
            speedArrows.SetFloat("_ParallaxOffset", arrowOffset);
            fuelArrows.SetFloat("_ParallaxOffset", 1 - arrowOffset);

            if (showHudCanvas)
            {
                hudCanvasGroup.interactable = true;
                hudCanvasGroup.blocksRaycasts = true;
                // HUD alpha is capped by Time.timeScale, so the HUD stays hidden while the game is
                // paused.
                hudCanvasGroup.alpha = Mathf.Min(Mathf.Clamp01(hudCanvasGroup.alpha + .07f), Time.timeScale);
            }
            else
            {
                hudCanvasGroup.alpha = Mathf.Clamp01(hudCanvasGroup.alpha - .07f);
            }
            if (hudCanvasGroup.alpha <= 0)
            {
                hudCanvasGroup.interactable = false;
                hudCanvasGroup.blocksRaycasts = false;
            }

            // Time scale moves by 0.1 per frame, about ten frames from paused to full speed. When
            // paused, it only drops while the car is alive, so an ended run keeps its speed.
            if (!pause)
            {
                Time.timeScale = Mathf.Clamp01(Time.timeScale + .1f);
                pauseCanvasGroup.alpha = 1f - Time.timeScale;
            }
            else
            {
                if (player.alive)
                {
                    pauseCanvasGroup.alpha = 1f - Time.timeScale;
                    Time.timeScale = Mathf.Clamp01(Time.timeScale - .1f);
                }
            }

            // fade moves by 2 per second. The backdrop alpha is fade * 2 and reaches 1 halfway;
            // the loading text alpha is fade * 2 - 1 and appears only in the second half. At fade
            // 0.75 the backdrop is solid and the text half visible.
            if (fadeOut)
            {
                if (fade < 1f)
                {
                    fade += Time.deltaTime * 2f;
                    if (fade >= 1)
                    {
                        fade = 1;
                    }
                    fadeImageParent.color = new Color(1f, 1f, 1f, Mathf.Clamp01(fade * 2));
                    fadeImageImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(fade * 2 - 1f));
                }
            }
            else
            {
                if (fade > 0f)
                {
                    fade -= Time.deltaTime * 2f;
                    if (fade <= 0)
                    {
                        fade = 0;
                    }
                    fadeImageParent.color = new Color(1f, 1f, 1f, Mathf.Clamp01(fade * 2));
                    fadeImageImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(fade * 2 - 1f));
                }
            }

            // While showing, the popup fades in and slides down toward startNotificationLoc.y - 16
            // * rows. With two bonus rows the target is 32 below the start.
            if (showLevelNotification)
            {
                if (notificationLevelFade < 1f)
                {
                    notificationLevelFade += Time.deltaTime * 2f;

                    if (notificationLevelFade >= 1)
                    {
                        notificationLevelFade = 1;
                    }
                    // Count + 1 covers the total row at index 0 plus one row per bonus; each row's
                    // label takes its amount's colour and rising alpha.
                    for (int i = 0; i < notificationsAmount.Count + 1; i++)
                    {
                        if (levelNotificationAmounts[i].GetComponent<Text>().color.a < 1f)
                        {
                            Color tempColor = levelNotificationAmounts[i].GetComponent<Text>().color;
                            levelNotificationAmounts[i].GetComponent<Text>().color = new Color(tempColor.r, tempColor.g, tempColor.b, Mathf.Clamp01(tempColor.a + Time.deltaTime * 2f));
                            levelNotificationTexts[i].GetComponent<Text>().color = new Color(tempColor.r, tempColor.g, tempColor.b, Mathf.Clamp01(tempColor.a + Time.deltaTime * 2f));
                        }
                    }
                    levelNotificationCanvas.GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(levelNotificationCanvas.GetComponent<CanvasGroup>().alpha + Time.deltaTime * 2f);
                    levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                        levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition.x,
                        Mathf.Lerp(levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition.y,
                        startNotificationLoc.y - 16 * notificationsAmount.Count, notificationLevelFade));
                }
            }
            else
            {
                // While hiding, the popup alpha follows notificationLevelFade down and x eases
                // back to the start while y keeps its value.
                if (notificationLevelFade > 0f)
                {
                    notificationLevelFade -= Time.deltaTime * 2f;

                    if (notificationLevelFade <= 0)
                    {
                        notificationLevelFade = 0;
                    }
                    levelNotificationCanvas.GetComponent<CanvasGroup>().alpha = notificationLevelFade;
                    levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(
                        new Vector2(startNotificationLoc.x, levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition.y),
                        levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition, notificationLevelFade);
                }
            }

            RPMvalue = Mathf.Lerp(RPMvalue, 0f, Time.deltaTime);

            // Keeps the newest segment ahead of the car. With distanceGenerated 0 the check passes
            // at score 0 and appends the segment at 200; the next append waits for score 100, the
            // one after for 200, and so on.
            if (distanceGenerated - 1 < currentScore / 100)
            {
                GenerateTerrainRight();
            }

            if (player.alive)
            {
                // A new maximum x triggers every score-driven check below; standing still or
                // rolling back changes nothing.
                if (currentScore < ((int)player.transform.position.x - (int)transform.position.x) / 2)
                {

                    currentScore = ((int)player.transform.position.x - (int)transform.position.x) / 2;

                    // Mileage achievements 0 to 3 compare the saved lifetime mileage plus this
                    // run's distance, so they can unlock mid-run before mileage is saved.
                    for (int i = 0; i < 4; i++)
                    {
                        if (!DataManager.player.achievementsUnlocked[i] && (currentScore + DataManager.player.mileage) >= DataManager._instance.achievementsMaxAmount[i])
                        {
                            DataManager.player.achievementsUnlocked[i] = true;
                            achievementNotification(i);

                        }
                    }

                    // Drops the flag at the previous best (world x = best * 2 + origin) once the
                    // car is within 30 of it.
                    if (!flagPlaced && previousBest > 30 && currentScore > previousBest - 30)
                    {
                        flag.GetComponent<S_Flag>().Reset(previousBest * 2 + transform.position.x);
                        flagPlaced = true;
                    }

                    // The stage best is written into the save data on every improvement, so any
                    // later save keeps it.
                    if (currentScore > previousBest)
                    {
                        highScoreAchieved = true;
                        previousBest = currentScore;
                        DataManager.player.GetStageData(DataManager.player.SelectedStage).Distance = previousBest;

                        if (!flagRisen)
                        {
                            flag.GetComponent<S_Flag>().RiseFlag();
                            flagRisen = true;
                        }
                    }

                    if (currentScore > previousVehicleBest)
                    {
                        previousVehicleBest = currentScore;
                        DataManager.player.GetStageData(DataManager.player.SelectedStage).vehiclesBest[DataManager.player.SelectedCar] = currentScore;
                    }

                    // Ground coins are placed 30 score units ahead, one step per frame, every
                    // coinIncrementDistance. The step advances even when no coin is placed.
                    if (currentScore >= coinStartDistance - 30)
                    {
                        if (coinSpawnLock)
                        {
                            // Skips the coin when its distance falls within 30 after the pending
                            // canister point, where canister coins will go.
                            if (coinStartDistance < currentFuelPositionSpawn ||
                            coinStartDistance > currentFuelPositionSpawn + 30)
                            {
                                RaycastHit2D hit1;
                                Vector2 pos7 = Vector2.zero;

                                if ((hit1 = Physics2D.Raycast(new Vector2(coinStartDistance * 2f, 300f), Vector2.down,
                                     600,
                                     mask)))
                                {
                                    pos7 = hit1.point + Vector2.up * (2f + topOffset);

                                    // Coin value rises with world x: 25 below 400, 100 below 1200,
                                    // and 500 beyond; for example a hit at x 900 gives 100.
                                    CreateCoin(pos7.x < 400f ? 25 : pos7.x < 800f ? 100 : pos7.x < 1200f ? 100 : pos7.x < 1600f ? 500 : pos7.x < 2000f ? 500 : 500,
                                    pos7);
                                }
                            }
                        }
                        else
                        { 
                            coinSpawnLock = true;
                        }

                        coinStartDistance += coinIncrementDistance;
                    }

                    // A canister is placed 30 score units before its scheduled point plus the
                    // table offset. Example with startFuelDistance 100 on stage 0 (offset 10): it
                    // is placed at score 80 with the ray at x 220.
                    if (currentScore >= currentFuelPositionSpawn - 30 + cannisterOffset)
                    {
                        coinSpawnLock = false;
                        CreateCanister();
                    }

                    // A run can gain several levels only one per frame, since the next threshold
                    // is recomputed from the new level each time.
                    if (currentScore > nextLevelBonus)
                    {
                        newLevelReached = true;
                        currentLevelScore++;
                        nextLevelBonus = levelStartDistance + levelIncrementDistance * (int)Mathf.Floor(Mathf.Pow(currentLevelScore, 1.65f));
                        DataManager.player.GetStageData(DataManager.player.SelectedStage).Level = currentLevelScore;
                        // Level reward in coins: at new level 3 it is (5000 + 7500) / 10 = 1250,
                        // and at level 2 it is 500.
                        int gold = (5000 + 7500 * (currentLevelScore - 2)) / 10;
                        showLevelReachedNotification(gold);
                        AddCoin(gold);
                        totalLevelBonusCoins += gold;
                        showLevelNotificationLevelBonus(gold);
                        player.CelebrateAnimation();
                        // A bonus effect is spawned 3 units behind the car on z and parented to it
                        // so it follows the car.
                        GameObject levelBonus = (GameObject)Instantiate(PrefabManager.Instance.CoinLevelBonus,
                            player.transform.position + new Vector3(0, 0, 3f), Quaternion.identity);
                        levelBonus.transform.parent = player.transform;
                    }

                    distancesText.GetComponent<Text>().text = currentScore.ToString() + " / " +
                                                              nextLevelBonus.ToString() + " / " +
                                                              previousBest.ToString();
                }

                // Counts down the score distance to the oldest unreached canister, measured from
                // 5.5 units ahead of the car. Example: canister at 110 with the car at x 200 from
                // origin 0 gives 110 - 205 / 2 = 8. At 0 or less the entry is dropped, the fuel
                // panel hides and child 33 plays.
                if (nextFuelDistance.Count > 0)
                {
                    if (nextFuelDistance[0] - ((int)(player.transform.position.x + 5.5f) - (int)transform.position.x) / 2 > 0)
                    {
                        fuelText.GetComponent<Text>().text = (nextFuelDistance[0] - ((int)(player.transform.position.x + 5.5f) - (int)transform.position.x) / 2).ToString();
                    }
                    else
                    {
                        nextFuelDistance.RemoveAt(0);
                        fuelText.GetComponent<Text>().text = string.Empty;
                        fuelText.transform.parent.GetComponent<Bounceback>().animReverse();
                        audioSources.transform.GetChild(33).GetComponent<AudioSource>().Play();
                    }
                }
                else
                {
                    fuelText.GetComponent<Text>().text = string.Empty;
                }

            }
            else
            {
                // Once the car is dead, the low-fuel alert and the looping clip at child 42 are
                // shut off every frame.
                if (_instance.fuelAlert.activeSelf)
                {
                    _instance.fuelAlert.SetActive(false);
                }
                if (_instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().isPlaying)
                {
                    _instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Stop();
                }
            }
        }
    }

    /// <summary>
    /// Drops the oldest segment and appends a new one 200 further right, so exactly five stay live.
    /// The new pick avoids the four remaining indices for up to six tries; after that the last pick
    /// is kept even if it repeats.
    /// </summary>
    private void GenerateTerrainRight()
    {
        distanceGenerated += 1;

        generatedSegments.RemoveAt(0);
        Destroy(generatedSegmentsObjects[0]);
        generatedSegmentsObjects.RemoveAt(0);
        // The invisible wall always sits at the oldest live segment.
        invisibleWall.transform.position = generatedSegmentsObjects[0].transform.position;
        int rand = -1;
        int counter = 0;
        while (rand == -1 || generatedSegments.Contains(rand))
        {
            counter++;
            // The allowed index window moves up with distance: for 12 prefabs and
            // distanceGenerated 4, the minimum is 1 + clamp(2, 0, 5) = 3 and the exclusive maximum
            // is clamp(11, 1, 8) = 8, so indices 3 to 7.
            rand = Random.Range(1 + Mathf.Clamp(distanceGenerated / 2, 0, terrainSegments.Length - 7),
                                        Mathf.Clamp(terrainSegments.Length - 1, 1, distanceGenerated / 2 + 6));
            if(counter > 5)
            {
                break;
            }
        }
            generatedSegments.Add(rand);
            generatedSegmentsObjects.Add((GameObject)Instantiate(terrainSegments[generatedSegments.ToArray()[4]],
                new Vector3(transform.position.x + distanceGenerated * 200, transform.position.y - 10, 0f),
                Quaternion.identity));
    }

    /// <summary>
    /// Places one canister and eight coins around the scheduled point. Each position comes from a
    /// downward ray at 3-unit steps past (spawn + offset) * 2, lifted by 2 + topOffset. When a
    /// later ray misses, that coin uses the previous point shifted right instead. The schedule then
    /// advances and the next table offset is loaded.
    /// </summary>
    private void CreateCanister()
    {
        RaycastHit2D hit;
        if ((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
        {
            // If the first ray misses, nothing is placed and the point moves 20 further, to be
            // tried again in a later frame.
            Vector2 pos1 = hit.point + Vector2.up * (2f + topOffset);
            Vector2 pos2 = pos1 + Vector2.right * 3;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 3 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos2 = hit.point + Vector2.up * (2f + topOffset);
            }
            Vector2 pos3 = pos2 + Vector2.right * 6;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 6 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos3 = hit.point + Vector2.up * (2f + topOffset);
            }
            Vector2 pos4 = pos3 + Vector2.right * 9;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 9 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos4 = hit.point + Vector2.up * (2f + topOffset);
            }
            Vector2 pos5 = pos4 + Vector2.right * 12;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 12 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos5 = hit.point + Vector2.up * (2f + topOffset);
            }
            Vector2 pos6 = pos5 + Vector2.right * 15;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 15 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos6 = hit.point + Vector2.up * (2f + topOffset);
            }
            Vector2 pos8 = pos6 + Vector2.right * 18;
            if((hit = Physics2D.Raycast(new Vector2(currentFuelPositionSpawn * 2 + 18 + cannisterOffset * 2, 300f), Vector2.down, 600,
            mask)))
            {
                pos8 = hit.point + Vector2.up * (2f + topOffset);
            }

            // Stores the canister's score distance for the HUD countdown: a hit at x 221.7 is
            // stored as 221 / 2 = 110.
            nextFuelDistance.Add((int)pos1.x / 2);

            fuelText.transform.parent.GetComponent<Bounceback>().animStart();
            audioSources.transform.GetChild(32).GetComponent<AudioSource>().Play();

            // The canister gets the next counter and its position is recorded, keeping
            // previousFuelPositions and the counters aligned for continues. It is parented to the
            // newest segment.
            GameObject fPI = (GameObject)Instantiate(PrefabManager.Instance.FuelPrefab,
                pos1, Quaternion.identity);
            previousFuelPositions.Add(pos1);
            fPI.transform.parent = generatedSegmentsObjects[4].transform;
            fPI.GetComponent<S_Ignition>().counter = fuelCount;
            fuelCount++;
            fPI.name = "Fuel";

            // The eight coin values follow world-x tiers like the ground coins, with smaller
            // values stacked 2 units above pos2 and pos3.
            CreateCoin(pos1.x < 400f ? 25 : pos1.x < 800f ? 100 : pos1.x < 1200f ? 100 : pos1.x < 1600f ? 500 : pos1.x < 2000f ? 500 : 500,
                pos2);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 5 : pos1.x < 1200f ? 25 : pos1.x < 1600f ? 25 : pos1.x < 2000f ? 100 : 100,
                pos2 + Vector2.up * 2f);

            CreateCoin(pos1.x < 400f ? 25 : pos1.x < 800f ? 100 : pos1.x < 1200f ? 100 : pos1.x < 1600f ? 100 : pos1.x < 2000f ? 500 : 500,
                pos3);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 5 : pos1.x < 1200f ? 25 : pos1.x < 1600f ? 25 : pos1.x < 2000f ? 100 : 100,
                pos3 + Vector2.up * 2f);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 25 : pos1.x < 1200f ? 100 : pos1.x < 1600f ? 100 : pos1.x < 2000f ? 25 : 100,
                pos4);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 5 : pos1.x < 1200f ? 25 : pos1.x < 1600f ? 25 : pos1.x < 2000f ? 25 : 100,
                pos5);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 5 : pos1.x < 1200f ? 5 : pos1.x < 1600f ? 5 : pos1.x < 2000f ? 25 : 25,
                pos6);

            CreateCoin(pos1.x < 400f ? 5 : pos1.x < 800f ? 5 : pos1.x < 1200f ? 5 : pos1.x < 1600f ? 5 : pos1.x < 2000f ? 5 : 25,
                pos8);

            // Canister spacing grows 2% per canister, truncated: 100 becomes 102, then 104, then
            // 106.
            startFuelDistance = (int)(startFuelDistance * 1.02f);
            currentFuelPositionSpawn += startFuelDistance;
        }
        else
        {
            currentFuelPositionSpawn += 20f;
        }

        // The offset advances whether or not the ray hit.
        cannisterOffset = 0;
        if (cannisterOffsets.Length > DataManager.player.SelectedStage && currentCannisterOffset < cannisterOffsets[DataManager.player.SelectedStage].Length)
        {
            cannisterOffset = cannisterOffsets[DataManager.player.SelectedStage][currentCannisterOffset];
            currentCannisterOffset++;
        }
    }

    /// <summary>
    /// Spawns a coin with its value and parents it to the newest segment, so it is destroyed when
    /// that segment is.
    /// </summary>
    private void CreateCoin(int value, Vector2 position)
    {
        GameObject tempGO = (GameObject)Instantiate(PrefabManager.Instance.CoinPrefab,
            position, Quaternion.identity);
        tempGO.GetComponent<S_Coin>().value = value;
        tempGO.transform.parent = generatedSegmentsObjects[4].transform;
    }

    /// <summary>
    /// Credits coins only while the car is alive. It updates gold, the coin meter, this run's total
    /// and lifetime earnings, then checks the coin achievements 10 to 13.
    /// </summary>
    public void AddCoin(int amount)
    {
        if (player.alive)
        {
            PlayCoinSound();
            DataManager.player.Gold += amount;
            coinMeter.GetComponent<UnityEngine.UI.Text>().text = DataManager.player.Gold.ToString();
            coinsCollected += amount;
            DataManager.player.coinsEarned += amount;

            for (int i = 10; i < 14; i++)
            {
                DataManager.player.achievementsAmount[i] = DataManager.player.coinsEarned;

                if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
                {
                    DataManager.player.achievementsUnlocked[i] = true;
                    achievementNotification(i);
                }
            }
        }
    }

    /// <summary>
    /// Ground pickups are tallied separately for race_end before being credited.
    /// </summary>
    public void AddCoinGround(int amount)
    {
        if (player.alive)
        {
            totalGroundCoins += amount;
            AddCoin(amount);
        }
    }

    /// <summary>
    /// Rotates a vector counter-clockwise by the given degrees: (1, 0) by 90 gives (0, 1) within
    /// float rounding.
    /// </summary>
    public static Vector2 Rotate(Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);

        return v;
    }

    /// <summary>
    /// Counts the unlock for the end-panel medal, reports it to DataManager and plays child 4. The
    /// in-game popup is shown only when Social.localUser is not authenticated.
    /// </summary>
    public void achievementNotification(int i)
    {
        achievementsUnlocked++;

        if (!Social.localUser.authenticated)
        {
            achievementNotificationCanvas.transform.GetChild(0).GetComponent<Bounceback>().animStart();
            achievementNotificationCanvas.transform.GetChild(0).GetChild(0).GetComponent<S_AchievementGlow>().animStart();
            achievementNotificationCanvas.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = DataManager._instance.achievementTitle[i];
            achievementNotificationCanvas.transform.GetChild(0).GetChild(3).GetComponent<Bounceback>().animStart();
            achievementNotificationCanvas.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().sprite =
                                achievementImages[i];

            // Restarting by name resets the 2.5-second hide timer on each new unlock.
            StopCoroutine("notificationGlow");
            StartCoroutine("notificationGlow");
        }

        audioSources.transform.GetChild(4).GetComponent<AudioSource>().Play();
        DataManager._instance.ReportAchievement(i);
    }

    IEnumerator notificationGlow()
    {
        yield return new WaitForSeconds(2.5f);
        achievementNotificationCanvas.transform.GetChild(0).GetComponent<Bounceback>().animReverse();
        achievementNotificationCanvas.transform.GetChild(0).GetChild(3).GetComponent<Bounceback>().animReverse();
    }

    /// <summary>
    /// Adds a 350 front-flip bonus, merging into the existing row if one is showing. It counts the
    /// flip for this run and lifetime and checks achievements 18 to 21, then refreshes the popup.
    /// The bonus sound plays only for a new row and only when children 8, 7 and 4 are all silent.
    /// </summary>
    public void showLevelNotificationFrontFlip()
    {
        if (notificationsType.Contains(0))
        {
            int index = notificationsType.IndexOf(0);
            notificationsAmount[index] += 350;
            frontFlips++;
            DataManager.player.frontFlips++;

            for (int i = 18; i < 22; i++)
            {
                DataManager.player.achievementsAmount[i] = DataManager.player.frontFlips;

                if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
                {
                    DataManager.player.achievementsUnlocked[i] = true;
                    achievementNotification(i);
                }
            }
        }
        else
        {
            notificationsType.Add(0);
            if (!audioSources.transform.GetChild(8).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(7).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(4).GetComponent<AudioSource>().isPlaying)
            {
                audioSources.transform.GetChild(8).GetComponent<AudioSource>().Play();
            }
            notificationsAmount.Add(350);
            frontFlips++;
            DataManager.player.frontFlips++;

            for (int i = 18; i < 22; i++)
            {
                DataManager.player.achievementsAmount[i] = DataManager.player.frontFlips;

                if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
                {
                    DataManager.player.achievementsUnlocked[i] = true;
                    achievementNotification(i);
                }
            }
        }

        displayNotifications();
    }

    /// <summary>
    /// Mirror of the front flip for back flips: 350 per flip, type 1, and achievements 14 to 17.
    /// </summary>
    public void showLevelNotificationBackFlip()
    {
        if (notificationsType.Contains(1))
        {
            int index = notificationsType.IndexOf(1);
            notificationsAmount[index] += 350;
            backFlips++;
            DataManager.player.backFlips++;

            for (int i = 14; i < 18; i++)
            {
                DataManager.player.achievementsAmount[i] = DataManager.player.backFlips;

                if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
                {
                    DataManager.player.achievementsUnlocked[i] = true;
                    achievementNotification(i);
                }
            }
        }
        else
        {
            notificationsType.Add(1);
            if (!audioSources.transform.GetChild(8).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(7).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(4).GetComponent<AudioSource>().isPlaying)
            {
                audioSources.transform.GetChild(8).GetComponent<AudioSource>().Play();
            }
            notificationsAmount.Add(350);
            backFlips++;
            DataManager.player.backFlips++;

            for (int i = 14; i < 18; i++)
            {
                DataManager.player.achievementsAmount[i] = DataManager.player.backFlips;

                if (!DataManager.player.achievementsUnlocked[i] && DataManager.player.achievementsAmount[i] >= DataManager._instance.achievementsMaxAmount[i])
                {
                    DataManager.player.achievementsUnlocked[i] = true;
                    achievementNotification(i);
                }
            }
        }

        displayNotifications();
    }

    /// <summary>
    /// Adds air time of the given amount to its row and to the run's airTime total; no achievements
    /// depend on it here.
    /// </summary>
    public void showLevelNotificationAirTime(int amount)
    {
        if (notificationsType.Contains(2))
        {
            int index = notificationsType.IndexOf(2);
            notificationsAmount[index] += amount;
            airTime += amount;
        }
        else
        {
            notificationsType.Add(2);
            if (!audioSources.transform.GetChild(8).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(7).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(4).GetComponent<AudioSource>().isPlaying)
            {
                audioSources.transform.GetChild(8).GetComponent<AudioSource>().Play();
            }
            notificationsAmount.Add(amount);
            airTime += amount;
        }

        displayNotifications();
    }

    /// <summary>
    /// Level bonus row. For a new row it plays child 7, provided child 7 and child 4 are silent.
    /// </summary>
    public void showLevelNotificationLevelBonus(int amount)
    {
        if (notificationsType.Contains(3))
        {
            int index = notificationsType.IndexOf(3);
            notificationsAmount[index] += amount;
        }
        else
        {
            notificationsType.Add(3);
            if (!audioSources.transform.GetChild(7).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(4).GetComponent<AudioSource>().isPlaying)
            {
                audioSources.transform.GetChild(7).GetComponent<AudioSource>().Play();
            }
            notificationsAmount.Add(amount);
        }

        displayNotifications();
    }

    /// <summary>
    /// Adds a fixed 500 under the label Last drop, merging repeats into one row.
    /// </summary>
    public void showLevelNotificationLastResort()
    {
        if (notificationsType.Contains(4))
        {
            int index = notificationsType.IndexOf(4);
            notificationsAmount[index] += 500;
        }
        else
        {
            notificationsType.Add(4);
            if (!audioSources.transform.GetChild(8).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(7).GetComponent<AudioSource>().isPlaying &&
                !audioSources.transform.GetChild(4).GetComponent<AudioSource>().isPlaying)
            {
                audioSources.transform.GetChild(8).GetComponent<AudioSource>().Play();
            }
            notificationsAmount.Add(500);
        }

        displayNotifications();
    }

    /// <summary>
    /// Rewrites the popup rows from the lists, sums them into the total row, shows the popup and
    /// restarts the 3-second hide timer. Rows use index i + 1 because slot 0 holds the total.
    /// </summary>
    private void displayNotifications()
    {
        // Only when fully hidden does it snap back to the start position and make all six rows
        // transparent, so fresh rows fade in. A popup already on screen keeps its row alpha.
        if (notificationLevelFade == 0f)
        {
            levelNotificationCanvas.GetComponent<RectTransform>().anchoredPosition = startNotificationLoc;
            Color tempColor = levelNotificationAmounts[notificationsAmount.Count].GetComponent<Text>().color;

            for (int i = 0; i < 6; i++)
            {
                levelNotificationAmounts[i].GetComponent<Text>().color = new Color(tempColor.r, tempColor.g, tempColor.b, 0f);
                levelNotificationTexts[i].GetComponent<Text>().color = new Color(tempColor.r, tempColor.g, tempColor.b, 0f);
            }
        }

        showLevelNotification = true;
        // Resetting the fade restarts the slide toward the new row count even while the popup is
        // visible.
        notificationLevelFade = 0;

        int totalNotificationAmount = 0;

        for (int i = 0; i < notificationsType.Count; i++)
        {
            switch (notificationsType[i])
            {
                case 0:
                    levelNotificationTexts[i + 1].GetComponent<Text>().text = "Front flip";
                    break;
                case 1:
                    levelNotificationTexts[i + 1].GetComponent<Text>().text = "Back flip";
                    break;
                case 2:
                    levelNotificationTexts[i + 1].GetComponent<Text>().text = "Air time";
                    break;
                case 3:
                    levelNotificationTexts[i + 1].GetComponent<Text>().text = "Level bonus";
                    break;
                case 4:
                    levelNotificationTexts[i + 1].GetComponent<Text>().text = "Last drop";
                    break;
                default:
                    break;
            }

            totalNotificationAmount += notificationsAmount[i];
            levelNotificationAmounts[i + 1].GetComponent<Text>().text = "+" + notificationsAmount[i];
        }

        levelNotificationAmounts[0].GetComponent<Text>().text = "+" + totalNotificationAmount;

        StopCoroutine("hideNotifications");
        StartCoroutine("hideNotifications", 3f);
    }

    /// <summary>
    /// Hides the popup after the given seconds, then clears the bonus lists half a second later,
    /// once the fade-out is done. A new bonus restarts the whole timer.
    /// </summary>
    IEnumerator hideNotifications(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        showLevelNotification = false;

        yield return new WaitForSeconds(.5f);
        notificationsType = new List<int>();
        notificationsAmount = new List<int>();
    }

    public void DeleteSavedGame()
    {
        DataManager.DeleteSavedGame();
    }

    /// <summary>
    /// Shows the level-up banner with the level just saved, the distance needed for the following
    /// level (same formula as nextLevelBonus) and the coin reward. It then hides it after 3.5
    /// seconds plus a 1-second exit.
    /// </summary>
    private void showLevelReachedNotification(int gold)
    {
        levelReachedNotification.SetActive(true);
        levelReachedNotification.GetComponent<Bounceback>().animRestart();
        levelReachedNotification.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = "Level " +
                                    DataManager.player.Levels[DataManager.player.SelectedStage].Level;

        levelReachedNotification.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text  =
                                    "Reach " + 
                                    (levelStartDistance + levelIncrementDistance *
                                                                            (Mathf.Floor(Mathf.Pow(
                                        DataManager.player.Levels[DataManager.player.SelectedStage].Level, 1.65f)))) + "m";

        levelReachedNotification.transform.GetChild(1).transform.GetChild(1).GetComponent<Text>().text =
                                    "+" + gold;

        levelReachedNotification.transform.GetChild(0).GetComponent<S_AchievementGlow>().animStart();
        levelReachedNotification.transform.GetChild(1).GetComponent<Bounceback>().animRestart();

        StopCoroutine("hideLevelReachedNotification");
        StartCoroutine("hideLevelReachedNotification");
    }

    /// <summary>
    /// The banner is deactivated only after its exit animation has had a second to play.
    /// </summary>
    IEnumerator hideLevelReachedNotification()
    {
        yield return new WaitForSeconds(3.5f);
        levelReachedNotification.GetComponent<Bounceback>().animReverse();
        levelReachedNotification.transform.GetChild(1).GetComponent<Bounceback>().animReverse();
        yield return new WaitForSeconds(1f);
        levelReachedNotification.SetActive(false);
    }

    public bool Pause
    {
        get { return pause; }
        set { pause = value; }
    }

    public void playClickSound()
    {
        audioSources.transform.GetChild(14).GetComponent<AudioSource>().Play();
    }

    public SimpleControlVehicle Player
    {
        get { return player; }
        set { player = value; }
    }

    /// <summary>
    /// Sends race_end with the car, stage, upgrade levels, trick and coin totals, distance,
    /// duration, continue and video usage. total_coins_rewarded doubles coinsCollected when the
    /// coins video was watched. Optional keys are added after the base set.
    /// </summary>
    public void FileReportRaceEnd(string reason)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar] },
            { "stage_name", DataManager._instance.stageTitle[DataManager.player.SelectedStage] },
            { upgradeLevelKeys[0], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][0] },
            { upgradeLevelKeys[1], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][1] },
            { upgradeLevelKeys[2], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][2] },
            { upgradeLevelKeys[3], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][3] },
            { "car_recently_upgraded", GUIManager._instance.recentlyUpgraded },
            { "was_upgrade_possible_before", upgradePossible },
            { "current_level_max", DataManager.player.Levels[DataManager.player.SelectedStage].Distance },
            { "air_time_counter", player.totalAirTimeBonuses },
            { "air_time_coins", player.totalAirTimeBonuseCoins },
            { "frontflip_counter", player.totalFrontFlips },
            { "frontflip_coins", player.totalFrontFlipCoins },
            { "backflip_counter", player.totalBackFlips },
            { "backflip_coins", player.totalBackFlipCoins },
            { "ground_coins_collected", totalGroundCoins },
            { "level_bonus_coins_collected", totalLevelBonusCoins },
            { "total_coins_collected", coinsCollected },
            { "distance_travelled", currentScore },
            { "has_max_improved", highScoreAchieved },
            { "old_level_max", oldLevelMax },
            { "reason", reason },
            { "duration", Mathf.FloorToInt(Time.time - startGameplayTime) },
            { "current_coins", DataManager.player.Gold },
            { "double_coins_used", watchedVideoForCoins },
            { "total_coins_rewarded", watchedVideoForCoins ? 2 * coinsCollected : coinsCollected },
            { "continue_used", continueUsed },
            { "race_index", DataManager.player.RaceIndex },
            { "app_version", DataManager._instance.AppVersion }
        };

        // Stored so a later share_score reports the same end reason.
        raceEndReason = reason;

        // double_coins_possible is included only for runs that ended, not for restarts.
        if(reason != "restarted")
        {
            eventData.Add("double_coins_possible", highScoreAchieved);
        }

        if(highScoreAchieved)
        {
            eventData.Add("new_level_max", previousBest);
        }

        // continue_type is sent only for video continues, and continue_distance for any continue.
        if(continueUsed)
        {
            if(usedVideo)
            {
                eventData.Add("continue_type", "watched video");
            }

            eventData.Add("continue_distance", continueDistance);
        }

        string eventName = "race_end";
        LogEvent(eventName, eventData);

    }
}
