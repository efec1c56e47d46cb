/*
 * Builds the main scene in code: the SDK object with its configuration and services, the car
 * prefabs handed to a DataManager, and a camera carrying the menu's parallax and cloud layers,
 * then the race and the menu. Build fixes that order. The helpers below make named objects under a
 * parent, UI objects with a RectTransform, and numbered children, sprites and sound holders.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using HyperionApi;
using HyperionApi.Network;
using HyperionApi.HypAdvertisement;
using HyperionApi.HypAdvertisement.Implementations;

// The game's main scene, built in code as Unity would load it: the objects, components and inspector
// values the scripts look up, in their plainest form (art is a blank placeholder).
public static partial class MainScene {
    public const int GroundLayer = 8;
    public static readonly string[] CarNames = { "Offroader", "SandBuggy", "RallyCar", "MonsterTruck", "DirtBike" };
    public static readonly string[] CoinPacks = { "160000 coins", "600000 coins", "1500000 coins", "3000000 coins" };

    /// <summary>
    /// Each step feeds the next: the prefabs go into the DataManager, the camera into BuildRace,
    /// and the GameHandler that BuildRace returns into BuildMenu.
    /// </summary>
    public static void Build() {
        BuildHyperion();
        GameObject[] cars = BuildPrefabs();
        var data = new GameObject("DataManager").AddComponent<DataManager>();
        data.carsPrefabs = cars;
        GameObject camera = BuildCamera();
        GameHandler game = BuildRace(camera);
        BuildMenu(game);
    }

    // The SDK's object comes first: the scripts' Awake and Start need it.
    internal static void BuildHyperion() {
        var sdk = new GameObject("Hyperion");
        var config = sdk.AddComponent<HConfiguration>();
        config.projectName = "MakingTracks";
        config.loggingLevel = DebugApi.LogLevel.Info;
        config.NetworkParseSDKAppID = "MakingTracks";
        config.NetworkParseSDKDotnetKey = string.Empty;
        config.advertisementImplementation = AdvertisementImplementation.StartApp;
        config.AdvertisementUnityAdsAppID = string.Empty;
        config.AdvertisementStartAppID = "MakingTracks";
        config.AdvertisementStartAppReturnAds = false;
        config.GooglePublicKey = "MakingTracksGooglePlayKey";
        config.GoogleLeaderboardTableID = "LEADERBOARD_ID_1";
        config.productIDNoAdsGoogle = string.Empty;
        // Each coin pack becomes three product IDs: its name as written, and two prefixed forms
        // with the spaces removed. "160000 coins" gives "160000 coins",
        // "com.example.makingtracks.160000coins" and "makingtracks.160000coins", so the four packs
        // give twelve entries.
        config.inAppProducts = CoinPacks.SelectMany(pack => new[] {
            pack, "com.example.makingtracks." + pack.Replace(" ", ""), "makingtracks." + pack.Replace(" ", "") }).ToArray();
        sdk.AddComponent<DebugTools>().logLevel = DebugTools.LogLevel.Info;
        sdk.AddComponent<Hyperion>();
        sdk.AddComponent<DeviceIdentification>();
        var network = sdk.AddComponent<NetworkController>();
        network.customDataKeys = new string[0];
        // Parse's application ID is copied from the configuration so the two match; its dotnetKey
        // is left unset.
        sdk.AddComponent<Parse.ParseInitializeBehaviour>().applicationID = config.NetworkParseSDKAppID;
        sdk.AddComponent<NotifyApi>();
        sdk.AddComponent<ShareApi>();
        sdk.AddComponent<GooglePlayApi>();
        sdk.AddComponent<HSocialController>();
        sdk.AddComponent<EFacebookApi>();
        sdk.AddComponent<StartAppAdsImpl>();
    }

    static GameObject BuildCamera() {
        var camera = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks for; the camera sits 10 units back on z.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        var control = camera.AddComponent<CameraControl>();
        control.offset = new Vector3(-4, -1, 0);
        // CameraControl gets its offset now but starts disabled, so it does not move the camera
        // until something enables it.
        control.enabled = false;

        // The menu's parallax planes, sun and clouds are children of the camera, so they keep
        // their place in view as it moves.
        GameObject menu = Thing(camera.transform, "MenuBackground");
        var parallax = Thing(menu.transform, "Parallax").AddComponent<S_VerticalParallax>();
        parallax.firstPlan = Thing(parallax.transform, "FirstPlan");
        parallax.secondPlan = Thing(parallax.transform, "SecondPlan");
        parallax.thirdPlan = Thing(parallax.transform, "ThirdPlan");
        parallax.fourthPlan = Thing(parallax.transform, "FourthPlan");
        parallax.sun = Thing(parallax.transform, "Sun", typeof(SpriteRenderer));
        Thing(parallax.sun.transform, "Rays", typeof(MeshRenderer), typeof(S_RotateMatrixShader));
        var scroll = Thing(menu.transform, "Clouds").AddComponent<S_MainMenuParallaxing>();
        // One cloud layer per depth: z 20 and 40 give children "Clouds20" and "Clouds40" at those
        // local depths, and their transforms become the scroller's backgrounds in that order.
        scroll.backgrounds = new[] { 20f, 40f }.Select(z => {
            GameObject layer = Thing(scroll.transform, "Clouds" + z, typeof(MeshRenderer));
            layer.transform.localPosition = new Vector3(0, 0, z);
            return layer.transform;
        }).ToArray();
        for (int i = 0; i < 5; i++) {
            Thing(camera.transform, "Background" + i, typeof(SpriteRenderer)).SetActive(false);
        }
        return camera;
    }

    // A plain object (a Transform) under a parent.
    static GameObject Thing(Transform parent, string name, params Type[] components) {
        var go = new GameObject(name, components);
        // A null parent leaves the object at the scene root; passing false keeps its local
        // position, rotation and scale instead of its world ones.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    // A UI element (a RectTransform) under a parent.
    static GameObject Ui(Transform parent, string name, params Type[] components) {
        // RectTransform goes first so the object is created with it in place of a plain Transform,
        // before the other components are added.
        return Thing(parent, name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
    }

    static Text Label(Transform parent, string name, string text = "") {
        Text label = Ui(parent, name, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    static GameObject Bounce(Transform parent, string name, params Type[] components) {
        // Through Ui the object gets RectTransform, then Bounceback, then the given components.
        return Ui(parent, name, new[] { typeof(Bounceback) }.Concat(components).ToArray());
    }

    // Children at the indices the scripts use, named; the ones no script looks at are blank.
    static Transform[] Slots(Transform parent, int count, string prefix = "Slot") {
        Transform[] slots = new Transform[count];
        // Named prefix plus index, so a count of 3 gives Slot0, Slot1 and Slot2; Add later renames
        // the slots a script uses.
        for (int i = 0; i < count; i++) slots[i] = Ui(parent, prefix + i).transform;
        return slots;
    }

    static T Add<T>(Transform slot, string name) where T : Component {
        slot.name = name;
        return slot.gameObject.AddComponent<T>();
    }

    static Sprite[] Sprites(string name, int count) {
        // Sprites named name plus index: Sprites("Car", 2) gives Car0 and Car1.
        return Enumerable.Range(0, count).Select(i => new Sprite { name = name + i }).ToArray();
    }

    static GameObject Sounds(string name, int count) {
        // A root object with count children, each with an AudioSource, named name0 onward.
        GameObject holder = Thing(null, name);
        for (int i = 0; i < count; i++) Thing(holder.transform, name + i, typeof(AudioSource));
        return holder;
    }
}
