/*
 * Runs the main-menu front end of a hill-driving game. It plays a timed splash sequence and a
 * start screen, then shows a vehicle carousel, a stage carousel and an upgrade panel, with
 * coin-shop, achievements, notification, rate-us and unlock/upgrade popups layered over them.
 * Screen changes run as coroutines: each raises DataManager._instance.transition, plays Bounceback
 * reverse animations, waits half a second, swaps canvases, starts the next screen's animations and
 * clears the flag, and the public entry points refuse to start while the flag is up. Update turns
 * the show* booleans into fade values, slides panels from them, and turns mouse or touch drags
 * into carousel offsets of 600 units per slot. Player state is read and written through
 * DataManager.player, every UI element is reached by fixed child indices, and coin purchases and
 * rewarded videos come back through plugin callbacks into PurchaseComplete, Consume and
 * WatchVideoComplete.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class GUIManager : MonoBehaviour {
	/// <summary>
	/// Shared handle to the menu manager. Awake assigns it only when no instance is set yet, so if
	/// a second GUIManager wakes up, the first one stays as the shared instance.
	/// </summary>
	public static GUIManager _instance;
	public GameObject coinsText;
	public GameObject vehicles;
	public GameObject stages;
	public GameObject vehicleCanvas;
	public GameObject stageCanvas;
	public GameObject settingsCanvas;
	public GameObject upgradeCanvas;
	public GameObject unlockStageCanvas;
	public GameObject unlockVehicleCanvas;
	public GameObject upgradeVehicleCanvas;
	public GameObject settingsButton;
	public GameObject audioMixer;
	public GameObject fadeImage;
	public GameObject achievements;
	public GameObject achievementCanvas;
	public GameObject moreCanvas;
	public GameObject splashCanvas;
	public GameObject splashCanvasGame;
	public GameObject splashCanvasCross;
	public GameObject startCanvas;
	public GameObject buyCanvas;
	public GameObject confirmBuyCanvas;
	public GameObject coinsCanvas;
	public GameObject notificationCanvas;
	public GameObject objectSpawner;
	public GameObject menuMusic;
	public GameObject vehiclesCanvas;
	public GameObject stagesCanvas;
	public GameObject audioSources;
	public GameObject audioSourcesIngame;
	public GameObject gh;
	public GameObject rateUsCanvas;
	public GameObject bonusCarCanvas;
	public GameObject bonusStageCanvas;
	/// <summary>
	/// Icons picked by upgrade type in upgradeInfo: 0 engine, 1 suspension, 2 tracks, 3 air
	/// control, 4 fuel, 5 chassis, 6 downforce, 7 four-wheel drive, 8 battery. The array therefore
	/// needs at least nine entries.
	/// </summary>
	public Sprite[] upgradeImages;
	/// <summary>
	/// Indexed by achievement number in UpdateAchievements, which walks 22 entries, so it must hold
	/// at least 22 sprites.
	/// </summary>
	public Sprite[] achievementImages;
	/// <summary>
	/// Indexed by stage number in the unlock popup and the availability badges, so it needs one
	/// sprite per stage slot on the carousel.
	/// </summary>
	public Sprite[] stageThumbnails;
	public Sprite[] vehicleThumbnails;
	/// <summary>
	/// Set in ShowVehicleDelay: false when the player has already crashed for the first time, true
	/// otherwise. Start and ChooseStageDelay consume it to show the upgrade hint bubble once, and
	/// only while the first vehicle's first upgrade is still at level 0.
	/// </summary>
	private bool shouldShowUpgradeInfo;
	public Bounceback upgradeInfoBubble;

	/// <summary>
	/// Progress of the full-screen loading overlay, from 0 (clear) to 1 (covered). Starting at 1
	/// makes the menu open covered. Update then lowers it by six units per second, so the overlay
	/// clears in about a sixth of a second.
	/// </summary>
	private float fade = 1;
	/// <summary>
	/// Horizontal carousel positions in canvas units, 600 per slot. Update clamps them to -2400..0,
	/// which is slots 0 to 4. A value of -1200 centres slot 2.
	/// </summary>
	private float vehicleTouchOffset;
	private float stageTouchOffset;
	/// <summary>
	/// Pointer movement since the last frame, found from the stored previous position. The Y pair
	/// drives the coin-shop drag, and the X pair drives the carousels when no touch is present.
	/// </summary>
	private float mouseDelta;
	private float prevMousePos;
	private float mouseDeltaY;
	private float prevMousePosY;
	/// <summary>
	/// Vertical drag position of the coin shop. Update clamps it to 0..900 and snaps it toward
	/// multiples of 300, so it has four resting positions.
	/// </summary>
	private float buyTouchOffset;
	/// <summary>
	/// Horizontal drag amount built in Update from this frame's touch deltaPosition.x plus the
	/// previous frame's, so a drag step spans two frames of movement.
	/// </summary>
	private float touchDelta;
	private float prevTouchPos;
	private int currentVehicle;
	private int currentStage;
	/// <summary>
	/// Coin pack last tapped, with -1 meaning none. BuyCoins compares each tap against it: the
	/// first tap on a pack only selects it and logs "show", and a second tap on the same pack
	/// starts the purchase. PurchaseComplete and PurchaseFailed read it to know which pack to
	/// credit or report.
	/// </summary>
	private int coinsSelectedIndex = -1;
	/// <summary>
	/// Toggled by showSettings. loadLevel calls showSettings first when this is true, so the
	/// settings panel is closed before a race starts.
	/// </summary>
	private bool settingsOpen;
	/// <summary>
	/// Raised by loadLevel before DelayedLoad starts and cleared after LoadForReal. Until then,
	/// further loadLevel calls are ignored, so one tap cannot start two loads.
	/// </summary>
	private bool currentlyStarting;
	private GameObject scrollbar;
	/// <summary>
	/// One of "vehicle", "stage" or "upgrade", set as each screen opens. closeBuyCanvasDelay and
	/// closeMoreCanvasDelay use it to choose which screen to return to, and DisplayBuy uses it as
	/// the analytics source screen when the caller gives none.
	/// </summary>
	private string buyOrigin;
	/// <summary>
	/// Slot 0..3 of the upgrade panel picked by chooseUpgrade. updateUpgradeBuyInfo and buyUpgrade
	/// read it, and UpgradeEngineFree forces it to 0.
	/// </summary>
	private int upgrade = 0;
	/// <summary>
	/// Descriptions filled in Start and indexed like upgradeImages. upgradeInfo copies from it, so
	/// Start must run before the upgrade panel is filled.
	/// </summary>
	private string[] upgradeDescription;
	private GameObject buttons;
	private Vector3 temp;
	/// <summary>
	/// Resting positions of the panels. Update adds the carousel offset on X and a slide-in
	/// distance on Y, and allignOffsets builds positions from the two carousel origins.
	/// </summary>
	private Vector3 vehiclesOrigin;
	private Vector3 stagesOrigin;
	private Vector3 upgradesOrigin;
	/// <summary>
	/// Last slot seen by Update. When the computed slot differs from it, the tick sound plays and
	/// the value is updated, so the sound plays once per slot change rather than every frame.
	/// </summary>
	private int previousCurrentVehicle;
	private int previousCurrentStage;
	/// <summary>
	/// Target state for the loading overlay. DelayedLoad sets it true so Update raises fade to 1
	/// before the level loads. Start resets it to false.
	/// </summary>
	private bool fadeOut = false;
	/// <summary>
	/// Last frame's drag amount, which Update eases toward 0 each frame. While its size is 5 or
	/// more it keeps sliding the carousel for momentum, and chooseVehicle and chooseStage ignore
	/// taps while it is above 0.25, so releasing a drag does not count as a selection.
	/// </summary>
	private float fadeDeltaTouch;
	/// <summary>
	/// Each show* flag is a target and each matching *Fade value moves toward it in Update: the
	/// popups, panels and shop at six units per second (about 0.17 s), and the rate-us and
	/// notification backdrops at three (about 0.33 s).
	/// </summary>
	private bool showVehicles;
	private float vehiclesFade;
	private bool showStages;
	private float stagesFade;
	private bool showUpgrades;
	private float upgradesFade;
	private bool showPopup;
	private float popupFade;
	private bool showRate;
	private float rateFade;
	private bool showAchievementsLeaderboards;
	private bool showBuyCanvas;
	private float achievementsLeaderboardsFade;
	private float buyCanvasFade;
	private bool showAchievements = false;
	private float achievementsFade = 0;
	/// <summary>
	/// Running counts that feed achievement progress. Start reloads them from
	/// achievementsAmount[5], [7] and [9]; buyStage, buyVehicle and buyUpgrade increment them and
	/// write them back to slot pairs 4-5, 6-7 and 8-9.
	/// </summary>
	private int stagesBought = 0;
	private int vehiclesBought = 0;
	private int vehiclesFullyUpgraded = 0;
	/// <summary>
	/// Shared shader offset that grows by 0.1 per second and wraps back below 1, so one parallax
	/// cycle lasts 10 seconds.
	/// </summary>
	private float parallaxOffset;
	/// <summary>
	/// Splash timers in seconds. The logo and game splashes fade over 1 s. The third splash lasts
	/// 2.5 s, and when it ends the start canvas is enabled.
	/// </summary>
	private float splashFade = 1;
	private float splashGameFade = 1;
	private float splashCrossFade = 2.5f;
	/// <summary>
	/// Converts screen pixels into canvas units for drags, set in Start to 1920 / Screen.width. On
	/// a screen 1080 pixels wide it is about 1.78, so a 100-pixel drag moves the carousel about 178
	/// units.
	/// </summary>
	private float screenRes = 1.0f;
	/// <summary>
	/// While true, Update does not advance the splash fades. Awake sets it to false right after
	/// enabling the splash canvases, so the sequence starts on the first frame.
	/// </summary>
	private bool showsSplash = true;
	
	/// <summary>
	/// Per-slot icon, title and description caches, rebuilt by upgradeInfo for the selected car.
	/// chooseUpgrade and updateUpgradeBuyInfo read them by slot index, so upgradeInfo must run
	/// before an upgrade popup opens.
	/// </summary>
	private Sprite[] upgradeSprites;
	private string[] upgradeStrings;
	private string[] upgradeDesc;
	/// <summary>
	/// Requests handled by the next transition coroutine. jumpToVehicle moves the vehicle carousel
	/// to the available-vehicle index, jumpToStage and jumpToRewardedStage move the stage carousel.
	/// Each is cleared once used.
	/// </summary>
	private bool jumpToVehicle = false;
	private bool jumpToStage = false;
	private bool jumpToRewardedStage = false;
	/// <summary>
	/// Stage and car indices offered as a bonus, with -1 meaning none. Start checks them when
	/// returning from a level and opens that carousel on the offered slot.
	/// </summary>
	private int rewardedStage = -1;
	private int rewardedCar = -1;
	/// <summary>
	/// Product id of the coin pack being bought. BuyCoins and PurchaseComplete set it, and
	/// ConsumeDelay keeps asking the plugin to consume it.
	/// </summary>
	private string productName;
	/// <summary>
	/// Stop flag for ConsumeDelay. The loop resets it to false and ends early only if it turns
	/// true.
	/// </summary>
	private bool Consumed = false;

	/// <summary>
	/// Expanding ring on the upgrade popup. Update scales it from 1 to 1.6 and fades it from 0.75
	/// alpha to 0 while the float rises to 1 at two units per second (0.5 s). buyUpgrade resets the
	/// float to 0 to replay the effect, and its starting value of 0 also plays it once after load.
	/// </summary>
	private GameObject upgradeVehicleCanvasAnim;
	private float upgradeVehicleCanvasAnimFloat;

	/// <summary>
	/// Set by buyUpgrade and cleared in Start. It is public so other scripts can tell that an
	/// upgrade was bought since the menu last opened.
	/// </summary>
	public bool recentlyUpgraded = false;

	private bool showNotification;
	private float notificationFade;

	public Sprite[] spikySprites;
	
	/// <summary>
	/// Makes UpdatePrices write the shop price labels and issue the consume requests only once per
	/// instance.
	/// </summary>
	private bool updated;

	private bool vehicleAvailable;
	private bool stageAvailable;
	private bool bothAvailable;

	
	/// <summary>
	/// Starts the splash sequence and the repeating one-second check of video-reward availability.
	/// The ring reference is cached here because Update animates it every frame.
	/// </summary>
	void Awake(){
		if (!_instance) {
			_instance = this;
		}
		// Child 1 of the upgrade popup is the ring image that Update scales and fades after each
		// purchase.
		upgradeVehicleCanvasAnim = upgradeVehicleCanvas.transform.GetChild(1).gameObject;

		splashCanvas.SetActive(true);
		splashCanvasGame.SetActive(true);
		splashCanvasCross.SetActive(true);
		showsSplash = false;

		// Started by name, so the coroutine can restart itself by the same name every second.
		StartCoroutine("CheckWatchAvailabilityInterval");
	}

	/// <summary>
	/// Re-enters the menu without reloading the scene. It stops GameHandler's audio source 42,
	/// plays the coin bar animations again, refreshes the availability badges and then runs Start
	/// again to reset offsets, fades and the selected screen.
	/// </summary>
	public void StartAllOver() {
		GameHandler._instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Stop();

		coinsCanvas.transform.GetChild(0).GetComponent<Bounceback>().animStart();
		coinsCanvas.transform.GetChild(2).GetComponent<Bounceback>().animStart();

		UpdateAvailableInfo();
		Start();
	}

	void Start(){
		recentlyUpgraded = false;
		DataManager._instance.transition = false;
		// Menu music starts on every call, including the second call made through StartAllOver.
		menuMusic.GetComponent<AudioSource>().Play();
		// Only when coming back from a race: show the menu root, refresh the badges, and open the
		// rate-us prompt if the player has not rated yet and has driven at least RatingMileage.
		if(DataManager._instance.backFromLevel){
			coinsText.transform.root.gameObject.SetActive(true);
			UpdateAvailableInfo();
			DataManager._instance.transition = false;
			if(!DataManager.player.Rated && DataManager.player.mileage >= DataManager.player.RatingMileage){
				ShowRateUsCanvas();
			}
		}
		// Enables the loading overlay's grandparent so the fade-out in Update is visible. Together
		// with fade = 1 below, the menu opens covered.
		fadeImage.transform.parent.parent.gameObject.SetActive(true);
		// Puts both carousels on the saved selection, 600 units per slot. A saved stage of 3 gives
		// an offset of -1800.
		stageTouchOffset=(DataManager.player.SelectedStage)*-600;
		vehicleTouchOffset=(DataManager.player.SelectedCar)*-600;
		vehiclesOrigin = new Vector3(600,0,0);
		stagesOrigin = new Vector3(600,0,0);
		// Panels start 1200 units above their resting place, and Update lowers them as the
		// matching fade value rises.
		vehicles.transform.localPosition = new Vector3 (600,1200,0);
		stages.transform.localPosition = new Vector3 (600,1200,0);
		upgradeCanvas.transform.GetChild(0).transform.localPosition = new Vector3(0,1200,0);

		achievements.transform.localPosition=Vector3.zero;
		settingsCanvas.SetActive (true);

		fade = 1;
		fadeOut = false;

		// Computed each time the menu opens, so a new screen width is picked up.
		screenRes = 1920f/Screen.width;

		Time.timeScale=1;
		fadeImage.GetComponent<Image>().sprite = PrefabManager.Instance.loadingTexts [DataManager.selectedLoadingText];
		upgradesOrigin=new Vector3(0,0,0);
		UpdateSoundAndMusicButtons ();
		prevMousePos=Input.mousePosition.x;
		prevMousePosY=Input.mousePosition.y;
		// Seeds the touch history only when a touch has just begun, so the first drag frame does
		// not add a stale delta.
		if (Input.touchCount>0) {
			if (Input.GetTouch (0).phase == TouchPhase.Began){
				prevTouchPos = Input.GetTouch (0).deltaPosition.x;
			}
		}
		settingsOpen = false;

		// Nine descriptions indexed like upgradeImages. Entries 4 and 8 share text because fuel
		// and battery are the same upgrade type shown under two names.
		upgradeDescription = new string[9];
		upgradeDescription [0] = "Helps you climb steep hills and increases vehicle power";
		upgradeDescription [1] = "Makes the car more stable at high speed";
		upgradeDescription [2] = "Better power delivery to the ground";
		upgradeDescription [3] = "Better controlled flips and easier landing";
		upgradeDescription [4] = "Last longer and drive further";
		upgradeDescription [5] = "Improves vehicle stability";
		upgradeDescription [6] = "Improves traction at high speed";
		upgradeDescription [7] = "More power and better handling of the vehicle";
		upgradeDescription [8] = "Last longer and drive further";

		// The "previous" copies start equal to the current slots so the tick sound does not fire
		// on the first frame.
		currentVehicle = DataManager.player.SelectedCar;
		previousCurrentVehicle = currentVehicle;
		currentStage = DataManager.player.SelectedStage;
		previousCurrentStage = currentStage;
		// After a race, one of three paths follows: open the vehicle carousel on a bonus car, open
		// the stage carousel on a bonus stage, or go straight on to the upgrade panel through
		// chooseStage.
		if (DataManager._instance.backFromLevel) {
			vehicleCanvas.SetActive(false);
			// A bonus car also becomes the selected car, so the next race uses it.
			if(rewardedCar>=0){
				vehicleCanvas.SetActive (true);
				vehicleCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
				showVehicles = true;
				vehicleTouchOffset = rewardedCar * -600;
				currentVehicle = rewardedCar;
				UpdateVehiclesOwned ();
				UpdateAchievements ();
				UpdateAvailableInfo ();
				UpdateStagesOwned ();
				DataManager.player.SelectedCar = currentVehicle;
			}else if(rewardedStage>=0){
				stageCanvas.SetActive (true);
				stageCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
				showStages = true;
				currentStage = rewardedStage;
				stageTouchOffset = rewardedStage * -600;
				UpdateVehiclesOwned ();
				UpdateAchievements ();
				UpdateAvailableInfo ();
				UpdateStagesOwned ();
			}
			// With no bonus pending, chooseStage() picks the centred stage and, if it is owned,
			// moves on to the upgrade panel. backFromLevel is cleared only on this path.
			if(rewardedCar<0 && rewardedStage<0){
				chooseStage ();
				DataManager._instance.backFromLevel = false;
			}

			gh.GetComponent<GameHandler>().levelFinishedCanvas.SetActive(false);
			// Shows the upgrade hint only if the upgrade panel is already showing and the first
			// car's first upgrade is still at level 0.
			if(shouldShowUpgradeInfo && DataManager.player.VehiclesUpgrades[0][0] == 0 && upgradeCanvas.activeSelf){
				ShowInfoBubble();
				shouldShowUpgradeInfo = false;
			}
		}
		// Reloads the purchase counters from saved achievement progress so they continue rather
		// than restart at zero.
		stagesBought = DataManager.player.achievementsAmount [5];
		vehiclesBought = DataManager.player.achievementsAmount [7];
		vehiclesFullyUpgraded = DataManager.player.achievementsAmount [9];

		// Runs the video-reward check at once, without waiting for the first one-second tick.
		CheckAndUpdateAvailabilityForWatchVideo();
	}
	/// <summary>
	/// Closes whichever popup is open: unlock-vehicle first, then unlock-stage, then upgrade. It
	/// reverses the popup's Bounceback animations and sets showPopup false, and Update then fades
	/// the shared backdrop and deactivates all three popup canvases when the fade reaches 0. It
	/// refreshes ownership, achievements and badges even when no popup was open.
	/// </summary>
	public void HidePopup(){
		if (showPopup) {
			// Stops the delayed zoom sound so it cannot play after the popup has closed.
			if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
			}
			if (unlockVehicleCanvas.activeSelf) {
				unlockVehicleCanvas.transform.GetChild(1).GetComponent<Bounceback>().animReverse();
				// Children 11 and 12 are the optional unlock or video buttons; they are reset only
				// if they were enabled when the popup opened.
				if(unlockVehicleCanvas.transform.GetChild(1).transform.GetChild(11).gameObject.activeSelf){
					unlockVehicleCanvas.transform.GetChild(1).transform.GetChild(11).GetComponent<Bounceback>().animRestart();
				}
				if(unlockVehicleCanvas.transform.GetChild(1).transform.GetChild(12).gameObject.activeSelf){
					unlockVehicleCanvas.transform.GetChild(1).transform.GetChild(12).GetComponent<Bounceback>().animRestart();
				}
				unlockVehicleCanvas.transform.GetChild(1).transform.GetChild(13).GetComponent<Bounceback>().animRestart();
				audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
			} else if (unlockStageCanvas.activeSelf) {
				unlockStageCanvas.transform.GetChild(1).GetComponent<Bounceback>().animReverse();
				if(unlockStageCanvas.transform.GetChild(1).transform.GetChild(11).gameObject.activeSelf){
					unlockStageCanvas.transform.GetChild(1).transform.GetChild(11).GetComponent<Bounceback>().animRestart();
				}
				if(unlockStageCanvas.transform.GetChild(1).transform.GetChild(12).gameObject.activeSelf){
					unlockStageCanvas.transform.GetChild(1).transform.GetChild(12).GetComponent<Bounceback>().animRestart();
				}
				unlockStageCanvas.transform.GetChild(1).transform.GetChild(13).GetComponent<Bounceback>().animRestart();
				audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
			} else if(upgradeVehicleCanvas.activeSelf){
				// Refills the upgrade cards before the popup closes, so a level or price change
				// from a purchase is visible underneath.
				upgradeInfo();
				upgradeVehicleCanvas.transform.GetChild(2).GetComponent<Bounceback>().animReverse();
				upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(2).GetComponent<Bounceback>().animRestart();
				upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(14).GetComponent<Bounceback>().animRestart();
				if(upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(9).gameObject.activeSelf){
					upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(9).GetComponent<Bounceback>().animRestart();
				}
				if(upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(15).gameObject.activeSelf){
					upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(15).GetComponent<Bounceback>().animRestart();
				}
				if(upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(16).gameObject.activeSelf){
					upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(16).GetComponent<Bounceback>().animRestart();
				}
				upgradeVehicleCanvas.transform.GetChild(2).transform.GetChild(10).GetComponent<Bounceback>().animRestart();
				audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
			}
			showPopup = false;
		}
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
	}

	/// <summary>
	/// Redraws vehicle cards 1..4 from ownership. Owned cards show their owned elements (children 3
	/// and 7), locked cards show the price tag (child 4) and lock (child 6) and reverse their badge
	/// animations. Card 0 is not touched.
	/// </summary>
	void UpdateVehiclesOwned(){
		// Plays the delayed card sound unless it is already playing, so several refreshes in one
		// frame play it once.
		if (!audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().PlayDelayed (1.2f);
		}
		for (int a = 1; a < 5; a++) {
			if (DataManager.player.VehiclesOwned[a]){
				vehicles.transform.GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().animRestart();
				vehicles.transform.GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().animRestart();
				vehicles.transform.GetChild(a).GetChild(3).gameObject.SetActive(true);
				vehicles.transform.GetChild(a).GetChild(4).gameObject.SetActive(false);
				vehicles.transform.GetChild(a).GetChild(6).gameObject.SetActive(false);
				vehicles.transform.GetChild(a).GetChild(7).gameObject.SetActive(true);
			} else{
				vehicles.transform.GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().animReverse();
				vehicles.transform.GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().animReverse();
				vehicles.transform.GetChild(a).GetChild(3).gameObject.SetActive(false);
				vehicles.transform.GetChild(a).GetChild(4).gameObject.SetActive(true);
				// The price label is refreshed each time, so a changed vehicle price appears on
				// the next refresh.
				vehicles.transform.GetChild(a).GetChild(4).GetChild(0).GetComponent<Text>().text = DataManager._instance.vehiclePrice[a].ToString();
				vehicles.transform.GetChild(a).GetChild(6).gameObject.SetActive(true);
				vehicles.transform.GetChild(a).GetChild(7).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Redraws stage cards 1..4 the same way as the vehicle cards, then writes level, target
	/// distance, best distance and the selected car's best into the stats block (child 8) of every
	/// owned stage, including stage 0.
	/// </summary>
	void UpdateStagesOwned(){
		if (!audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().PlayDelayed (1.2f);
		}
		for (int a = 1; a < 5; a++) {
			if (DataManager.player.StagesOwned[a]){
				stages.transform.GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().animRestart();
				stages.transform.GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().animRestart();
				stages.transform.GetChild(a).GetChild(3).gameObject.SetActive(true);
				stages.transform.GetChild(a).GetChild(4).gameObject.SetActive(false);
				stages.transform.GetChild(a).GetChild(5).gameObject.SetActive(false);
				stages.transform.GetChild(a).GetChild(6).gameObject.SetActive(false);
				stages.transform.GetChild(a).GetChild(7).gameObject.SetActive(true);
				stages.transform.GetChild(a).GetChild(8).gameObject.SetActive(true);
			} else{
				stages.transform.GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().animReverse();
				stages.transform.GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().animReverse();
				stages.transform.GetChild(a).GetChild(3).gameObject.SetActive(false);
				stages.transform.GetChild(a).GetChild(4).gameObject.SetActive(true);
				stages.transform.GetChild(a).GetChild(4).GetChild(0).GetComponent<Text>().text = DataManager._instance.stagePrice[a].ToString();
				stages.transform.GetChild(a).GetChild(5).gameObject.SetActive(true);
				stages.transform.GetChild(a).GetChild(6).gameObject.SetActive(true);
				stages.transform.GetChild(a).GetChild(7).gameObject.SetActive(false);
				stages.transform.GetChild(a).GetChild(8).gameObject.SetActive(false);
			}
		}
		// This second loop starts at 0 because stage 0 also shows stats once owned.
		for (int a = 0; a < 5; a++) {
			if (DataManager.player.StagesOwned [a]) {
				stages.transform.GetChild (a).GetChild (8).GetChild (0).GetComponent<Text> ().text = "Level " + DataManager.player.Levels [a].Level;
				// Target distance = start distance + increment × floor(level^1.65). With a start
				// of 500, an increment of 100 and level 4, 4^1.65 ≈ 9.85 floors to 9, giving
				// "1400m".
				stages.transform.GetChild (a).GetChild (8).GetChild (2).GetComponent<Text> ().text = DataManager._instance.levelStartDistance [a] + DataManager._instance.levelIncrementDistance [a] * Mathf.Floor(Mathf.Pow(DataManager.player.Levels[a].Level, 1.65f)) + "m";
				stages.transform.GetChild (a).GetChild (8).GetChild (4).GetComponent<Text> ().text = DataManager.player.Levels [a].Distance + "m";
				// Shows the best distance for this stage with the currently selected car, so
				// changing cars changes this label.
				stages.transform.GetChild (a).GetChild (8).GetChild (6).GetComponent<Text> ().text = DataManager.player.Levels [a].vehiclesBest [DataManager.player.SelectedCar] + "m";
			}
		}
	}

	public void NoInternetNotification(){
		ShowNotification ("No internet connection!", "Unfortunately we've been unable to connect to the internet");
	}

	/// <summary>
	/// Opens the notification popup with a title and body. The backdrop is first set to the current
	/// fade alpha so it continues from where it is; Update then raises it to 0.25 alpha.
	/// </summary>
	public void ShowNotification(string title, string text){
		notificationCanvas.transform.GetChild (0).GetComponent<Image>().color = new Color (0f, 0f, 0f, notificationFade * 0.25f);
		showNotification = true;
		notificationCanvas.SetActive (true);
		notificationCanvas.transform.GetChild (1).GetComponent<Bounceback>().animStart();
		notificationCanvas.transform.GetChild (1).GetChild(0).GetComponent<Text>().text = title;
		notificationCanvas.transform.GetChild (1).GetChild(1).GetComponent<Text>().text = text;
	}

	public void HideNotification(){
		showNotification = false;
		notificationCanvas.transform.GetChild (1).GetComponent<Bounceback>().animReverse();
	}

	/// <summary>
	/// Grants one free level of the first car's first upgrade: the hint bubble is hidden, slot 0
	/// and car 0 are selected, and buyUpgrade(true) raises the level without taking gold.
	/// </summary>
	public void UpgradeEngineFree(){
		HideInfoBubble ();
		upgrade = 0;
		DataManager.player.SelectedCar = 0;
		buyUpgrade(true);
	}

	/// <summary>
	/// Runs the splash timers, the fades and slides, drag and snap for both carousels and the coin
	/// shop, scaling of the centred cards, and Escape-key navigation, all once per frame.
	/// </summary>
	void Update(){
		parallaxOffset += Time.deltaTime/10;
		if (parallaxOffset > 1) {
			parallaxOffset--;
		}
		// Shared by every material that reads _ParallaxOffset, so one value drives all background
		// scrolling.
		Shader.SetGlobalFloat ("_ParallaxOffset", parallaxOffset);

		// The three splash layers count down on their own, each fading its CanvasGroup and
		// disabling itself at 0.
		if (splashFade > 0 && !showsSplash) {
			splashFade -= Time.deltaTime;
			if (splashFade <= 0) {
				splashFade = 0;
				splashCanvas.SetActive(false);
			}
			splashCanvas.GetComponent<CanvasGroup> ().alpha = Mathf.Clamp01(splashFade);
		}
		if (splashGameFade > 0 && !showsSplash) {
			splashGameFade -= Time.deltaTime;
			if (splashGameFade <= 0) {
				splashGameFade = 0;
				splashCanvasGame.SetActive(false);
				// The resolution fix runs at the moment the game splash disappears.
				DataManager._instance.FixResolution();
				DataManager._instance.FixResolution();
			}
			splashCanvasGame.GetComponent<CanvasGroup> ().alpha = Mathf.Clamp01(splashGameFade);
		}
		if (splashCrossFade > 0 && !showsSplash) {
			splashCrossFade -= Time.deltaTime;
			if (splashCrossFade <= 0) {
				splashCrossFade = 0;
				splashCanvasCross.SetActive(false);
				// The start screen appears only when the longest splash (2.5 s) ends.
				startCanvas.SetActive(true);
			}
			splashCanvasCross.GetComponent<CanvasGroup> ().alpha = Mathf.Clamp01(splashCrossFade);
		}
		// Ring effect after an upgrade purchase. At float 0.5 the scale is 1.3 and the alpha is
		// 0.375.
		if (upgradeVehicleCanvasAnimFloat < 1) {
			upgradeVehicleCanvasAnimFloat += Time.deltaTime * 2;
			if(upgradeVehicleCanvasAnimFloat >= 1){
				upgradeVehicleCanvasAnimFloat = 1;
			}
			upgradeVehicleCanvasAnim.GetComponent<RectTransform> ().localScale = Vector3.one * (1 + 0.6f * upgradeVehicleCanvasAnimFloat);
			Color c = upgradeVehicleCanvasAnim.GetComponent<Image> ().color;
			upgradeVehicleCanvasAnim.GetComponent<Image> ().color = new Color (c.r, c.g, c.b, (1f - upgradeVehicleCanvasAnimFloat) * 0.75f);
		}
		// Rate-us backdrop goes up to 1/3 alpha; when it fades back to 0 the canvas is disabled.
		if (showRate) {
			if (rateFade < 1) {
				rateFade += Time.deltaTime*3;
				if (rateFade >= 1) {
					rateFade = 1;
				}
				rateUsCanvas.transform.GetChild (0).GetComponent<Image> ().color = new Color (0f, 0f, 0f, rateFade/3f);
			}
		} else {
			if (rateFade > 0) {
				rateFade -= Time.deltaTime*3;
				if (rateFade <= 0) {
					rateFade = 0;
					rateUsCanvas.SetActive (false);
				}
				rateUsCanvas.transform.GetChild (0).GetComponent<Image> ().color = new Color (0f, 0f, 0f, rateFade/3f);
			}
		}
		if (showNotification) {
			if (notificationFade < 1) {
				notificationFade += Time.deltaTime*3;
				if (notificationFade >= 1) {
					notificationFade = 1;
				}
				notificationCanvas.transform.GetChild (0).GetComponent<Image> ().color = new Color (0f, 0f, 0f, notificationFade*0.25f);
			}
		} else {
			if (notificationFade > 0) {
				notificationFade -= Time.deltaTime*3;
				if (notificationFade <= 0) {
					notificationFade = 0;
					notificationCanvas.SetActive (false);
				}
				notificationCanvas.transform.GetChild (0).GetComponent<Image> ().color = new Color (0f, 0f, 0f, notificationFade*0.25f);
			}
		}
		// One fade value controls all three popups' backdrops (child 0). Reaching 0 disables all
		// three canvases, which is how HidePopup completes.
		if (showPopup && popupFade < 1) {
				popupFade += Time.deltaTime*6;
				if (popupFade >= 1) {
					popupFade = 1;
				}
				unlockVehicleCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
				unlockStageCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
				upgradeVehicleCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
		} else if(!showPopup && popupFade > 0) {
				popupFade -= Time.deltaTime*6;
				if (popupFade <= 0) {
					popupFade = 0;
					unlockVehicleCanvas.SetActive (false);
					unlockStageCanvas.SetActive (false);
					upgradeVehicleCanvas.SetActive (false);
				}
				unlockVehicleCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
				unlockStageCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
				upgradeVehicleCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = popupFade;
		}
		// These three fade values have no alpha target here; they only drive the slide-in height
		// used further down.
		if (showVehicles && vehiclesFade < 1) {
				vehiclesFade += Time.deltaTime*6;
				if (vehiclesFade >= 1) {
					vehiclesFade = 1;
				}
		} else if(!showVehicles && vehiclesFade > 0) {
				vehiclesFade -= Time.deltaTime*6;
				if (vehiclesFade <= 0) {
					vehiclesFade = 0;
				}
		}

		if (showStages && stagesFade < 1) {
				
				stagesFade += Time.deltaTime*6;
				if (stagesFade >= 1) {
					stagesFade = 1;
				}
		} else if(!showStages && stagesFade > 0) {
				stagesFade -= Time.deltaTime*6;
				if (stagesFade <= 0) {
					stagesFade = 0;
				}
		}
		if (showUpgrades && upgradesFade < 1) {
				
				upgradesFade += Time.deltaTime*6;
				if (upgradesFade >= 1) {
					upgradesFade = 1;
				}
		} else if(!showUpgrades && upgradesFade > 0) {
				upgradesFade -= Time.deltaTime*6;
				if (upgradesFade <= 0) {
					upgradesFade = 0;
				}
		}
		if (showAchievementsLeaderboards && achievementsLeaderboardsFade < 1) {
			achievementsLeaderboardsFade += Time.deltaTime*6;
			if (achievementsLeaderboardsFade >= 1) {
				achievementsLeaderboardsFade = 1;
			}
			moreCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = achievementsLeaderboardsFade;
		} else if(!showAchievementsLeaderboards && achievementsLeaderboardsFade > 0) {
			achievementsLeaderboardsFade -= Time.deltaTime*6;
			if (achievementsLeaderboardsFade <= 0) {
				achievementsLeaderboardsFade = 0;
			}
			moreCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = achievementsLeaderboardsFade;
		}
		if (showBuyCanvas && buyCanvasFade < 1) {
			buyCanvasFade += Time.deltaTime*6;
			if (buyCanvasFade >= 1) {
				buyCanvasFade = 1;
			}
			buyCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = buyCanvasFade;
		} else if(!showBuyCanvas && buyCanvasFade > 0) {
			buyCanvasFade -= Time.deltaTime*6;
			if (buyCanvasFade <= 0) {
				buyCanvasFade = 0;
			}
			buyCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = buyCanvasFade;
		}
		if (showAchievements && achievementsFade < 1) {
			achievementsFade += Time.deltaTime*6;
			if (achievementsFade >= 1) {
				achievementsFade = 1;
			}
			achievementCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = achievementsFade;
		} else if(!showAchievements && achievementsFade > 0) {
			achievementsFade -= Time.deltaTime*6;
			if (achievementsFade <= 0) {
				achievementsFade = 0;
			}
			achievementCanvas.transform.GetChild (0).GetComponent<CanvasGroup> ().alpha = achievementsFade;
		}
		// Loading overlay in two stages. With fade × 2 the background reaches full alpha at fade
		// 0.5, then the loading-text image (fade × 2 − 1) fades in over the second half. At fade
		// 0.75 the background is at 1 and the text at 0.5.
		if (fadeOut && fade < 1) {
				fade += Time.deltaTime*6;
				if (fade >= 1) {
					fade = 1;
				}
				fadeImage.transform.parent.GetComponent<Image> ().color = new Color (1, 1, 1, Mathf.Clamp01 (fade * 2));
				fadeImage.GetComponent<Image> ().color = new Color (1, 1, 1, Mathf.Clamp01 (fade * 2 - 1));
		} else if (!fadeOut && fade > 0) {
				fade -= Time.deltaTime*6;
				if (fade <= 0) {
					fade = 0;
				}
				// While clearing, Min with the current alpha means the overlay can only get
				// fainter, so a partial fade-out never jumps brighter.
				fadeImage.transform.parent.GetComponent<Image> ().color = new Color (1, 1, 1, Mathf.Min(Mathf.Clamp01 (fade * 2), fadeImage.transform.parent.GetComponent<Image>().color.a));
				fadeImage.GetComponent<Image> ().color = new Color (1, 1, 1, Mathf.Min(Mathf.Clamp01 (fade * 2 - 1), fadeImage.GetComponent<Image> ().color.a));
		}

		// The coin label is rewritten every frame, so any change to Gold is shown without an
		// explicit refresh.
		coinsText.GetComponent<Text>().text = DataManager.player.Gold.ToString ();
		// Mouse deltas are taken every frame, even without a button held, so the first dragging
		// frame uses one frame of movement only.
		mouseDelta = Input.mousePosition.x - prevMousePos;
		prevMousePos=Input.mousePosition.x;
		mouseDeltaY = Input.mousePosition.y - prevMousePosY;
		prevMousePosY=Input.mousePosition.y;
		// Touch deltaPosition.x is added to the previous frame's value, which roughly doubles the
		// drag step.
		if (Input.touchCount > 0) {
			touchDelta = Input.GetTouch(0).deltaPosition.x + prevTouchPos;
			prevTouchPos=Input.GetTouch (0).deltaPosition.x;
		}

		// Panels follow their target position at a rate of ten times deltaTime per frame. The Y
		// target is (1 − fade)² × 1200, so at fade 0.5 the panel sits 300 units above rest and at
		// fade 1 it is in place.
		if (vehicleCanvas.activeSelf && !unlockVehicleCanvas.activeSelf) {
			vehicles.transform.localPosition = Vector3.LerpUnclamped(vehicles.transform.localPosition, vehiclesOrigin + new Vector3(vehicleTouchOffset, (1 - vehiclesFade) * (1 - vehiclesFade) * 1200, 0), Mathf.Clamp01(Time.deltaTime*10f));
		}
		// The panel does not move while its popup is open, so the carousel under a popup stays
		// still.
		if (upgradeCanvas.activeSelf && !upgradeVehicleCanvas.activeSelf) {
			upgradeCanvas.transform.GetChild(0).transform.localPosition = Vector3.LerpUnclamped(upgradeCanvas.transform.GetChild(0).transform.localPosition, upgradesOrigin + new Vector3(0, (1 - upgradesFade) * (1 - upgradesFade) * 1200, 0), Mathf.Clamp01(Time.deltaTime*10f));
		}
		if (stageCanvas.activeSelf && !unlockStageCanvas.activeSelf) {
			stages.transform.localPosition = Vector3.LerpUnclamped(stages.transform.localPosition, stagesOrigin + new Vector3(stageTouchOffset, (1 - stagesFade) * (1 - stagesFade) * 1200, 0), Mathf.Clamp01(Time.deltaTime*10f));
		}
		// Decays the last drag amount toward 0 so the momentum below dies out.
		fadeDeltaTouch = Mathf.Lerp (fadeDeltaTouch, 0, Time.deltaTime);
		// Touch drags are scaled twice as much as mouse drags. With no input, a small remaining
		// momentum (under 5) snaps the carousel, and a larger one keeps sliding it.
		if (Input.touchCount > 0 && vehicleCanvas.activeSelf && !unlockVehicleCanvas.activeSelf) {
			fadeDeltaTouch = touchDelta * screenRes * 2;
			vehicleTouchOffset += fadeDeltaTouch;
		} else if (Input.GetMouseButton(0) && vehicleCanvas.activeSelf&& !unlockVehicleCanvas.activeSelf) {
			fadeDeltaTouch = mouseDelta * screenRes;
			vehicleTouchOffset += fadeDeltaTouch;
		} else if(Mathf.Abs(fadeDeltaTouch) < 5f){
			// The snap uses the remainder of offset / 600. When its size is at most 300 the target
			// is the slot at the higher offset: -1450 has remainder -250, so it eases to -1200.
			vehicleTouchOffset = Mathf.Lerp (vehicleTouchOffset, (vehicleTouchOffset)-((vehicleTouchOffset%600*-1)<=300? vehicleTouchOffset%600 : 600 - (vehicleTouchOffset%600)), Mathf.Clamp01(Time.deltaTime*10));
		}else {
			vehicleTouchOffset += fadeDeltaTouch;
		}

		// The stage carousel repeats the vehicle drag and snap logic, sharing fadeDeltaTouch, so
		// momentum from one carousel can carry into the other if both were visible.
		if (Input.touchCount > 0 && stageCanvas.activeSelf && !unlockStageCanvas.activeSelf) {
			fadeDeltaTouch = touchDelta * screenRes * 2;
			stageTouchOffset += fadeDeltaTouch;
		} else if (Input.GetMouseButton(0) && stageCanvas.activeSelf && !unlockStageCanvas.activeSelf) {
			fadeDeltaTouch = mouseDelta * screenRes;
			stageTouchOffset += fadeDeltaTouch;
		} else if(Mathf.Abs(fadeDeltaTouch) < 5f){
			stageTouchOffset = Mathf.Lerp (stageTouchOffset, (stageTouchOffset)-((stageTouchOffset%600*-1)<=300? stageTouchOffset%600 : 600 - (stageTouchOffset%600)), Mathf.Clamp01(Time.deltaTime*10));
		}else {
			stageTouchOffset += fadeDeltaTouch;
		}

		// Coin-shop drag on Y. Touch is scaled four times, and with no input it snaps toward
		// multiples of 300: 420 has remainder 120 (at most 150), so it eases to 300.
		if (Input.touchCount > 0 && buyCanvas.activeSelf) {
			fadeDeltaTouch = Input.GetTouch(0).deltaPosition.y * screenRes * 4;
			buyTouchOffset += fadeDeltaTouch;
		} else if (Input.GetMouseButton(0) && buyCanvas.activeSelf) {
			fadeDeltaTouch = mouseDeltaY * screenRes;
			buyTouchOffset += fadeDeltaTouch;
		} else if(Mathf.Abs(fadeDeltaTouch) < 5f){
			buyTouchOffset = Mathf.Lerp (buyTouchOffset, (buyTouchOffset)-((buyTouchOffset%300)<=150? buyTouchOffset%300 : 300 - (buyTouchOffset%300)), Mathf.Clamp01(Time.deltaTime*10));
		}else {
			buyTouchOffset += fadeDeltaTouch;
		}

		// Clamping after all input keeps the carousels within slots 0..4 and the shop within
		// 0..900, whatever the drag or snap produced.
		vehicleTouchOffset = Mathf.Clamp (vehicleTouchOffset, -2400, 0);
		stageTouchOffset = Mathf.Clamp (stageTouchOffset, -2400, 0);
		buyTouchOffset = Mathf.Clamp (buyTouchOffset, 0, 900);
		if(vehicleCanvas.activeSelf){
			// Rounds the offset to the nearest slot. For -1450 the remainder size is 250 (at most
			// 300), giving floor(2.42) = 2. For -1550 it is 350, giving floor(2.58 + 1) = 3.
			currentVehicle=Mathf.FloorToInt((vehicleTouchOffset%600*-1)<=300? ((vehicleTouchOffset*-1)/600f) : ((vehicleTouchOffset*-1)/600f)+1);
			if(currentVehicle!=previousCurrentVehicle){
				audioSources.transform.GetChild(5).GetComponent<AudioSource> ().Play();
				previousCurrentVehicle=currentVehicle;
			}
		}
		// The centred card grows toward 1.2 and its neighbours shrink back to 1. The vehicles
		// object needs a child at currentVehicle + 1.
		vehicles.transform.GetChild (currentVehicle).transform.localScale = Vector3.Lerp (vehicles.transform.GetChild (currentVehicle).transform.localScale, new Vector3 (1.2f, 1.2f, 1.2f), Mathf.Clamp01(Time.deltaTime*10));
		vehicles.transform.GetChild (currentVehicle+1).transform.localScale = Vector3.Lerp (vehicles.transform.GetChild (currentVehicle+1).transform.localScale, new Vector3 (1f, 1f, 1f), Mathf.Clamp01(Time.deltaTime*10));
		if (currentVehicle - 1 >= 0) {
			vehicles.transform.GetChild (currentVehicle-1).transform.localScale = Vector3.Lerp (vehicles.transform.GetChild (currentVehicle-1).transform.localScale, new Vector3 (1f, 1f, 1f), Mathf.Clamp01(Time.deltaTime*10));
		}
		if(stageCanvas.activeSelf){
			currentStage=Mathf.FloorToInt((stageTouchOffset%600*-1)<=300? ((stageTouchOffset*-1)/600f) : ((stageTouchOffset*-1)/600f)+1);
			if(currentStage!=previousCurrentStage){
				audioSources.transform.GetChild(5).GetComponent<AudioSource> ().Play();
				previousCurrentStage=currentStage;
			}
		}
		stages.transform.GetChild (currentStage).transform.localScale = Vector3.Lerp (stages.transform.GetChild (currentStage).transform.localScale, new Vector3 (1.2f, 1.2f, 1.2f), Mathf.Clamp01(Time.deltaTime*10));
		stages.transform.GetChild (currentStage+1).transform.localScale = Vector3.Lerp (stages.transform.GetChild (currentStage+1).transform.localScale, new Vector3 (1f, 1f, 1f), Mathf.Clamp01(Time.deltaTime*10));
		if (currentStage - 1 >= 0) {
			stages.transform.GetChild (currentStage-1).transform.localScale = Vector3.Lerp (stages.transform.GetChild (currentStage-1).transform.localScale, new Vector3 (1f, 1f, 1f), Mathf.Clamp01(Time.deltaTime*10));
		}
		// Escape goes back one level: it closes the open popup or shop; otherwise stages return to
		// vehicles and upgrades return to stages, and on the vehicle screen the application quits.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if(vehicleCanvas.activeSelf){
				if(unlockVehicleCanvas.activeSelf){
					HidePopup();
				}else if(buyCanvas.activeSelf){
					allignOffsets ();
					ReturnToVehicles (); 
				} else{
					Application.Quit();
				}
			}
			if(stageCanvas.activeSelf){
				if(unlockStageCanvas.activeSelf){
					HidePopup();
				}
				else if(buyCanvas.activeSelf){
					allignOffsets ();
					ReturnToStages (); 
				} else{
					allignOffsets ();
					ReturnToVehicles ();
				}
			}
			if(upgradeCanvas.activeSelf){
				if(upgradeVehicleCanvas.activeSelf){
					HidePopup();
				}else if(buyCanvas.activeSelf){
					allignOffsets ();
					showBuyCanvas = false;
					buyCanvas.gameObject.SetActive(false);
				} else {
					allignOffsets ();
					ReturnToStages ();
				}
			}
		}
	}

	/// <summary>
	/// Applies the saved sound and music settings. It swaps which of two button children is visible
	/// for each toggle and sets the mixer groups to 0 (on) or -80 (the mixer's silent floor).
	/// </summary>
	public void UpdateSoundAndMusicButtons() {
		if (DataManager.player.Sound) {
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (4).gameObject.SetActive (false);
			audioMixer.GetComponent<MixLevels> ().SetSoundEffects (0f);
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (3).gameObject.SetActive (true);
		} else {
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (4).gameObject.SetActive (true);
			audioMixer.GetComponent<MixLevels> ().SetSoundEffects (-80f);
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (3).gameObject.SetActive (false);
		}
		if (DataManager.player.Music) {
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (1).gameObject.SetActive (true);
			audioMixer.GetComponent<MixLevels> ().SetMusic (0f);
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (2).gameObject.SetActive (false);
		} else {
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (1).gameObject.SetActive (false);
			audioMixer.GetComponent<MixLevels> ().SetMusic (-80f);
			coinsCanvas.transform.GetChild (2).GetChild(1).GetChild (2).gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// The four toggles play the click, store the flag on the player, and reapply through
	/// UpdateSoundAndMusicButtons. They do not save on their own.
	/// </summary>
	public void SoundOff() {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager.player.Sound = false;
		UpdateSoundAndMusicButtons ();
	}

	public void SoundOn() {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager.player.Sound = true;
		UpdateSoundAndMusicButtons ();
	}
		
	public void MusicOff() {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager.player.Music = false;
		UpdateSoundAndMusicButtons ();
	}

	public void MusicOn() {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager.player.Music = true;
		UpdateSoundAndMusicButtons ();
	}


	public void StartButton(){
		showVehicleCanvas();
	}

	public void ShowInfoBubble(){
		upgradeInfoBubble.DelayedStart (1f);
	}

	public void HideInfoBubble(){
		upgradeInfoBubble.animReverse ();
	}

	
	/// <summary>
	/// Leaves the start screen. It is ignored during a transition; otherwise it stops the menu car
	/// spawner, aligns the carousels, plays the start panel's exit animation and starts
	/// ShowVehicleDelay, then logs the vehicle-screen event.
	/// </summary>
	public void showVehicleCanvas(){

		if (!DataManager._instance.transition) {
			objectSpawner.GetComponent<S_MainMenuCarSpawn> ().StopItAll();
			showsSplash = false;
			allignOffsets ();
			// Players who have crashed before get a different exit animation (variant 8 at speed
			// 1).
			if (DataManager.player.CrashedForFirstTime) {
				startCanvas.transform.GetChild (0).GetComponent<Bounceback> ().animChange (8);
				startCanvas.transform.GetChild (0).GetComponent<Bounceback> ().animSpeed (1f);
			} 
			startCanvas.transform.GetChild (0).GetComponent<Bounceback> ().animReverse ();
			StartCoroutine (ShowVehicleDelay ());
			coinsText.transform.root.gameObject.SetActive (true);
			buyOrigin = "vehicle";

			string sname = "choose_vehicle_screen";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("new_car_available", DataManager._instance.availableVehicle);
			eventData.Add("new_level_available", DataManager._instance.availableStage);
            eventData.Add("last_race_index", DataManager.player.RaceIndex);
            eventData.Add("app_version", DataManager._instance.AppVersion);
            GameHandler.LogEvent(sname, eventData);
        }
	}

	/// <summary>
	/// Finishes leaving the start screen. After 0.5 s it opens the vehicle canvas and the coin bar,
	/// refreshes every owned/available display and starts the card animations. If the player has
	/// never crashed, it goes straight to loadLevel, so a first session starts a race at once.
	/// </summary>
	IEnumerator ShowVehicleDelay(){
		DataManager._instance.transition = true;
		audioSources.transform.GetChild (2).GetComponent<AudioSource> ().Play ();
		if (DataManager.player.CrashedForFirstTime) {
			// Scrolls the background up only for returning players, whose vehicle carousel is
			// about to be shown.
			Camera.main.transform.GetChild(0).GetChild(0).GetComponent<S_VerticalParallax> ().ScrollUp ();
		}
		yield return new WaitForSeconds(0.5f);
		audioSources.transform.GetChild (6).GetComponent<AudioSource> ().Play ();
		vehicleCanvas.gameObject.SetActive (true);
		vehicleCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
		coinsCanvas.transform.GetChild (0).GetComponent<Bounceback>().animStart();
		coinsCanvas.transform.GetChild (2).GetComponent<Bounceback>().animStart();
		startCanvas.SetActive (false);
		DataManager._instance.transition = false;
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		// Each card frame starts after 0.5 s; owned cards also start their two badge parts at 0.8
		// s and 1.2 s.
		for (int a = 0; a < 5; a++) {
			vehicleCanvas.transform.GetChild (1).GetChild(a).GetChild(2).GetComponent<Bounceback>().DelayedStart(0.5f);
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.5f);
			if (DataManager.player.VehiclesOwned[a]){
				vehicleCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().DelayedStart(0.8f);
				vehicleCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().DelayedStart(1.2f);
			}
		}
		// Only returning players see the vehicle carousel; otherwise the hint flag is armed for
		// the upgrade panel shown after the first race.
		if (DataManager.player.CrashedForFirstTime) {
			showVehicles = true;
			shouldShowUpgradeInfo = false;
		} else {
			loadLevel ();
			shouldShowUpgradeInfo = true;
		}
	}

	/// <summary>
	/// Tap on the vehicle carousel. It is ignored right after a drag (momentum above 0.25) and
	/// during transitions. It selects the slot nearest the centre and passes it to
	/// chooseVehicle(int). The delayed sounds are stopped in every case.
	/// </summary>
	public void chooseVehicle(){
		if (fadeDeltaTouch <= .25f) {
			if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
			}
			if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
			}
			if (!DataManager._instance.transition) {
				// Rounds the offset to the nearest slot by adding half a slot: -1450 gives (1450 +
				// 300) / 600 ≈ 2.92, which floors to 2.
				DataManager.player.SelectedCar = Mathf.FloorToInt ((vehicleTouchOffset * -1 + 300) / 600f);
				if (DataManager.player.SelectedCar < 11) {
					chooseVehicle (DataManager.player.SelectedCar);
				}
			} else {
				if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
					audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
				}
				if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
					audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
				}
			}
		}
	}

	/// <summary>
	/// Selects a vehicle by index and acts only if the carousel already rests within ±20 units of
	/// that slot; otherwise it starts scrolling there. An owned car leads to the stage screen, and
	/// a locked car opens the unlock popup filled with name, thumbnail, gold, price and the options
	/// that fit the player's gold.
	/// </summary>
	public void chooseVehicle(int vehicle){
		if (fadeDeltaTouch <= .25f) {
			if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
			}
			if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
			}
			// Selection is stored even for a locked car, so buyVehicle later buys this index.
			DataManager.player.SelectedCar = vehicle;
			// Slot 2 accepts offsets from -1220 to -1180.
			if (vehicleTouchOffset >= vehicle * -600 - 20 && vehicleTouchOffset <= vehicle * -600 + 20) {
				if (!DataManager.player.VehiclesOwned [DataManager.player.SelectedCar]) {
					unlockVehicleCanvas.gameObject.SetActive (true);
					audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
					showPopup = true;
					unlockVehicleCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
					unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (2).GetComponent<Text> ().text = DataManager._instance.vehicleTitle [DataManager.player.SelectedCar];
					unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (3).GetComponent<Image> ().sprite = vehicleThumbnails [DataManager.player.SelectedCar];
					// A positive balance is shown with a leading space; zero or a negative balance
					// is shown as the plain number.
					if (DataManager.player.Gold <= 0) {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (5).GetComponent<Text> ().text = DataManager.player.Gold.ToString ();
					} else {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (5).GetComponent<Text> ().text = " " + DataManager.player.Gold;
					}
					unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (7).GetComponent<Text> ().text = " " + DataManager._instance.vehiclePrice [DataManager.player.SelectedCar];
					// Affordable: child 0 and the remaining-gold label (child 9) are shown, and
					// the unlock option (child 11) is enabled. Otherwise child 1 and the shortfall
					// label (child 10) are shown with a negative number, and the video option
					// (child 12) depends on the daily video count.
					if (DataManager._instance.vehiclePrice [DataManager.player.SelectedCar] <= DataManager.player.Gold) {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (0).gameObject.SetActive (true);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (1).gameObject.SetActive (false);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (9).gameObject.SetActive (true);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (10).gameObject.SetActive (false);
						// An exact spend shows "0" without the leading space.
						if (DataManager.player.Gold - DataManager._instance.vehiclePrice [DataManager.player.SelectedCar] == 0) {
							unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (9).GetComponent<Text> ().text = (DataManager.player.Gold - DataManager._instance.vehiclePrice [DataManager.player.SelectedCar]).ToString ();
						} else {
							unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (9).GetComponent<Text> ().text = " " + (DataManager.player.Gold - DataManager._instance.vehiclePrice [DataManager.player.SelectedCar]);
						}
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.SetActive (true);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (false);
					} else {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (0).gameObject.SetActive (false);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (1).gameObject.SetActive (true);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (9).gameObject.SetActive (false);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (10).gameObject.SetActive (true);
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (10).GetComponent<Text> ().text = (DataManager.player.Gold - DataManager._instance.vehiclePrice [DataManager.player.SelectedCar]).ToString ();
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.SetActive (false);
						// The video option is offered only while fewer than 5 reward videos have
						// been watched in the current window.
						if (DataManager.player.VideosWatched < 5) {
							unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (true);
						} else {
							unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (false);
						}
					}

					// Centres the carousel exactly on the slot so the popup sits over the right
					// card.
					vehicleTouchOffset = (vehicle) * -600;

					unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (3).GetComponent<Bounceback> ().DelayedStart (0.3f);
					audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
					if (unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.activeSelf) {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (11).GetComponent<Bounceback> ().DelayedStart (0.3f);
					}
					if (unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.activeSelf) {
						unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (12).GetComponent<Bounceback> ().DelayedStart (0.3f);
					}
					unlockVehicleCanvas.transform.GetChild (1).transform.GetChild (13).GetComponent<Bounceback> ().DelayedStart (0.3f);
				} else {
					// An owned car becomes the current slot, and ChooseVehicleDelay moves on to
					// the stage screen.
					currentVehicle = vehicle;
					StartCoroutine (ChooseVehicleDelay ());

					string sname = "choose_stage_screen";
					Dictionary<string, object> eventData = new Dictionary<string, object>();
					eventData.Add("car_selected", DataManager._instance.vehicleTitle [DataManager.player.SelectedCar]);
					eventData.Add("new_car_available", DataManager._instance.availableVehicle);
					eventData.Add("new_level_available", DataManager._instance.availableStage);
                    eventData.Add("last_race_index", DataManager.player.RaceIndex);
                    eventData.Add("app_version", DataManager._instance.AppVersion);
                    GameHandler.LogEvent(sname, eventData);
                }
			} else {
				// Not centred yet: only the offset is set, and the snap in Update finishes the
				// scroll.
				vehicleTouchOffset = (vehicle) * -600;
			}
		}
	}

	/// <summary>
	/// Opens the achievements/leaderboards panel unless a transition, a pending purchase (canBuy)
	/// or the shop is active. The analytics event is logged even when the panel does not open.
	/// </summary>
	public void DisplayMore(){
		if (!DataManager._instance.transition) {
			if(!showAchievementsLeaderboards && !DataManager._instance.canBuy && !showBuyCanvas){
				StartCoroutine(MoreDisplay());
			}
		}
		string sname = "social_menu";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Opens the coin shop and logs where it was opened from. origin is a "screen,action" pair
	/// split on the comma. An empty origin, or the main-menu coin-button origin, is replaced with
	/// the current buyOrigin plus ",clicked_on_button".
	/// </summary>
	public void DisplayBuy(string origin){
		if (origin == string.Empty || origin == "coins_button_main_menu" + ",clicked_on_button") {
			origin = buyOrigin + ",clicked_on_button";
		}
		if (!DataManager._instance.transition) {
			if(!showAchievements && !showAchievementsLeaderboards){
				// Blocked while achievements or the social panel are open, or while the shop is
				// already showing.
				if (!showBuyCanvas) {
					StartCoroutine (BuyDisplay ());
				}
			}
		}

		string[] p = origin.Split (',');
		string sname = "buy_coins_screen";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("source_screen", p[0]);
		eventData.Add("source_action", p[1]);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Shortcut to the rewarded-video flow used by the coin bar.
	/// </summary>
	public void DisplayWatchVideo(){
		WatchVideo ();
	}

	public void ConfirmPurchase(){
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
	}

	/// <summary>
	/// Swaps the current screen for the social panel. It hides every carousel target at once, plays
	/// each visible screen's exit sound, and after 0.5 s reverses and disables whichever screens
	/// were still active before opening the panel.
	/// </summary>
	IEnumerator MoreDisplay(){
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		showVehicles = false;
		showStages = false;
		showUpgrades = false;
		moreCanvas.gameObject.SetActive (true);
		showAchievementsLeaderboards = true;
		if (vehicleCanvas.activeSelf) {
			audioSources.transform.GetChild (6).GetComponent<AudioSource> ().Play ();
		} 
		if (stageCanvas.activeSelf) {
			audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		} 
		if (upgradeCanvas.activeSelf) {
			audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		}
		yield return new WaitForSeconds (0.5f);
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		if (vehicleCanvas.activeSelf) {
			for (int a = 0; a < 5; a++) {
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse ();
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse ();
			}
			vehicleCanvas.gameObject.SetActive (false);
		} 
		if (stageCanvas.activeSelf) {
			for (int a = 0; a < 5; a++) {
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (9).GetComponent<Bounceback> ().animReverse ();
			}
			stageCanvas.transform.GetChild (1).GetChild (5).GetChild (3).GetComponent<Bounceback> ().animReverse ();
			stageCanvas.gameObject.SetActive (false);
			// Leaving the stage screen also closes any unlock-vehicle popup left active.
			unlockVehicleCanvas.gameObject.SetActive (false);
		} 
		if (upgradeCanvas.activeSelf) {
			for (int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
			}
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
			upgradeCanvas.gameObject.SetActive (false);
		}
		moreCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
		DataManager._instance.transition = false;
	}

	/// <summary>
	/// Swaps the current screen for the coin shop in the same way as MoreDisplay, but first closes
	/// any open popup through HidePopup. After 0.5 s the previous screens are disabled, the shop
	/// panel starts and its second part follows after another 0.5 s.
	/// </summary>
	IEnumerator BuyDisplay(){
		if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
		}
		if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
		}
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		showVehicles = false;
		showStages = false;
		showUpgrades = false;

		buyCanvas.gameObject.SetActive (true);
		showBuyCanvas = true;
		if (vehicleCanvas.activeSelf) {
			audioSources.transform.GetChild (6).GetComponent<AudioSource> ().Play ();
		} 
		if (stageCanvas.activeSelf) {
			audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		} 
		if (upgradeCanvas.activeSelf) {
			audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		}
		HidePopup ();
		yield return new WaitForSeconds(0.5f);
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		if (upgradeCanvas.activeSelf) {
			for (int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
			}
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
			upgradeCanvas.gameObject.SetActive (false);
		} 
		if (vehicleCanvas.activeSelf) {
			for (int a = 0; a < 5; a++) {
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse ();
				vehicleCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse ();
			}
			vehicleCanvas.gameObject.SetActive (false);
		} 
		if (stageCanvas.activeSelf) {
			for (int a = 0; a < 5; a++) {
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse ();
				stageCanvas.transform.GetChild (1).GetChild (a).GetChild (9).GetComponent<Bounceback> ().animReverse ();
			}
			stageCanvas.transform.GetChild (1).GetChild (5).GetChild (3).GetComponent<Bounceback> ().animReverse ();
			stageCanvas.gameObject.SetActive (false);
		}

		buyCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
		buyCanvas.transform.GetChild (2).GetComponent<Bounceback> ().DelayedStart(0.5f);
		DataManager._instance.transition = false;
	}

	public void DisplayLeaderboard () {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		Hyperion.Google.LeaderboardShow ();

		string sname = "leaderboards";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// With a signed-in social user the platform achievements screen opens. Otherwise the in-game
	/// achievements canvas is refreshed and toggled, open or closed, unless a transition is
	/// running.
	/// </summary>
	public void DisplayAchievements () {
		if (Social.localUser.authenticated) {
			Social.ShowAchievementsUI ();
		} else {
			UpdateAchievements ();
			if (!DataManager._instance.transition) {
				if (showAchievements) {
					audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
					StartCoroutine (AchievementsDoNotDisplay ());
				} else {
					audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
					StartCoroutine (AchievementsDisplay ());
				}
			}
		}
	}

	/// <summary>
	/// Opens the in-game achievements canvas: backdrop first, panel animation after 0.3 s, then the
	/// transition lock is released and the view is logged.
	/// </summary>
	IEnumerator AchievementsDisplay(){
		DataManager._instance.transition = true;
		achievementCanvas.SetActive (true);
		showAchievements = true;
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		yield return new WaitForSeconds (0.3f);
		achievementCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
		DataManager._instance.transition = false;

		string sname = "achievements";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Closes it in reverse order and disables the canvas after 0.3 s.
	/// </summary>
	IEnumerator AchievementsDoNotDisplay(){
		DataManager._instance.transition = true;
		showAchievements = false;
		achievementCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		yield return new WaitForSeconds (0.3f);
		achievementCanvas.SetActive (false);
		DataManager._instance.transition = false;
	}

	/// <summary>
	/// Vehicle-to-stage transition. It applies any pending jump to the available stage or a bonus
	/// stage, reverses the vehicle cards, and after 0.5 s swaps canvases, refreshes the stage cards
	/// and starts their staggered animations. It sets buyOrigin to "stage".
	/// </summary>
	IEnumerator ChooseVehicleDelay(){
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		// The jump is applied before the wait, so the stage carousel is already on the target slot
		// when it appears.
		if (jumpToStage) {
			stageTouchOffset = DataManager._instance.availableStageIndex * -600;
			currentStage = DataManager._instance.availableStageIndex;
			jumpToStage = false;
		}
		if (jumpToRewardedStage) {
			stageTouchOffset = rewardedStage * -600;
			currentStage = rewardedStage;
			jumpToRewardedStage = false;
		}
		showVehicles = false;
		for ( int a = 0; a < 5; a++) {
			vehicleCanvas.transform.GetChild (1).GetChild(a).GetChild (2).GetComponent<Bounceback> ().animReverse ();
			vehicleCanvas.transform.GetChild (1).GetChild(a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse ();
			vehicleCanvas.transform.GetChild (1).GetChild(a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse ();
		}
		audioSources.transform.GetChild (6).GetComponent<AudioSource> ().Play ();

		yield return new WaitForSeconds (0.5f);
		audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		// Aligns both carousels to their current slots before the stage canvas shows, so neither
		// screen snaps visibly.
		allignOffsets ();
		vehicleCanvas.gameObject.SetActive (false);
		stageCanvas.gameObject.SetActive (true);
		audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		stageCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
		showStages = true;
		DataManager._instance.transition = false;
		UpdateStagesOwned ();
		UpdateAchievements ();
		buyOrigin = "stage";
		// Same stagger as the vehicle cards. Child 9 of each stage card and child 3 of child 5
		// also animate in after 0.5 s.
		for (int a = 0; a < 5; a++) {
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().DelayedStart (0.5f);
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.5f);
			if (DataManager.player.StagesOwned[a]){
				stageCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().DelayedStart(0.8f);
				stageCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().DelayedStart(1.2f);
			}
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (9).GetComponent<Bounceback> ().DelayedStart (0.5f);
		}
		stageCanvas.transform.GetChild (1).GetChild (5).GetChild (3).GetComponent<Bounceback> ().DelayedStart (0.5f);
	}

	/// <summary>
	/// Starts the return to the vehicle carousel from any screen, unless a transition is running.
	/// </summary>
	public void ReturnToVehicles(){
		if (!DataManager._instance.transition) {
			StartCoroutine (ReturnToVehicleDelay ());
		}
	}

	/// <summary>
	/// Closes whichever of stages, social, shop and upgrades are active. After 0.5 s it disables
	/// them, re-enables the vehicle carousel, restarts its card animations, refreshes everything
	/// and logs the vehicle-screen event. The transition lock is held throughout.
	/// </summary>
	IEnumerator ReturnToVehicleDelay(){
		if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
		}
		if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
		}
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		// A pending jump puts the carousel on the next vehicle that can be unlocked.
		if (jumpToVehicle) {
			vehicleTouchOffset = DataManager._instance.availableVehicleIndex * -600;
			currentVehicle = DataManager._instance.availableVehicleIndex;
			jumpToVehicle = false;
		}
		// If the centred stage is not owned, the carousel returns to the saved car rather than the
		// last slot scrolled to.
		if (!DataManager.player.StagesOwned[currentStage]) {
			currentVehicle = DataManager.player.SelectedCar;
		}
		if (stageCanvas.activeSelf) {
			stageCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animReverse ();
			showStages = false;
			audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		}
		if (moreCanvas.activeSelf) {
			moreCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			showAchievementsLeaderboards = false;
		}
		if (buyCanvas.activeSelf) {
			buyCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			buyCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animReverse ();
			showBuyCanvas = false;
		}
		if (upgradeCanvas.activeSelf) {
			for (int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
			}
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
			showUpgrades = false;
		}
		// The short wait lets the exit animations finish before the canvases are swapped.
		yield return new WaitForSeconds (0.5f);
		vehicleCanvas.gameObject.SetActive (true);
		audioSources.transform.GetChild (6).GetComponent<AudioSource> ().Play ();
		if (stageCanvas.activeSelf) {
			stageCanvas.gameObject.SetActive (false);
		}
		if (moreCanvas.activeSelf) {
			moreCanvas.gameObject.SetActive (false);
		}
		if (buyCanvas.activeSelf) {
			buyCanvas.gameObject.SetActive (false);
		}
		if (upgradeCanvas.activeSelf) {
			upgradeCanvas.gameObject.SetActive (false);
		}
		showVehicles = true;
		buyOrigin = "vehicle";
		for (int a = 0; a < 5; a++) {
			vehicleCanvas.transform.GetChild (1).GetChild(a).GetChild (2).GetComponent<Bounceback> ().DelayedStart (0.5f);
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.5f);
			if (DataManager.player.VehiclesOwned[a]){
				vehicleCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().DelayedStart(0.8f);
				vehicleCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().DelayedStart(1.2f);
			}
		}
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		DataManager._instance.transition = false;

		string sname = "choose_vehicle_screen";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("new_car_available",DataManager._instance.availableVehicle);
		eventData.Add("new_level_available",DataManager._instance.availableStage);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Closes the coin shop unless a transition or a pending purchase (canBuy) is active, then
	/// refreshes ownership and badges so bought coins show at once.
	/// </summary>
	public void closeBuyCanvas(){
		if (!DataManager._instance.transition && !DataManager._instance.canBuy) {
			allignOffsets ();
			StartCoroutine (closeBuyCanvasDelay ());
			UpdateVehiclesOwned ();
			UpdateAchievements ();
			UpdateAvailableInfo ();
			UpdateStagesOwned ();
		}
	}

	public void closeMoreCanvas(){
		if (!DataManager._instance.transition) {
			allignOffsets ();
			StartCoroutine (closeMoreCanvasDelay ());
		}
	}

	/// <summary>
	/// Returns from the shop to the screen it was opened from. "vehicle" and "stage" go through the
	/// normal return coroutines. Any other value (upgrade) closes the shop here, waits 0.5 s and
	/// brings the upgrade cards back. canBuy is cleared in every case.
	/// </summary>
	IEnumerator closeBuyCanvasDelay(){
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();

		if (buyOrigin == "vehicle") {
			ReturnToVehicles ();
		} else if (buyOrigin == "stage") {
			ReturnToStages ();
		} else {
			DataManager._instance.transition = true;
			showBuyCanvas = false;
			buyCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			buyCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animReverse ();
			yield return new WaitForSeconds (0.5f);
			audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
			showUpgrades = true;
			upgradeCanvas.SetActive (true);
			for(int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().DelayedStart (0.3f);
			}
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().DelayedStart (0.3f);
			buyCanvas.gameObject.SetActive (false);
			DataManager._instance.transition = false;
		}
		DataManager._instance.canBuy = false;

	}

	/// <summary>
	/// Same routing for the social panel; the upgrade path also refreshes every ownership and badge
	/// display before the cards animate in.
	/// </summary>
	IEnumerator closeMoreCanvasDelay(){
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();

		if (buyOrigin == "vehicle") {
			ReturnToVehicles ();
		} else if (buyOrigin == "stage") {
			ReturnToStages ();
		} else {
			DataManager._instance.transition = true;
			showAchievementsLeaderboards = false;
			moreCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			yield return new WaitForSeconds (0.5f);
			audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
			showUpgrades = true;
			upgradeCanvas.SetActive (true);
			moreCanvas.SetActive (false);
			UpdateVehiclesOwned ();
			UpdateAchievements ();
			UpdateAvailableInfo ();
			UpdateStagesOwned ();
			for(int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().DelayedStart (0.3f);
			}
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().DelayedStart (0.3f);
			DataManager._instance.transition = false;
		}
	}

	/// <summary>
	/// Coin-shop pack button. It maps indices 0..3 to pack sizes and product ids; an index outside
	/// that range leaves the price "0" and 0 coins. The first tap on a pack selects it and logs a
	/// "show" event, and a second tap on the same pack hooks the callbacks, starts the purchase and
	/// logs "click purchase".
	/// </summary>
	public void BuyCoins(int index){
		string p = "0";
		int c = 0;
		switch (index) {
		case 0:
			c = 160000;
			productName = "160000 coins";
			p = Hyperion.Payment.getPrice("160000 coins");
			break;
		case 1:
			c = 600000;
			productName = "600000 coins";
			p = Hyperion.Payment.getPrice("600000 coins");
			break;
		case 2:
			c = 1500000;
			productName = "1500000 coins";
			p = Hyperion.Payment.getPrice("1500000 coins");
			break;
		case 3:
			c = 3000000;
			productName = "3000000 coins";
			p = Hyperion.Payment.getPrice("3000000 coins");
			break;
		}

		if (index != coinsSelectedIndex) {
			coinsSelectedIndex = index;
			// Parses the store's price text with the current culture's currency rules, so it
			// depends on the format the store returns.
			float severalDigitsPrice = float.Parse (p, System.Globalization.NumberStyles.Currency);
			string currency = "$";
			// Takes the last symbol character in the price text as the currency, for example "$"
			// from "$4.99", and falls back to "$" when none is found.
			for(int i=0; i < p.Length; i++) {
				if (char.IsSymbol(p[i])){
					currency = p.Substring(i,1);
				}
			}
			string sname = "coin_pack";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("price", severalDigitsPrice);
			eventData.Add("currency", currency);
			eventData.Add("coins_in_pack", c);
			eventData.Add("current_coins", DataManager.player.Gold);
            eventData.Add("last_race_index", DataManager.player.RaceIndex);
            eventData.Add("status", "show");
            GameHandler.LogEvent(sname, eventData);
        }else{
			// Consume runs when the plugin reports the purchase succeeded, and PurchaseComplete
			// runs when it reports the consume succeeded, so gold is credited only after both
			// steps.
			Hyperion.Payment.OnPurchaseSucceededEventOnce += Consume;
			Hyperion.Payment.OnConsumePurchaseSucceededOnce += PurchaseComplete;
			if(index == 0){
				productName = "160000 coins";
				// For each pack the plugin is asked to consume and then purchase the same product
				// id, and the badges and upgrade cards are refreshed at once.
				Hyperion.Payment.consumeProduct("160000 coins");
				Hyperion.Payment.purchaseProduct ("160000 coins");
				UpdateAvailableInfo();
				upgradeInfo ();
			} else if(index == 1){
				productName = "600000 coins";
				Hyperion.Payment.consumeProduct("600000 coins");
				Hyperion.Payment.purchaseProduct ("600000 coins");
				UpdateAvailableInfo();
				upgradeInfo ();
			}else if(index == 2){
				productName = "1500000 coins";
				Hyperion.Payment.consumeProduct("1500000 coins");
				Hyperion.Payment.purchaseProduct ("1500000 coins");
				UpdateAvailableInfo();
				upgradeInfo ();
			}else if(index == 3){
				productName = "3000000 coins";
				Hyperion.Payment.consumeProduct("3000000 coins");
				Hyperion.Payment.purchaseProduct ("3000000 coins");
				UpdateAvailableInfo();
				upgradeInfo ();
			}

			float severalDigitsPrice = float.Parse (p, System.Globalization.NumberStyles.Currency);
			string currency = "$";
			for(int i=0; i < p.Length; i++) {
				if (char.IsSymbol(p[i])){
					currency = p.Substring(i,1);
				}
			}
			string sname = "coin_pack";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("price", severalDigitsPrice);
			eventData.Add("currency", currency);
			eventData.Add("coins_in_pack", c);
			eventData.Add("current_coins", DataManager.player.Gold);
            eventData.Add("last_race_index", DataManager.player.RaceIndex);
            eventData.Add("status", "click purchase");
            GameHandler.LogEvent(sname, eventData);
        }
	}

	public void Consume(){
		StartCoroutine (ConsumeDelay ());
	}

	/// <summary>
	/// Asks the plugin to consume the current product every frame for up to 10 seconds, stopping
	/// early if Consumed turns true.
	/// </summary>
	IEnumerator ConsumeDelay(){
		float time = 0;
		Consumed = false;
		while (time < 10f && !Consumed) {
			time += Time.deltaTime;
			Hyperion.Payment.consumeProduct (productName);
			yield return null;
		}
	}

	/// <summary>
	/// Credits the pack chosen by the last BuyCoins tap (for example 600000 coins for index 1),
	/// shows a confirmation, logs the price and currency, updates the coin label and saves. If
	/// coinsSelectedIndex is outside 0..3, nothing is added.
	/// </summary>
	public void PurchaseComplete(){
		string p = "0";
		int c = 0;
		switch (coinsSelectedIndex) {
		case 0:
			c = 160000;
			productName = "160000 coins";
			p = Hyperion.Payment.getPrice("160000 coins");
			break;
		case 1:
			c = 600000;
			productName = "600000 coins";
			p = Hyperion.Payment.getPrice("600000 coins");
			break;
		case 2:
			c = 1500000;
			productName = "1500000 coins";
			p = Hyperion.Payment.getPrice("1500000 coins");
			break;
		case 3:
			c = 3000000;
			productName = "3000000 coins";
			p = Hyperion.Payment.getPrice("3000000 coins");
			break;
		}
		DataManager.player.Gold += c;
		ShowNotification ("Purchase complete!", "You've successfully completed your purchase!");
		float severalDigitsPrice = float.Parse (p, System.Globalization.NumberStyles.Currency);
		string currency = "$";
		for(int i=0; i < p.Length; i++) {
			if (char.IsSymbol(p[i])){
				currency = p.Substring(i,1);
			}
		}
		string sname = "coin_pack";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("price", severalDigitsPrice);
		eventData.Add("currency", currency);
		eventData.Add("coins_in_pack", c);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("status", "purchase complete");
        GameHandler.LogEvent(sname, eventData);
        coinsCanvas.transform.GetChild (0).GetChild (1).GetComponent<Text>().text = DataManager.player.Gold.ToString();
		DataManager.Save ();
	}

	/// <summary>
	/// Reports a failed purchase for the selected pack, logs it with the unchanged gold, refreshes
	/// the coin label and saves. No gold is added or taken.
	/// </summary>
	public void PurchaseFailed(string logMessage){
		ShowNotification ("Purchase failed!", "We couldn't complete your purchase!");
		string p = "0";
		int c = 0;
		switch (coinsSelectedIndex) {
		case 0:
			c = 160000;

			p = Hyperion.Payment.getPrice("160000 coins");
			break;
		case 1:
			c = 600000;

			p = Hyperion.Payment.getPrice("600000 coins");
			break;
		case 2:
			c = 1500000;

			p = Hyperion.Payment.getPrice("1500000 coins");
			break;
		case 3:
			c = 3000000;

			p = Hyperion.Payment.getPrice("3000000 coins");
			break;
		}
		float severalDigitsPrice = float.Parse (p, System.Globalization.NumberStyles.Currency);
		string currency = "$";
		for(int i=0; i < p.Length; i++) {
			if (char.IsSymbol(p[i])){
				currency = p.Substring(i,1);
			}
		}
		string sname = "coin_pack";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("price", severalDigitsPrice);
		eventData.Add("currency", currency);
		eventData.Add("coins_in_pack", c);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("status", "purchase failed");
        GameHandler.LogEvent(sname, eventData);
        coinsCanvas.transform.GetChild (0).GetChild (1).GetComponent<Text>().text = DataManager.player.Gold.ToString();
		DataManager.Save ();
	}

	public void PurchaseUnsupported(string logMessage) {
		ShowNotification ("Purchase not supported", "Unfortunately we've been unable to finish your request.");
	}

	/// <summary>
	/// Fills the four shop price labels from the store and asks the plugin to consume each product
	/// id. The updated flag makes this run once.
	/// </summary>
	public void UpdatePrices(){
		if (!updated) {
			updated = true;
			
			buyCanvas.transform.GetChild(1).GetChild(3).GetChild(4).GetChild(0).GetComponent<Text>().text = Hyperion.Payment.getPrice("160000 coins");
			buyCanvas.transform.GetChild(1).GetChild(4).GetChild(4).GetChild(0).GetComponent<Text>().text = Hyperion.Payment.getPrice("600000 coins");
			buyCanvas.transform.GetChild(1).GetChild(5).GetChild(4).GetChild(0).GetComponent<Text>().text = Hyperion.Payment.getPrice("1500000 coins");
			buyCanvas.transform.GetChild(1).GetChild(6).GetChild(4).GetChild(0).GetComponent<Text>().text = Hyperion.Payment.getPrice("3000000 coins");
			Hyperion.Payment.consumeProduct ("160000 coins");
			Hyperion.Payment.consumeProduct ("600000 coins");
			Hyperion.Payment.consumeProduct ("1500000 coins");
			Hyperion.Payment.consumeProduct ("3000000 coins");
		}
	}

	/// <summary>
	/// Tap on the stage carousel, with the same guards as chooseVehicle(): ignored after a drag or
	/// during transitions. It rounds the offset to the nearest slot and hands it to
	/// chooseStage(int).
	/// </summary>
	public void chooseStage(){
		if (fadeDeltaTouch <= .25f) {
			if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
			}
			if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
				audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
			}
			if (!DataManager._instance.transition) {
				DataManager.player.SelectedStage = Mathf.FloorToInt ((stageTouchOffset * -1 + 300) / 600f);
				if (DataManager.player.SelectedStage < 10) {
					chooseStage (DataManager.player.SelectedStage);
				}
			} else {
				if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
					audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
				}
				if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
					audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
				}
			}
		}
	}

	/// <summary>
	/// Stage version of chooseVehicle(int). It acts only within ±20 units of the slot: a locked
	/// stage opens the unlock popup (with a "+ " prefix on positive gold), and an owned stage moves
	/// to the upgrade panel through ChooseStageDelay and logs the upgrade-screen event.
	/// </summary>
	public void chooseStage(int stage){
		if (fadeDeltaTouch <= .25f) {
			DataManager.player.SelectedStage = stage;
			if (stageTouchOffset >= stage * -600 - 20 && stageTouchOffset <= stage * -600 + 20) {
				if (!DataManager.player.StagesOwned [DataManager.player.SelectedStage]) {
					unlockStageCanvas.gameObject.SetActive (true);
					audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
					unlockStageCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
					showPopup = true;
					unlockStageCanvas.transform.GetChild (1).transform.GetChild (2).GetComponent<Text> ().text = DataManager._instance.StageTitle [DataManager.player.SelectedStage];
					unlockStageCanvas.transform.GetChild (1).transform.GetChild (3).GetComponent<Image> ().sprite = stageThumbnails [DataManager.player.SelectedStage];
					if (DataManager.player.Gold <= 0) {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (5).GetComponent<Text> ().text = DataManager.player.Gold.ToString ();
					} else {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (5).GetComponent<Text> ().text = "+ " + DataManager.player.Gold;
					}
					unlockStageCanvas.transform.GetChild (1).transform.GetChild (7).GetComponent<Text> ().text = " " + DataManager._instance.StagePrice [DataManager.player.SelectedStage];
					if (DataManager._instance.StagePrice [DataManager.player.SelectedStage] <= DataManager.player.Gold) {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (0).gameObject.SetActive (true);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (1).gameObject.SetActive (false);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (9).gameObject.SetActive (true);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (10).gameObject.SetActive (false);
						if (DataManager.player.Gold - DataManager._instance.StagePrice [DataManager.player.SelectedStage] == 0) {
							unlockStageCanvas.transform.GetChild (1).transform.GetChild (9).GetComponent<Text> ().text = (DataManager.player.Gold - DataManager._instance.StagePrice [DataManager.player.SelectedStage]).ToString ();
						} else {
							unlockStageCanvas.transform.GetChild (1).transform.GetChild (9).GetComponent<Text> ().text = "+ " + (DataManager.player.Gold - DataManager._instance.StagePrice [DataManager.player.SelectedStage]);
						}
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.SetActive (true);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (false);
					} else {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (0).gameObject.SetActive (false);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (1).gameObject.SetActive (true);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (9).gameObject.SetActive (false);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (10).gameObject.SetActive (true);
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (10).GetComponent<Text> ().text = (DataManager.player.Gold - DataManager._instance.StagePrice [DataManager.player.SelectedStage]).ToString ();
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.SetActive (false);
						if (DataManager.player.VideosWatched < 5) {
							unlockStageCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (true);
						} else {
							unlockStageCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.SetActive (false);
						}
					}
					unlockStageCanvas.transform.GetChild (1).transform.GetChild (3).GetComponent<Bounceback> ().DelayedStart (0.3f);
					audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
					if (unlockStageCanvas.transform.GetChild (1).transform.GetChild (11).gameObject.activeSelf) {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (11).GetComponent<Bounceback> ().DelayedStart (0.3f);
					}
					if (unlockStageCanvas.transform.GetChild (1).transform.GetChild (12).gameObject.activeSelf) {
						unlockStageCanvas.transform.GetChild (1).transform.GetChild (12).GetComponent<Bounceback> ().DelayedStart (0.3f);
					}
					unlockStageCanvas.transform.GetChild (1).transform.GetChild (13).GetComponent<Bounceback> ().DelayedStart (0.3f);
				} else {
					currentStage = stage;
					StartCoroutine (ChooseStageDelay ());

					LogChooseStage();
				}
			} else {
				// Not centred: the snap in Update finishes the scroll, and the next tap selects.
				stageTouchOffset = stage*-600;
			}
		}
	}

	/// <summary>
	/// Logs the upgrade screen. For each of the car's four slots it picks the analytics key from
	/// the slot's upgrade type on the car prefab and checks whether the next level is affordable.
	/// It then reports levels, total levels left and whether any upgrade is affordable.
	/// </summary>
	public void LogChooseStage(){
		bool upgradesPossible = false;
		string[] upgradeLevelKeys = new string[4];
		for(int i = 0; i < 4; i++){
			if(DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [i] < DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [i])
			{
				// Next-level price = base price × (current level + 2)². A base of 100 at level 1
				// costs 900.
				int price = (int) (DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [i] * (Mathf.Pow(DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [i] + 2, 2)));
				if(DataManager.player.Gold >= price){
					upgradesPossible = true;
				}
			}

			// The four types are read from the car prefab's stat1..stat4, in the same order as the
			// upgrade slots.
			UpgradeType[] upgradeTypes = new UpgradeType[4];

			upgradeTypes[0] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat1;
			upgradeTypes[1] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat2;
			upgradeTypes[2] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat3;
			upgradeTypes[3] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat4;

			switch(upgradeTypes[i]){
			case UpgradeType.Engine:
				upgradeLevelKeys [i] = "current_engine_level";
				break;
			case UpgradeType.Suspensions:
				upgradeLevelKeys [i] = "current_suspension_level";
				break;
			case UpgradeType.Tracks:
				upgradeLevelKeys [i] = "current_tracks_level";
				break;
			case UpgradeType.Fuel:
				upgradeLevelKeys [i] = "current_fuel_level";
				break;
			case UpgradeType.AirControl:
				upgradeLevelKeys [i] = "current_air_control_level";
				break;
			case UpgradeType.Downforce:
				upgradeLevelKeys [i] = "current_downforce_level";
				break;
			case UpgradeType.FourByFour:
				upgradeLevelKeys [i] = "current_four_by_four_level";
				break;
			case UpgradeType.Chasis:
				upgradeLevelKeys [i] = "current_chasis_level";
				break;
			}
		}

		string sname = "vehicle_upgrade_screen";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar]);
		eventData.Add("stage_selected", DataManager._instance.stageTitle[DataManager.player.SelectedStage]);
		eventData.Add(upgradeLevelKeys [0], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [0]);
		eventData.Add(upgradeLevelKeys [1], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [1]);
		eventData.Add(upgradeLevelKeys [2], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [2]);
		eventData.Add(upgradeLevelKeys [3], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [3]);
		// Levels left is the sum over the four slots of maximum minus current; a fully upgraded
		// car reports 0.
		eventData.Add("upgrades_left", DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [0] - DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [0] +
		DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [1] - DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [1] +
		DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [2] - DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [2] +
		DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [3] - DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [3]);
		eventData.Add("upgrade_possible", upgradesPossible);
		eventData.Add("new_car_available",DataManager._instance.availableVehicle);
		eventData.Add("new_level_available",DataManager._instance.availableStage);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Stage-to-upgrade transition. It reverses the stage cards, and after 0.5 s hides the stages
	/// canvas, shows the upgrade panel filled for the selected car, clears the message label (child
	/// 8) and animates the four cards in. It sets buyOrigin to "upgrade". The click sound is
	/// skipped when the call comes from Start after a race.
	/// </summary>
	IEnumerator ChooseStageDelay(){
		if (!DataManager._instance.backFromLevel) {
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		}
		DataManager._instance.transition = true;
		audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		showStages = false;
		for (int a = 0; a < 5; a++) {
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetComponent<Bounceback> ().animReverse();
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (1).GetComponent<Bounceback> ().animReverse();
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (2).GetChild (2).GetComponent<Bounceback> ().animReverse();
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (9).GetComponent<Bounceback> ().animReverse();
		}
		stageCanvas.transform.GetChild (1).GetChild (5).GetChild (3).GetComponent<Bounceback> ().animReverse();
		yield return new WaitForSeconds (0.5f);
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		allignOffsets ();
		// This hides stagesCanvas, the separate stages object, while stageCanvas itself is left as
		// it is.
		stagesCanvas.gameObject.SetActive (false);
		upgradeCanvas.gameObject.SetActive (true);
		// One-time hint bubble for a player who has never upgraded the first car's first slot.
		if(shouldShowUpgradeInfo && DataManager.player.VehiclesUpgrades[0][0] == 0){
			ShowInfoBubble();
			shouldShowUpgradeInfo = false;
		}
		upgradeInfo ();
		upgradeCanvas.transform.GetChild(0).transform.GetChild(8).GetComponent<Text>().text = string.Empty;
		upgradeCanvas.transform.GetChild(0).transform.GetChild(8).GetComponent<Bounceback>().animReverse();
		showUpgrades = true;
		DataManager._instance.transition = false;
		buyOrigin = "upgrade";
		for (int a = 1; a < 5; a++) {
			upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().DelayedStart (0.3f);
		}
		audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
		upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().DelayedStart (0.3f);
	}

	/// <summary>
	/// Starts the return to the stage carousel unless a transition is running.
	/// </summary>
	public void ReturnToStages(){
		if (!DataManager._instance.transition) {
			StartCoroutine (ReturnToStageDelay ());
		}
	}

	/// <summary>
	/// Logs the stage screen, applies any pending jump to the available stage, closes the upgrade,
	/// social and shop panels, and after 0.5 s refreshes everything and restarts the stage card
	/// animations.
	/// </summary>
	IEnumerator ReturnToStageDelay(){
		string sname = "choose_stage_screen";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar]);
		eventData.Add("new_car_available",DataManager._instance.availableVehicle);
		eventData.Add("new_level_available",DataManager._instance.availableStage);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
		if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
		}
		if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
		}
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		if (jumpToStage) {
			stageTouchOffset = DataManager._instance.availableStageIndex * -600;
			currentStage = DataManager._instance.availableStageIndex;
			jumpToStage = false;
		}
		if (upgradeCanvas.activeSelf) {
			for (int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
			}
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
			showUpgrades = false;
			audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		}
		if (moreCanvas.activeSelf) {
			moreCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			showAchievementsLeaderboards = false;
		}
		if (buyCanvas.activeSelf) {
			buyCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			buyCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animReverse ();
			showBuyCanvas = false;
		}
		stageCanvas.SetActive (true);
		yield return new WaitForSeconds (0.5f);
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		audioSources.transform.GetChild (7).GetComponent<AudioSource> ().Play ();
		if (upgradeCanvas.activeSelf) {
			upgradeCanvas.SetActive (false);
		}
		if (moreCanvas.activeSelf) {
			moreCanvas.SetActive (false);
		}
		if (buyCanvas.activeSelf) {
			buyCanvas.SetActive (false);
		}
		showStages = true;
		buyOrigin = "stage";
		for (int a = 0; a < 5; a++) {
			stageCanvas.transform.GetChild (1).GetChild(a).GetChild (2).GetComponent<Bounceback> ().DelayedStart (0.5f);
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.5f);
			if (DataManager.player.StagesOwned[a]){
				stageCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(1).GetComponent<Bounceback>().DelayedStart(0.8f);
				stageCanvas.transform.GetChild(1).GetChild(a).GetChild(2).GetChild(2).GetComponent<Bounceback>().DelayedStart(1.2f);
			}
			stageCanvas.transform.GetChild (1).GetChild (a).GetChild (9).GetComponent<Bounceback> ().DelayedStart (0.5f);
		}
		stageCanvas.transform.GetChild (1).GetChild (5).GetChild (3).GetComponent<Bounceback> ().DelayedStart (0.5f);
		DataManager._instance.transition = false;
		// If the stage frame had been animated out, it is snapped to its finished state so the
		// frame is not left missing.
		if (stageCanvas.transform.GetChild (2).GetComponent<Bounceback> ().AnimatedOut) {
			stageCanvas.transform.GetChild (2).GetComponent<Bounceback> ().AnimSnapToEnd();
		}
	}

	/// <summary>
	/// Marks the selected stage owned, takes its price from gold, raises the stage purchase count
	/// in achievement slots 4 and 5, refreshes all displays, logs and saves. Gold is not checked
	/// here; the popup offers the unlock option only when the price is within gold.
	/// </summary>
	public void buyStage () { 
		DataManager.player.StagesOwned [DataManager.player.SelectedStage] = true;
		DataManager.player.Gold -= DataManager._instance.StagePrice [DataManager.player.SelectedStage];
		stagesBought++;
		// Slots 4 and 5 share one count, so both stage-purchase achievements move together.
		for(var i = 4; i < 6; i++) {
			DataManager.player.achievementsAmount [i] = stagesBought;
		}
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		string sname = "stage_bought";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("stage_name",DataManager._instance.stageTitle[DataManager.player.SelectedStage]);
		eventData.Add("stage_cost",DataManager._instance.stagePrice[DataManager.player.SelectedStage]);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
        DataManager.Save ();
	}
	
	/// <summary>
	/// Vehicle version of buyStage. It writes the purchase count to achievement slots 6 and 7 and
	/// also relies on the popup offering the option only when the price is affordable.
	/// </summary>
	public void buyVehicle (){ 
		DataManager.player.VehiclesOwned [DataManager.player.SelectedCar] = true;
		DataManager.player.Gold -= DataManager._instance.VehiclePrice [DataManager.player.SelectedCar];
		vehiclesBought++;
		for (var i = 6; i < 8; i++) {
			DataManager.player.achievementsAmount [i] = vehiclesBought;
		}
		UpdateAvailableInfo ();
		UpdateVehiclesOwned ();
		UpdateAchievements ();
		string sname = "car_bought";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("car_name",DataManager._instance.vehicleTitle[DataManager.player.SelectedCar]);
		eventData.Add("car_cost",DataManager._instance.vehiclePrice[DataManager.player.SelectedCar]);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
        DataManager.Save ();
	}

	/// <summary>
	/// Starts the race for the selected stage. It closes settings and stops the delayed sounds
	/// first. It is blocked while the upgrade popup is open, during transitions, or while a load is
	/// already running; otherwise it animates the upgrade cards out and starts DelayedLoad.
	/// </summary>
	public void loadLevel(){
		if(settingsOpen){
			showSettings();
		}
		if (audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Stop ();
		}
		if (audioSources.transform.GetChild (10).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (10).GetComponent<AudioSource> ().Stop ();
		}
		if (!upgradeVehicleCanvas.activeSelf && !DataManager._instance.transition && !currentlyStarting) {
			currentlyStarting = true;
			StartCoroutine (DelayedLoad (DataManager.player.SelectedStage+1));
			for (int a = 1; a < 5; a++) {
				upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
			}
			upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
			upgradeCanvas.transform.GetChild(0).transform.GetChild(8).GetComponent<Text>().text = string.Empty;
			upgradeCanvas.transform.GetChild(0).transform.GetChild(8).GetComponent<Bounceback>().animReverse();
		}
	}

	/// <summary>
	/// Picks a random loading text, starts the overlay fade and background scroll, waits 0.5 s for
	/// them, then hands over to LoadForReal and releases currentlyStarting.
	/// </summary>
	IEnumerator DelayedLoad(int number){
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager._instance.transition = true;
		fadeOut = true;
		// The chosen index is stored on DataManager, so Start shows the same loading text when the
		// menu comes back.
		DataManager.selectedLoadingText = UnityEngine.Random.Range(0, PrefabManager.Instance.loadingTexts.Length);
		fadeImage.GetComponent<Image> ().sprite = PrefabManager.Instance.loadingTexts [DataManager.selectedLoadingText];
		Camera.main.transform.GetChild(0).GetChild(0).GetComponent<S_VerticalParallax> ().ScrollDown();
		yield return new WaitForSeconds (0.5f);
		LoadForReal (number);
		currentlyStarting = false;
		for (int a = 1; a < 5; a++) {
			upgradeCanvas.transform.GetChild(0).GetChild(a).GetChild(1).GetComponent<Bounceback> ().animReverse ();
		}
		upgradeCanvas.transform.GetChild (0).GetChild (7).GetComponent<Bounceback> ().animReverse ();
	}
	
	/// <summary>
	/// Saves, disables every menu canvas and the coin bar, forces a garbage collection before the
	/// level builds, asks GameHandler to start the level and stops the menu music.
	/// </summary>
	void LoadForReal(int number){
		DataManager.Save ();
		coinsText.transform.root.gameObject.SetActive (false);
		vehicleCanvas.SetActive (false);
		stageCanvas.SetActive (false);
		upgradeCanvas.SetActive (false);
		moreCanvas.SetActive (false);
		achievementCanvas.SetActive (false);
		settingsCanvas.SetActive (false);
		unlockVehicleCanvas.SetActive (false);
		unlockStageCanvas.SetActive (false);
		upgradeVehicleCanvas.SetActive (false);
		coinsCanvas.transform.GetChild (0).GetComponent<Bounceback>().animReverse();
		coinsCanvas.transform.GetChild (2).GetComponent<Bounceback>().animReverse();
		System.GC.Collect();
		gh.GetComponent<GameHandler> ().StartLevel ();
		menuMusic.GetComponent<AudioSource> ().Stop ();
	}
	
	/// <summary>
	/// Toggles the settings drop-down inside the coin bar, playing its open or close animation with
	/// a click.
	/// </summary>
	public void showSettings(){
		if (!settingsOpen) {
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
			settingsOpen = true;
			coinsCanvas.transform.GetChild (2).transform.GetChild (1).GetComponent<Bounceback>().animStart ();
		} else {
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
			settingsOpen = false;
			coinsCanvas.transform.GetChild (2).transform.GetChild (1).GetComponent<Bounceback>().animReverse ();
		}
	}

	/// <summary>
	/// Rebuilds the four upgrade cards for the selected car. Each card shows its level, and a maxed
	/// card loses its price, disables its button and shows the max marker (child 7). Other cards
	/// show the next price and affordability. It also caches each slot's icon, name and description
	/// for the upgrade popup.
	/// </summary>
	public void upgradeInfo() {
		UpgradeType[] upgradeTypes = new UpgradeType[4];
		upgradeSprites = new Sprite[4];
		upgradeStrings = new string[4];
		upgradeDesc = new string[4];
		upgradeCanvas.transform.GetChild(0).transform.GetChild(6).GetComponent<Text>().text=DataManager._instance.vehicleTitle[DataManager.player.SelectedCar];
		upgradeTypes[0] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat1;
		upgradeTypes[1] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat2;
		upgradeTypes[2] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat3;
		upgradeTypes[3] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat4;
		for (int a = 0; a < 4; a++) {
			// Reaching the maximum exactly counts as maxed, and the button is made
			// non-interactive.
			if (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [a] == DataManager._instance.vehiclesUpgradesMax[DataManager.player.SelectedCar][a]) {
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(2).GetComponent<Text>().text = "Level " + DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [a] + " / " + DataManager._instance.vehiclesUpgradesMax[DataManager.player.SelectedCar][a];
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(3).GetComponent<Text>().text = string.Empty;
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(4).gameObject.SetActive(false);
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).GetComponent<Button>().interactable=false;
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(5).gameObject.SetActive(false);
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(6).gameObject.SetActive(false);
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(7).gameObject.SetActive(true);
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetComponent<Image>().sprite = spikySprites[0];
			}else{
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(2).GetComponent<Text>().text = "Level " + DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [a] + " / " + DataManager._instance.vehiclesUpgradesMax[DataManager.player.SelectedCar][a];
				// Same price formula as LogChooseStage: a base of 50 at level 0 gives 50 × 2² =
				// 200.
				int upgradeCost = (int)(DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [a] * (Mathf.Pow(DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [a] + 2, 2)));
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(3).GetComponent<Text>().text = upgradeCost.ToString();
				// The card's frame sprite shows affordability: spikySprites[1] when the gold
				// covers the price, spikySprites[0] when it does not or the slot is maxed.
				if(DataManager.player.Gold < upgradeCost){
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(5).gameObject.SetActive(false);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(6).gameObject.SetActive(true);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(7).gameObject.SetActive(false);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetComponent<Image>().sprite = spikySprites[0];
				} else {
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(5).gameObject.SetActive(true);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(6).gameObject.SetActive(false);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(7).gameObject.SetActive(false);
					upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetComponent<Image>().sprite = spikySprites[1];
				}
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).GetComponent<Button>().interactable=true;
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(4).gameObject.SetActive(true);
			}
			switch (upgradeTypes [a]) {
			case UpgradeType.Engine:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Engine";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[0];
				upgradeSprites[a]=upgradeImages[0];
				upgradeStrings[a]="Engine";
				upgradeDesc[a]=upgradeDescription[0];
				break;
			case UpgradeType.Suspensions:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Suspension";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[1];
				upgradeSprites[a]=upgradeImages[1];
				upgradeStrings[a]="Suspension";
				upgradeDesc[a]=upgradeDescription[1];
				break;
			case UpgradeType.Tracks:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Tracks";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[2];
				upgradeSprites[a]=upgradeImages[2];
				upgradeStrings[a]="Tracks";
				upgradeDesc[a]=upgradeDescription[2];
				break;
			case UpgradeType.AirControl:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Air control";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[3];
				upgradeSprites[a]=upgradeImages[3];
				upgradeStrings[a]="Air control";
				upgradeDesc[a]=upgradeDescription[3];
				break;
			case UpgradeType.Fuel:
				// The car at index 5 shows its fuel slot as "Battery", with its own icon and text.
				if (DataManager.player.SelectedCar == 5) {
					upgradeCanvas.transform.GetChild (0).GetChild (a + 1).transform.GetChild (0).GetComponent<Text> ().text = "Battery";
					upgradeCanvas.transform.GetChild (0).GetChild (a + 1).transform.GetChild (1).GetChild (0).GetComponent<Image> ().sprite = upgradeImages [8];
					upgradeSprites [a] = upgradeImages [8];
					upgradeStrings [a] = "Battery";
					upgradeDesc [a] = upgradeDescription [8];
				} else {
					upgradeCanvas.transform.GetChild (0).GetChild (a + 1).transform.GetChild (0).GetComponent<Text> ().text = "Fuel";
					upgradeCanvas.transform.GetChild (0).GetChild (a + 1).transform.GetChild (1).GetChild (0).GetComponent<Image> ().sprite = upgradeImages [4];
					upgradeSprites [a] = upgradeImages [4];
					upgradeStrings [a] = "Fuel";
					upgradeDesc [a] = upgradeDescription [4];
				}
				break;
			case UpgradeType.Chasis:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Chasis";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[5];
				upgradeSprites[a]=upgradeImages[5];
				upgradeStrings[a]="Chasis";
				upgradeDesc[a]=upgradeDescription[5];
				break;
			case UpgradeType.Downforce:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "Downforce";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[6];
				upgradeSprites[a]=upgradeImages[6];
				upgradeStrings[a]="Downforce";
				upgradeDesc[a]=upgradeDescription[6];
				break;
			case UpgradeType.FourByFour:
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(0).GetComponent<Text>().text = "4WD";
				upgradeCanvas.transform.GetChild(0).GetChild(a+1).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite=upgradeImages[7];
				upgradeSprites[a]=upgradeImages[7];
				upgradeStrings[a]="4WD";
				upgradeDesc[a]=upgradeDescription[7];
				break;
			}
		}
	}

	/// <summary>
	/// Opens the upgrade popup for slot i. It fills name, icon and description from the upgradeInfo
	/// caches, sets buy or video state through updateUpgradeBuyInfo, shows level, gold and price,
	/// and staggers the inner animations by 0.3 s.
	/// </summary>
	public void chooseUpgrade(int i) {
		audioSources.transform.GetChild (8).GetComponent<AudioSource> ().Play ();
		upgrade = i;
		upgradeVehicleCanvas.gameObject.SetActive (true);
		showPopup = true;
		upgradeVehicleCanvas.transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (1).GetComponent<Text> ().text = upgradeStrings [upgrade];
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (2).GetComponent<Image> ().sprite = upgradeSprites [upgrade];
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (13).GetComponent<Text> ().text = upgradeDesc [upgrade];
		updateUpgradeBuyInfo ();
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (14).GetComponent<Text> ().text = "Level " + DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [i] + " / " + DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [i];
		if (DataManager.player.Gold <= 0) {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).GetComponent<Text> ().text = DataManager.player.Gold.ToString ();
		} else {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).GetComponent<Text> ().text = " " + DataManager.player.Gold;
		}
		// The price label uses the same base × (level + 2)² formula without a cast to int, so it
		// is formatted as a float.
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (6).GetComponent<Text> ().text = " " + DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [i] * (Mathf.Pow (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [i] + 2, 2));
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (2).GetComponent<Bounceback> ().DelayedStart (0.3f);
		audioSources.transform.GetChild (9).GetComponent<AudioSource> ().PlayDelayed (0.3f);
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (14).GetComponent<Bounceback> ().DelayedStart (0.3f);
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (2).GetComponent<Bounceback> ().DelayedStart (0.3f);
		if (upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).gameObject.activeSelf) {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).GetComponent<Bounceback> ().DelayedStart (0.3f);
		}
		if (upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (15).gameObject.activeSelf) {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (15).GetComponent<Bounceback> ().DelayedStart (0.3f);
		}
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (10).GetComponent<Bounceback> ().DelayedStart (0.3f);
	}

	/// <summary>
	/// Sets the popup's buy state for the chosen slot. A maxed slot hides the price and buy
	/// elements and shows the maxed marker (children 16 and 17). Otherwise it refreshes the texts
	/// and shows either the buy option (children 11 and 15) or the shortfall state with an optional
	/// video button.
	/// </summary>
	public void updateUpgradeBuyInfo(){
		if (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade] == DataManager._instance.vehiclesUpgradesMax[DataManager.player.SelectedCar][upgrade]) {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (15).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (16).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (16).GetComponent<Bounceback> ().DelayedStart (0.1f);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (0).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (11).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (17).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (14).GetComponent<Text> ().text = "Level " + DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade] + " / " + DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [upgrade];
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (3).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (5).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (6).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (8).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (12).gameObject.SetActive (false);
		} else {
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (3).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (5).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (6).gameObject.SetActive (true);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (17).gameObject.SetActive (false);
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (1).GetComponent<Text> ().text = upgradeStrings [upgrade];
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (2).GetComponent<Image> ().sprite = upgradeSprites [upgrade];
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (13).GetComponent<Text> ().text = upgradeDesc [upgrade];
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (14).GetComponent<Text> ().text = "Level " + DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade] + " / " + DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar] [upgrade];
			if (DataManager.player.Gold <= 0) {
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).GetComponent<Text> ().text = DataManager.player.Gold.ToString ();
			} else {
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (4).GetComponent<Text> ().text = "+ " + DataManager.player.Gold;
			}
			upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (6).GetComponent<Text> ().text = " " + DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [upgrade] * (Mathf.Pow (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade] + 2, 2));
			// Affordable when base × (level + 2)² is at most the current gold; an exact match
			// counts as affordable.
			if (DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [upgrade] * (Mathf.Pow (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade] + 2, 2)) <= DataManager.player.Gold) {
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).gameObject.SetActive (false);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (15).gameObject.SetActive (true);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (16).gameObject.SetActive (false);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (0).gameObject.SetActive (false);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (11).gameObject.SetActive (true);
			} else {
				// The video button (child 9) appears only while fewer than 5 videos have been
				// watched.
				if (DataManager.player.VideosWatched < 5) {
					upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).gameObject.SetActive (true);
					upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).GetComponent<Bounceback> ().DelayedStart (0.1f);
				} else {
					upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (9).gameObject.SetActive (false);
				}
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (15).gameObject.SetActive (false);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (16).gameObject.SetActive (false);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (0).gameObject.SetActive (true);
				upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (11).gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Button handler for a paid upgrade of the chosen slot.
	/// </summary>
	public void buyUpgrade(){
		buyUpgrade (false);
	}

	/// <summary>
	/// Raises the chosen slot of the selected car by one level and charges for it unless free is
	/// true. It refreshes the cards and the popup, counts a fully upgraded car for achievements,
	/// logs the new levels and saves. Gold is not checked here, so paid calls rely on the popup
	/// offering purchase only when affordable.
	/// </summary>
	public void buyUpgrade(bool free) {
		string upgradeString = string.Empty;
		// The price is taken before the level rises, so the log records what was paid. Base 100 at
		// level 2 gives 100 × 16 = 1600.
		int upgradeCost = (int) (DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [upgrade] * (Mathf.Pow(DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade]+2 , 2)));
		string[] upgradeLevelKeys = new string[4];
		// Builds the analytics keys for all four slots from the prefab's upgrade types, and names
		// the chosen slot's type for upgrade_type.
		for(int i = 0; i < 4; i++){
			UpgradeType[] upgradeTypes = new UpgradeType[4];

			upgradeTypes[0] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat1;
			upgradeTypes[1] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat2;
			upgradeTypes[2] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat3;
			upgradeTypes[3] = DataManager._instance.carsPrefabs[DataManager.player.SelectedCar].GetComponent<SimpleControlVehicle>().stat4;

			switch(upgradeTypes[i]){
			case UpgradeType.Engine:
				upgradeLevelKeys [i] = "current_engine_level";
				if(i == upgrade){
					upgradeString = "engine";
				}
				break;
			case UpgradeType.Suspensions:
				upgradeLevelKeys [i] = "current_suspension_level";
				if(i == upgrade){
					upgradeString = "suspension";
				}
				break;
			case UpgradeType.Tracks:
				upgradeLevelKeys [i] = "current_tracks_level";
				if(i == upgrade){
					upgradeString = "tracks";
				}
				break;
			case UpgradeType.Fuel:
				upgradeLevelKeys [i] = "current_fuel_level";
				if(i == upgrade){
					upgradeString = "fuel";
				}
				break;
			case UpgradeType.AirControl:
				upgradeLevelKeys [i] = "current_air_control_level";
				if(i == upgrade){
					upgradeString = "air_control";
				}
				break;
			case UpgradeType.Downforce:
				upgradeLevelKeys [i] = "current_downforce_level";
				if(i == upgrade){
					upgradeString = "downforce";
				}
				break;
			case UpgradeType.FourByFour:
				upgradeLevelKeys [i] = "current_four_by_four_level";
				if(i == upgrade){
					upgradeString = "four_by_four";
				}
				break;
			case UpgradeType.Chasis:
				upgradeLevelKeys [i] = "current_chasis_level";
				if(i == upgrade){
					upgradeString = "chasis";
				}
				break;
			}
		}

		// Restarts the ring effect that Update plays after a purchase.
		upgradeVehicleCanvasAnimFloat = 0;
		
		
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (14).GetComponent<Bounceback> ().animStart ();
		upgradeVehicleCanvas.transform.GetChild (2).transform.GetChild (2).GetComponent<Bounceback> ().animStart ();
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][upgrade]++;
		if (!free) {
			// Uses (new level + 1)², which equals (old level + 2)², so the amount taken matches
			// upgradeCost: after a rise from 2 to 3, 100 × 4² = 1600.
			DataManager.player.Gold = (int)(DataManager.player.Gold - DataManager._instance.vehiclesUpgradesPrice [DataManager.player.SelectedCar] [upgrade] * (Mathf.Pow (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade]+1 , 2)));
		}
		UpdateAvailableInfo ();
		upgradeInfo ();
		if (!free) {
			updateUpgradeBuyInfo ();
		}
		audioSources.transform.GetChild (11).GetComponent<AudioSource> ().Play ();
		// When all four slots are at their maximum after this purchase, the full-upgrade count
		// rises and is written to achievement slots 8 and 9.
		if (DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][0] == DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][0] && DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][1] == DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][1] && DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][2] == DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][2] && DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][3] == DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][3]) {
			vehiclesFullyUpgraded++;
			for (var i = 8; i < 10; i++) {
				DataManager.player.achievementsAmount [i] = vehiclesFullyUpgraded;
				UpdateAchievements ();
			}
		}
		string sname = "vehicle_upgrade_bought";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar]);
		eventData.Add(upgradeLevelKeys[0], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [0]);
		eventData.Add(upgradeLevelKeys[1], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [1]);
		eventData.Add(upgradeLevelKeys[2], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [2]);
		eventData.Add(upgradeLevelKeys[3], DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [3]);
		eventData.Add("upgrade_type", upgradeString);
		eventData.Add("upgrade_cost", upgradeCost);
		eventData.Add("upgrade_new_level", DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar] [upgrade]);
		eventData.Add("current_coins", DataManager.player.Gold);
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
        recentlyUpgraded = true;
		DataManager.Save ();
	}

	/// <summary>
	/// Puts both carousels exactly on their current slots and moves the panels there at once,
	/// keeping their Y. It is called before screen swaps so no snap animation shows.
	/// </summary>
	public void allignOffsets(){
		stageTouchOffset = currentStage*-600;
		vehicleTouchOffset = currentVehicle*-600;
		stages.transform.localPosition = stagesOrigin + new Vector3(stageTouchOffset, stages.transform.localPosition.y, 0f);
		vehicles.transform.localPosition = vehiclesOrigin + new Vector3(vehicleTouchOffset, vehicles.transform.localPosition.y, 0f);
	}
	
	/// <summary>
	/// Adds coins to both gold and lifetime earnings, then refreshes the cards and badges. An
	/// amount of -1 resets both to 0. Nothing is saved here.
	/// </summary>
	public void addCoin(int amount){
		if (amount == -1) {
			DataManager.player.Gold = 0;
			DataManager.player.coinsEarned = 0;
		} else {
			DataManager.player.coinsEarned += amount;
			DataManager.player.Gold += amount;
		}
		upgradeInfo ();
		UpdateAvailableInfo ();
	}

	/// <summary>
	/// Marks stages 1..4 owned, leaving stage 0 as it is, and refreshes the displays without
	/// saving.
	/// </summary>
	public void unlockAllStages(){
		for (int a = 1; a < 5; a++) {
			if (!DataManager.player.StagesOwned[a]){
				DataManager.player.StagesOwned[a] = true;
			}
		}
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		UpdateAchievements ();
	}

	/// <summary>
	/// Vehicle version of unlockAllStages for cars 1..4.
	/// </summary>
	public void unlockAllVehicles(){
		for (int a = 1; a < 5; a++) {
			if (!DataManager.player.VehiclesOwned[a]){
				DataManager.player.VehiclesOwned[a] = true;
			}
		}
		UpdateAvailableInfo ();
		UpdateVehiclesOwned ();
		UpdateAchievements ();
	}

	/// <summary>
	/// Marks stages 1..4 unowned; stage 0 stays owned. Like the unlock helpers, it does not save.
	/// </summary>
	public void lockAllStages(){
		for (int a = 1; a < 5; a++) {
			if (DataManager.player.StagesOwned[a]){
				DataManager.player.StagesOwned[a] = false;
			}
		}
		UpdateAvailableInfo ();
		UpdateStagesOwned ();
		UpdateAchievements ();
	}
	
	public void lockAllVehicles(){
		for (int a = 1; a < 5; a++) {
			if (DataManager.player.VehiclesOwned[a]){
				DataManager.player.VehiclesOwned[a] = false;
			}
		}
		UpdateAvailableInfo ();
		UpdateVehiclesOwned ();
		UpdateAchievements ();
	}

	/// <summary>
	/// Sets all four slots of the selected car to their maximum and refreshes the cards. It does
	/// not update the achievement counters and does not save.
	/// </summary>
	public void upgradeVehicle(){
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][0] = DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][0];
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][1] = DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][1];
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][2] = DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][2];
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][3] = DataManager._instance.vehiclesUpgradesMax [DataManager.player.SelectedCar][3];

		upgradeInfo ();
	}

	/// <summary>
	/// Resets all four slots of the selected car to level 0 and refreshes the cards, without
	/// saving.
	/// </summary>
	public void downgradeVehicle(){
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][0] = 0; //Sets the first upgrade to 0
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][1] = 0; //Sets the second upgrade to 0
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][2] = 0; //Sets the third upgrade to 0
		DataManager.player.VehiclesUpgrades [DataManager.player.SelectedCar][3] = 0; //Sets the fourth upgrade to 0

		upgradeInfo ();
	}


	/// <summary>
	/// Handles the "new stage available" badge. On the stage screen it scrolls to the available
	/// stage. From upgrades it returns to stages with a jump. From vehicles it first falls back to
	/// an owned car if needed and then moves on to stages with a jump. The click is logged in every
	/// case.
	/// </summary>
	public void jumpToAvailableStage(){
		if (stageCanvas.activeSelf) {
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
			stageTouchOffset = DataManager._instance.availableStageIndex * -600;
		} else {
			if(upgradeCanvas.activeSelf){
				audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
				jumpToStage = true;
				ReturnToStages ();
			}else if(vehicleCanvas.activeSelf){
				// If the selected car is locked, the search walks down to the nearest owned car
				// and selects it, so the stage screen opens with a car the player can drive.
				if(!DataManager.player.VehiclesOwned[DataManager.player.SelectedCar]){
					for (int a = DataManager.player.SelectedCar; a >= 0; a--) {
						if(DataManager.player.VehiclesOwned[a]){
							print(a);
							chooseVehicle(a);
							break;
						}
					}
					audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
					jumpToStage = true;
					vehicleTouchOffset = DataManager.player.SelectedCar * -600;
					chooseVehicle (DataManager.player.SelectedCar);
				}else{
					audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
					jumpToStage = true;
					chooseVehicle ();
					// Closes any unlock popup that chooseVehicle() opened, since the jump leaves
					// the vehicle screen.
					unlockVehicleCanvas.SetActive (false);
				}
			}
		}
		string sname = "popup_buton_click";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("unlock_type", "level");
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }
	
	/// <summary>
	/// Handles the "new vehicle available" badge. On the vehicle screen it scrolls to and selects
	/// that car. From the stage or upgrade screens it returns to vehicles with a jump request,
	/// after first resetting the stage carousel to the saved stage if the centred stage is locked.
	/// </summary>
	public void jumpToAvailableVehicle(){
		if (vehicleCanvas.activeSelf) {
			vehicleTouchOffset = DataManager._instance.availableVehicleIndex * -600;
			currentVehicle = DataManager._instance.availableVehicleIndex;
			DataManager.player.SelectedCar = currentVehicle;
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		} else if (stageCanvas.activeSelf) {
			if (!DataManager.player.StagesOwned [currentStage]) {
				audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
				jumpToVehicle = true;
				currentStage = DataManager.player.SelectedStage;
				stageTouchOffset = DataManager.player.SelectedStage*-600;
				ReturnToVehicles ();
			} else{
				audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
				jumpToVehicle = true;
				ReturnToVehicles ();
			}
		} else if(upgradeCanvas){
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
			jumpToVehicle = true;
			ReturnToVehicles ();
		}
		string sname = "popup_buton_click";
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add("unlock_type", "car");
        eventData.Add("last_race_index", DataManager.player.RaceIndex);
        eventData.Add("app_version", DataManager._instance.AppVersion);
        GameHandler.LogEvent(sname, eventData);
    }

	/// <summary>
	/// Redraws 22 achievement rows: title, description and icon, then progress. Zero progress shows
	/// a sliver (0.01 fill) and "0%". An unlocked achievement shows its icon in place of the bar.
	/// Otherwise a percent bar is shown, capped at "100%".
	/// </summary>
	public void UpdateAchievements () {
		for(int a = 0; a < 22; a++) {
			achievements.transform.GetChild(a).transform.GetChild(3).GetComponent<Text>().text = DataManager._instance.achievementTitle[a];
			achievements.transform.GetChild (a).transform.GetChild (4).GetComponent<Text>().text = DataManager._instance.achievementDescription[a];
			achievements.transform.GetChild (a).transform.GetChild (2).GetComponent<Image>().sprite = achievementImages[a];
			if (DataManager.player.achievementsAmount[a] == 0) {
				achievements.transform.GetChild (a).transform.GetChild (1).GetComponent<Image>().fillAmount = 0.01f;
				achievements.transform.GetChild (a).transform.GetChild (1).GetChild (0).GetComponent<Text>().text = "0%";
			} else if (DataManager.player.achievementsUnlocked[a] == true) {
				achievements.transform.GetChild (a).transform.GetChild (2).gameObject.SetActive (true);
				achievements.transform.GetChild (a).transform.GetChild (1).gameObject.SetActive (false);
			} else {
				// Percent = progress × 100 / maximum, and the bar fill is that divided by 100,
				// clamped to 0.01..1. For progress 3 of 6 the text is "50%" and the fill 0.5.
				float percent = DataManager.player.achievementsAmount[a]*100/DataManager._instance.achievementsMaxAmount[a];
				achievements.transform.GetChild (a).transform.GetChild (1).GetComponent<Image>().fillAmount = Mathf.Clamp(percent / 100f, 0.01f, 1f);
				if (percent >= 100) {
					achievements.transform.GetChild (a).transform.GetChild (1).GetChild (0).GetComponent<Text>().text = "100%";
				} else {
					achievements.transform.GetChild (a).transform.GetChild (1).GetChild (0).GetComponent<Text>().text = percent + "%";
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the two "available" badges in the coin bar. DataManager recomputes which vehicle
	/// and stage can be unlocked next, and each badge gets a click handler, thumbnails and a pop-in
	/// animation. A badge animates again only when its index changed, except when both appear and
	/// no vehicle was shown before, in which case both replay.
	/// </summary>
	void UpdateAvailableInfo(){
		// The previous indices are read before DataManager recomputes them, so a change can be
		// detected.
		int availableStage = DataManager._instance.availableStageIndex;
		int availableVehicle = DataManager._instance.availableVehicleIndex;
		DataManager._instance.availableStages();
		DataManager._instance.availableVehicles();

		// Index 0 is treated as "nothing shown before" by mapping it to -1.
		if (availableStage == 0) {
			availableStage = -1;
		}
		if (availableVehicle == 0) {
			availableVehicle = -1;
		}

		if (DataManager._instance.availableVehicle && DataManager._instance.availableStage) {
			// When no vehicle badge was shown before, both badges are reset with a reverse
			// animation and started again, so they pop in together.
			if (availableVehicle == -1 || availableVehicle == 0) {
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).gameObject.SetActive(true);
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animReverse ();
				// Listeners are cleared before adding one, so repeated refreshes do not stack
				// several jump calls on one button.
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.RemoveAllListeners ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
					jumpToAvailableVehicle ();	
				});
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(1).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(2).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animStart ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).gameObject.SetActive(true);
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Button> ().onClick.RemoveAllListeners ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
					jumpToAvailableStage ();	
				});
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).transform.GetChild(1).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).transform.GetChild(2).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
			} else {
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).gameObject.SetActive(true);
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.RemoveAllListeners ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
					jumpToAvailableVehicle ();	
				});
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(1).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(2).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
				if (DataManager._instance.availableVehicleIndex != availableVehicle) {
					coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animStart ();
				}
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).gameObject.SetActive(true);
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Button> ().onClick.RemoveAllListeners ();
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
					jumpToAvailableStage ();	
				});
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).transform.GetChild(1).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
				coinsCanvas.transform.GetChild (3).transform.GetChild (1).transform.GetChild(2).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
				if (DataManager._instance.availableStageIndex != availableStage) {
					coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
				}
			}
		} else if (DataManager._instance.availableVehicle && !DataManager._instance.availableStage) {
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).gameObject.SetActive(true);
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.RemoveAllListeners ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
				jumpToAvailableVehicle ();	
			});
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(1).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(2).GetComponent<Image>().sprite = vehicleThumbnails [DataManager._instance.availableVehicleIndex];
			if (DataManager._instance.availableVehicleIndex != availableVehicle) {
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animStart ();
			}
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).gameObject.SetActive(false);
		} else if (!DataManager._instance.availableVehicle && DataManager._instance.availableStage) {
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).gameObject.SetActive(true);
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.RemoveAllListeners ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
				jumpToAvailableStage ();	
			});
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(1).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).transform.GetChild(2).GetComponent<Image>().sprite = stageThumbnails [DataManager._instance.availableStageIndex];
			if (DataManager._instance.availableStageIndex != availableStage) {
				coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animStart ();
			}
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).gameObject.SetActive(false);
		} else if (!DataManager._instance.availableVehicle && !DataManager._instance.availableStage) {
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).GetComponent<Bounceback> ().animReverse ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (0).gameObject.SetActive(false);
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).GetComponent<Bounceback>().animReverse ();
			coinsCanvas.transform.GetChild (3).transform.GetChild (1).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Plays the zoom sound after t seconds unless it is already playing, so overlapping requests
	/// give one sound.
	/// </summary>
	IEnumerator PlayZoomInSound(float t){
		yield return new WaitForSeconds (t);
		if (!audioSources.transform.GetChild (9).GetComponent<AudioSource> ().isPlaying) {
			audioSources.transform.GetChild (9).GetComponent<AudioSource> ().Play ();
		}
	}

	public void clickBuyCard(){
		audioSources.transform.GetChild (3).GetComponent<AudioSource> ().Play ();
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
	}

	/// <summary>
	/// Opens the store listing, marks the player as having rated, saves and closes the prompt, so
	/// Start will not offer it again.
	/// </summary>
	public void RateButton () {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		Application.OpenURL ("market://details?id=com.example.wheelsonhills");
		DataManager.player.Rated = true;
		DataManager.Save ();
		HideRateusCanvas ();
	}

	/// <summary>
	/// A low rating also marks the player as rated without opening the store, so the prompt is not
	/// shown again.
	/// </summary>
	public void BadRating () {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		DataManager.player.Rated = true;
		DataManager.Save ();
		HideRateusCanvas ();
	}

	/// <summary>
	/// Postpones the prompt by raising the mileage threshold checked in Start.
	/// </summary>
	public void RateLater () {
		audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
		// New threshold = old × 4 + 3000: 1000 becomes 7000, and the next deferral makes it 31000.
		DataManager.player.RatingMileage = (DataManager.player.RatingMileage*4)+3000;
		DataManager.Save ();
		HideRateusCanvas ();
	}

	/// <summary>
	/// Opens the rate-us prompt; Update fades its backdrop up to 1/3 alpha.
	/// </summary>
	public void ShowRateUsCanvas() {
		rateUsCanvas.SetActive (true);
		rateUsCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animStart ();
		showRate = true;
	}

	public void HideRateusCanvas() {
		rateUsCanvas.transform.GetChild (1).GetComponent<Bounceback> ().animReverse ();
		showRate = false;
	}
	
	//Check Last time ad was watched
	public bool CheckDateDifference(){
		// True once at least 8 hours have passed since the stored Timer. Timer is written with
		// DateTime.Now.ToString and read back with Convert.ToDateTime, so both use the current
		// culture's date format.
		if (DateTime.Now.Subtract(Convert.ToDateTime(DataManager.player.Timer)).TotalHours >= 8) {
			return true;
		} else {
			return false;
		}
	}
	/// <summary>
	/// Every 8 hours the video count is reset and the timer restarted, with a save. Otherwise the
	/// coin bar shows how long until the reset. The reward button's visibility is refreshed in both
	/// cases.
	/// </summary>
	public void CheckAndUpdateAvailabilityForWatchVideo(){
		if (CheckDateDifference ()) { // 8 hours
			DataManager.player.VideosWatched = 0;
			DataManager.player.Timer = DateTime.Now.ToString ();
			DataManager.Save ();
		} else {
			// Time left = Timer + 8 h − now; for example, 5 h 20 m after the timer starts, 2 h 40
			// m remain.
			DateTime oldTime = Convert.ToDateTime(DataManager.player.Timer).AddHours(8);
			DateTime newTime = DateTime.Now;														
			TimeSpan ts = oldTime.Subtract(newTime);												
			// The largest non-zero unit is shown, using whole units only: 2 h 40 m left shows
			// "Available in 2 hours" and 1 h 59 m shows "Available in 1 hour".
			if (ts.Hours > 0) {
				if (ts.Hours > 1) {
					coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Hours)+" hours";
				} else {
					coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Hours)+" hour";
				}
			}else if (ts.Minutes > 0) {
				if (ts.Minutes > 1) {
					coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Minutes)+" minutes";
				} else {
					coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Minutes)+" minute";
				}
			} else if ((ts.Seconds+1) > 1) {
				coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Seconds+1)+" seconds";
			} else {
				coinsCanvas.transform.GetChild (0).transform.GetChild(5).GetComponent<Text>().text = "Available in "+(ts.Seconds+1)+" seconds";
			}
		}
		UpdateVideoAmount ();
	}

	/// <summary>
	/// Checks availability once a second while the coin bar is active, and then restarts itself by
	/// name so the check repeats.
	/// </summary>
	IEnumerator CheckWatchAvailabilityInterval(){
		yield return new WaitForSeconds (1f);
		if (coinsCanvas.activeSelf) {
			CheckAndUpdateAvailabilityForWatchVideo ();
		}
		StartCoroutine ("CheckWatchAvailabilityInterval");
	}

	/// <summary>
	/// While fewer than 5 videos have been watched, the coin bar shows the 5000-coin reward and its
	/// button; otherwise it shows the countdown label (child 5).
	/// </summary>
	public void UpdateVideoAmount(){
		if (DataManager.player.VideosWatched < 5) {
			coinsCanvas.transform.GetChild (0).transform.GetChild(2).gameObject.SetActive (true);
			coinsCanvas.transform.GetChild (0).transform.GetChild(2).GetComponent<Text>().text = "5000";
			coinsCanvas.transform.GetChild (0).transform.GetChild(4).gameObject.SetActive (true);
			coinsCanvas.transform.GetChild (0).transform.GetChild(5).gameObject.SetActive (false);
		} else {
			coinsCanvas.transform.GetChild (0).transform.GetChild(2).gameObject.SetActive (false);
			coinsCanvas.transform.GetChild (0).transform.GetChild(4).gameObject.SetActive (false);
			coinsCanvas.transform.GetChild (0).transform.GetChild(5).gameObject.SetActive (true);
		}
	}
	
	/**** Rewarded Videos ****/
	public void ShowStageReward(int index){
		// Records which stage the bonus screen offers and asks ChooseVehicleDelay to jump to it on
		// the next vehicle-to-stage transition.
		rewardedStage = index;
		jumpToRewardedStage = true;
		bonusStageCanvas.SetActive (true);
	}
	
	/// <summary>
	/// Clears the offered stage and the jump request, so Start and the transition coroutines ignore
	/// it.
	/// </summary>
	public void HideStageReward(){
		rewardedStage = -1;
		jumpToRewardedStage = false;
		bonusStageCanvas.SetActive (false);
	}
	
	/// <summary>
	/// Records the offered car; Start reads rewardedCar after a race to open the vehicle carousel
	/// on it.
	/// </summary>
	public void ShowCarReward(int index){
		rewardedCar = index;
		bonusCarCanvas.SetActive (true);
	}
	
	/// <summary>
	/// Clears the offered car so the post-race path in Start returns to the normal flow.
	/// </summary>
	public void HideCarReward(){
		rewardedCar = -1;
		bonusCarCanvas.SetActive (false);
	}

	/// <summary>
	/// Runs when the ads plugin reports a finished video. It restores the master volume muted by
	/// WatchVideo and, only while GameHandler has no Player, grants 5000 gold, counts the video,
	/// saves and refreshes everything. Any open popup is rebuilt so it reflects the new balance.
	/// </summary>
	public void WatchVideoComplete(){
		audioMixer.GetComponent<MixLevels> ().TurnOnMaster ();
		// A null Player here separates a menu reward from a video watched during a race, which
		// GameHandler's own callbacks handle.
		if (GameHandler._instance.Player == null) {
			string sname = "video_ad_watched";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("status", "finished");
			eventData.Add("coin_reward", 5000);
            eventData.Add("last_race_index", DataManager.player.RaceIndex);
            eventData.Add("app_version", DataManager._instance.AppVersion);
            GameHandler.LogEvent(sname, eventData);
            DataManager.player.Gold += 5000;
			DataManager.player.VideosWatched++;
			DataManager.Save ();
			UpdateVideoAmount();
			UpdateVehiclesOwned ();
			UpdateStagesOwned ();
			UpdateAvailableInfo ();
			// Calling the choose methods again redraws the open popup with the new gold; each one
			// checks that its carousel is still centred on the slot.
			if (unlockVehicleCanvas.activeSelf) {
				chooseVehicle (DataManager.player.SelectedCar);
			}
			if (unlockStageCanvas.activeSelf) {
				chooseStage (DataManager.player.SelectedStage);
			}
			if (upgradeVehicleCanvas.activeSelf) {
				chooseUpgrade (upgrade);
			}
			if (upgradeVehicleCanvas) {
				upgradeInfo ();
			}
		}
	}

	/// <summary>
	/// Starts a rewarded video for coins if fewer than 5 have been watched. It swaps the plugin
	/// callbacks so only WatchVideoComplete receives the finish, mutes the master volume during
	/// playback and logs the start.
	/// </summary>
	public void WatchVideo(){
		// Removed first in every case, so a call over the daily limit also leaves no stale
		// completion handler behind.
		Hyperion.Ads.FinishedCallback -= WatchVideoComplete;
		if (DataManager.player.VideosWatched < 5) {
			// Removing before adding keeps exactly one failure handler attached, however often the
			// button is pressed.
			Hyperion.Ads.FailedCallback -= GameHandler._instance.ContinueVideoFailed;
			Hyperion.Ads.FailedCallback += GameHandler._instance.ContinueVideoFailed;
			audioSources.transform.GetChild (4).GetComponent<AudioSource> ().Play ();
			// Detaches GameHandler's in-race completion handlers, so finishing this video does not
			// also trigger a continue or a coin reward there.
			Hyperion.Ads.FinishedCallback -= GameHandler._instance.ContinueVideoComplete;
			Hyperion.Ads.FinishedCallback -= GameHandler._instance.CoinsVideoComplete;
			Hyperion.Ads.FinishedCallback += WatchVideoComplete;
			Hyperion.Ads.TriggerRewardedAds ();
			// Muted after the ad is triggered; WatchVideoComplete turns the master back on.
			audioMixer.GetComponent<MixLevels> ().TurnOffMaster ();
			string sname = "video_ad_watched";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("status", "started");
			eventData.Add("coin_reward", 5000);
            eventData.Add("last_race_index", DataManager.player.RaceIndex);
            eventData.Add("app_version", DataManager._instance.AppVersion);
            GameHandler.LogEvent(sname, eventData);
        }
	}
}
