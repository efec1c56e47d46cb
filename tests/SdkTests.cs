/*
 * Drives the Hyperion SDK inside the game and its sample scenes: login and stored data,
 * leaderboards, payments, rewarded videos, share and notify, social sign-in, debug tools and the
 * network action queue. Outcomes are judged by SDK state, callbacks and the Unity log. Each
 * instance subscribes Logged to Application.logMessageReceived in its constructor and unsubscribes
 * in Dispose, and Logs searches what was gathered. Until pumps EngineHost frames until a condition
 * holds. LoggedIn, NewDevice and Sample build on Until, sharing userId.txt in Game.Folder as the
 * device's identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GooglePlayGames;
using HyperionApi;
using HyperionApi.HypAdvertisement;
using HyperionApi.Network;
using HyperionApi.Network.Exceptions;
using HyperionApi.Payment;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using StoreIds = HyperionSDK.Configuration.Payment;

// The Hyperion SDK's public calls (JOBS.md 16 to 23) from their callers, on the main scene's SDK object,
// with the Parse stand-in as the server; the samples on their sample scenes.
public class SdkTests : IDisposable {
    readonly List<string> logs = new List<string>();

    public SdkTests() {
        Application.logMessageReceived += Logged;
    }

    public void Dispose() {
        Application.logMessageReceived -= Logged;
    }

    /// <summary>
    /// Messages can arrive from pool threads, so the writer and both readers take the same lock.
    /// </summary>
    void Logged(string text, string stackTrace, LogType type) {
        lock (logs) logs.Add(text);
    }

    bool Logs(string part) {
        lock (logs) return logs.Any(l => l.Contains(part));
    }

    // Server answers come next frame, some through the thread pool: frames until done (or 20 s).
    static bool Until(Func<bool> done, double seconds = 20) {
        // Each frame is followed by a 1 ms sleep so pool threads get a turn. The final done() lets
        // an answer from the last frame still count. A timeout returns false rather than throwing,
        // so callers wrap the call in Assert.True, or in Assert.False for what must not happen.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) {
            EngineHost.Step();
            Thread.Sleep(1);
        }
        return done();
    }

    /// <summary>
    /// fresh goes to Game.Start; the tests pass false for a restart on the same device, where
    /// userId.txt is kept.
    /// </summary>
    static void LoggedIn(bool fresh = true) {
        Game.Start(fresh);
        Assert.True(Until(() => Hyperion.Network.IsLogin()));
    }

    // A second device on the same server: no userId.txt yet.
    static void NewDevice() {
        // Without the file, the next start registers another user on the same server.
        File.Delete(Path.Combine(Game.Folder, "userId.txt"));
        LoggedIn(false);
    }

    static string UserId() {
        return File.ReadAllText(Path.Combine(Game.Folder, "userId.txt")).Trim();
    }

    // A sample scene in the game's data folder (the same device and server as the last start).
    static void Sample(Action scene) {
        // Reset drops the game scene, and the sample's builder is registered and loaded as scene
        // 0, which then has to log in by itself.
        EngineHost.Reset();
        EngineHost.RegisterScenes(scene);
        EngineHost.LoadScene(0);
        Assert.True(Until(() => Hyperion.Network.IsLogin()));
    }

    static void Save(string key, object value) {
        // A tenth of a second is run after each set; the leaderboard reads that follow rely on it.
        Hyperion.Network.SetData(key, value);
        EngineHost.Run(0.1f);
    }

    static IDictionary<string, int> Board(IList<string> names = null, int max = 10) {
        // rows stays null until the callback answers, which is what Until waits for; names filters
        // the rows and max caps them.
        IDictionary<string, int> rows = null;
        Hyperion.Network.Leaderboards("highscore", found => rows = found, names, max);
        Assert.True(Until(() => rows != null));
        return rows;
    }

    static Component Internal(string type) {
        // Looks the type up by full name in the SDK's own assembly, so non-public implementations
        // can be added to the Hyperion object.
        return GameObject.Find("Hyperion").AddComponent(typeof(Hyperion).Assembly.GetType(type));
    }

    // 16
    [Fact]
    public void FirstStartRegistersTheDeviceAndTheNextLogsTheSameUserIn() {
        LoggedIn();
        string id = UserId();
        // On first start, the id written to userId.txt is logged as a new registration and serves
        // as both user name and transfer key, while the stored username field holds something
        // else.
        Assert.True(Logs("Registered new user: " + id));
        Assert.Equal(id, Hyperion.Network.GetUserName());
        Assert.Equal(id, Hyperion.Network.AccountTransferKey());
        Assert.NotEqual(id, Hyperion.Network.GetData<string>("username"));

        lock (logs) logs.Clear();
        LoggedIn(false);
        // The restart registers nothing and keeps the same key.
        Assert.False(Logs("Registered new user"));
        Assert.Equal(id, Hyperion.Network.AccountTransferKey());
        bool loggedIn = false, loggedOut = false;
        // OnLoginSuccessfully is expected to fire even though these handlers are added after
        // LoggedIn returned.
        Hyperion.Network.OnLoginSuccessfully += () => loggedIn = true;
        Hyperion.Network.OnLogoutSuccessfully += () => loggedOut = true;
        Assert.True(Until(() => loggedIn));
        Hyperion.Network.Logout();
        Assert.True(Until(() => loggedOut));
        Assert.False(Hyperion.Network.IsLogin());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LoginSampleTransfersTheAccountToAnotherUsersKey(bool rightKey) {
        // first is the original user's id, and second is the id of the device the sample then runs
        // on.
        LoggedIn();
        string first = UserId();
        NewDevice();
        string second = UserId();
        Sample(SampleScenes.Login);
        Assert.True(Until(() => Game.Text("LoginCanvas/UserId") == second));

        // Entering the first id transfers the account: the transfer is logged, the device stays
        // logged in and userId.txt holds the first id. A wrong key logs the error, logs the device
        // out and leaves the file unchanged.
        GameObject.Find("LoginCanvas/UserIdInput").GetComponent<InputField>().text = rightKey ? first : "not-a-key";
        GameObject.Find("LoginCanvas/Login").SendMessage("Click_Login");
        Assert.True(Until(() => Logs(rightKey ? "Account transfered !" : "Bad userId !")));
        EngineHost.Run(0.1f);
        Assert.Equal(rightKey, Hyperion.Network.IsLogin());
        Assert.Equal(rightKey ? first : second, UserId());

        // Afterwards a log-out stays out, a log-in keeps the device's own id
        if (rightKey) Hyperion.Network.Logout(); else Hyperion.Network.Login();
        Assert.True(Until(() => Hyperion.Network.IsLogin() != rightKey));
        // This one-second wait is expected to time out, showing the state does not flip back by
        // itself.
        Assert.False(Until(() => Hyperion.Network.IsLogin() == rightKey, 1));
        Assert.Equal(rightKey ? first : second, UserId());
    }

    [Fact]
    public void AnAccountRegisteredUnderItsKeyLogsInAndTakesItsPublicName() {
        LoggedIn();
        string key = Guid.NewGuid().ToString();
        // A Parse user whose username, password and name are all a new GUID is signed up directly,
        // and the GUID is then written as this device's id.
        var old = new Parse.ParseUser { Username = key, Password = key };
        old["name"] = key;
        var signUp = old.SignUpAsync();
        Assert.True(Until(() => signUp.IsCompleted));
        File.WriteAllText(Path.Combine(Game.Folder, "userId.txt"), key);
        LoggedIn(false);
        EngineHost.Run(0.1f);
        // After the SDK's login, neither username nor name equals the key, and a direct login with
        // the key as both username and password is expected to fail.
        Assert.NotEqual(key, Hyperion.Network.GetData<string>("username"));
        Assert.NotEqual(key, Hyperion.Network.GetData<string>("name"));
        var byKey = Parse.ParseUser.LogInAsync(key, key);
        Assert.True(Until(() => byKey.IsCompleted));
        Assert.True(byKey.IsFaulted);
    }

    // 17
    [Fact]
    public void PlayerDataIsKeptOnTheLoggedInUser() {
        LoggedIn();
        // A fresh user already has a highscore key but no coins.
        Assert.True(Hyperion.Network.HasKey("highscore"));
        Assert.False(Hyperion.Network.HasKey("coins"));
        Hyperion.Network.SetData("coins", 40);
        // Add sums onto the stored int, so 40 plus 2 gives 42. A missing string reads as empty,
        // and adding a float to the int throws.
        Hyperion.Network.Add("coins", 2);
        Assert.Equal(42, Hyperion.Network.GetData<int>("coins"));
        Assert.Equal(string.Empty, Hyperion.Network.GetData<string>("nickname"));
        Assert.Throws<Exception>(() => Hyperion.Network.Add("coins", 0.5f));
        EngineHost.Run(0.1f);

        LoggedIn(false);
        // The 42 is still there after a restart on the same device.
        Assert.Equal(42, Hyperion.Network.GetData<int>("coins"));

        string taken = Hyperion.Network.GetData<string>("username");
        NewDevice();
        // A second device that tries to take the first user's username gets a Result that ends
        // FAILED.
        Result refused = NetworkController.Instance.Datas.Set("username", taken);
        Assert.True(Until(() => refused.State == State.FAILED));
    }

    [Fact]
    public void NotLoggedInHasKeyAndGetDataFailWithTheirWarning() {
        LoggedIn();
        Hyperion.Network.Logout();
        Assert.True(Until(() => !Hyperion.Network.IsLogin()));

        // Logged out, HasKey returns false and the warning names the calling method, here this
        // test. GetData returns the type's default, 0, with its own warning, and Add warns like
        // HasKey.
        Assert.False(Hyperion.Network.HasKey("highscore"));
        Assert.True(Logs("User not logged error in: SdkTests.NotLoggedInHasKeyAndGetDataFailWithTheirWarning()"));
        Assert.Equal(0, Hyperion.Network.GetData<int>("highscore"));
        Assert.True(Logs("Assignment fail. Data not fetched"));
        lock (logs) logs.Clear();
        Hyperion.Network.Add("highscore", 1);
        Assert.True(Logs("User not logged error in: SdkTests.NotLoggedInHasKeyAndGetDataFailWithTheirWarning()"));
        // With OnLoginFailed cleared, the queued GetData throws UserNotLoggedException out of
        // Update. ExecuteActions comes first because, as the action queue test shows, queued
        // actions run only on an Update after it.
        Hyperion.Network.OnLoginFailed = null;
        var queue = new NetworkActionQueue();
        queue.Add(() => Hyperion.Network.GetData<int>("highscore"));
        queue.ExecuteActions();
        Assert.Throws<UserNotLoggedException>(() => queue.Update());
    }

    // 18
    [Fact]
    public void LeaderboardSampleFillsItsRowsWithTheUsersScores() {
        LoggedIn();
        string id = UserId(), name = Hyperion.Network.GetData<string>("name");
        Save("highscore", 120);
        // The board is keyed by the user's name field, which differs from the user id.
        Assert.Equal(120, Board()[name]);
        Assert.NotEqual(id, name);

        Sample(SampleScenes.Leaderboard);
        // The sample's first row shows this user with 120, and the second row is empty.
        Assert.True(Until(() => Game.Text("Leaderboard/UserScoreObject1/NameText") == name));
        Assert.Equal("120", Game.Text("Leaderboard/UserScoreObject1/ScoreText"));
        Assert.Equal(string.Empty, Game.Text("Leaderboard/UserScoreObject2/NameText"));
        Save("highscore", 130);
        GameObject board = GameObject.Find("Leaderboard");
        // Turning the board off and on reloads it, and the new 130 appears.
        board.SetActive(false);
        board.SetActive(true);
        Assert.True(Until(() => Game.Text("Leaderboard/UserScoreObject1/ScoreText") == "130"));

        Sample(SampleScenes.LeaderboardFacebook);
        // The Facebook variant logs that no user is logged in and still has empty rows a second
        // later.
        Assert.True(Logs("Leaderboard Facebook: User not logged"));
        EngineHost.Run(1);
        Assert.Equal(string.Empty, Game.Text("Leaderboard/UserScoreObject1/NameText"));
    }

    [Fact]
    public void LeaderboardRowsAreCappedFilteredByNameAndOnePerName() {
        LoggedIn();
        // Ann is saved on the first device and Bob on the second, which stays current for the rest
        // of the test.
        Save("name", "Ann");
        Save("highscore", 5);
        NewDevice();
        Save("name", "Bob");
        Save("highscore", 7);

        Assert.Equal(new Dictionary<string, int> { { "Ann", 5 }, { "Bob", 7 } }, Board());
        // With max 1 only Ann's row comes back. With a names filter only listed names appear, and
        // Cy, who has no user, adds nothing.
        Assert.Equal(new Dictionary<string, int> { { "Ann", 5 } }, Board(max: 1));
        Assert.Equal(new Dictionary<string, int> { { "Bob", 7 } }, Board(new[] { "Bob", "Cy" }));
        // Renaming Bob's user to Ann leaves a single Ann row holding 5, and the duplicate is
        // logged.
        Save("name", "Ann");
        Assert.Equal(new Dictionary<string, int> { { "Ann", 5 } }, Board());
        Assert.True(Logs("User with same name already addded to list"));
    }

    // 19
    [Fact]
    public void PaymentOnAndroidUsesPrime31WithStorePricesAndOnlyAPaidPurchaseCompletes() {
        RuntimePlatform platform = Application.platform;
        GoogleIAB.ResetStore();
        // GoogleIAB's product list is emptied and given one product priced 0.99 in EUR; getPrice
        // returns it formatted as the currency converter test shows.
        GoogleIAB.AddStoreProduct(new GoogleSkuInfo { productId = "com.example.makingtracks.160000coins", title = "Coins", price = "0.99", priceCurrencyCode = "EUR" });
        // With the platform set to Android the backend is Prime31Payment; the finally restores the
        // platform and resets GoogleIAB and PlayGamesPlatform for later tests.
        Application.platform = RuntimePlatform.Android;
        try {
            Game.Start();
            Assert.IsType<Prime31Payment>(Hyperion.Payment.active);
            Assert.Equal("0.99 €", Hyperion.Payment.getPrice("160000 coins"));
            string failed = null, bought = null;
            Hyperion.Payment.OnPurchaseFailedEvent += message => failed = message;
            Hyperion.Payment.OnPurchaseSucceededEvent += sku => bought = sku;
            // With no purchase recorded for the product, buying fails and isPurchased stays false.
            Hyperion.Payment.purchaseProduct("160000 coins");
            Assert.True(Until(() => failed != null));
            Assert.False(Hyperion.Payment.isPurchased("160000 coins"));

            // Once GoogleIAB holds the purchase, the same request succeeds and isPurchased turns
            // true.
            GoogleIAB.SetPurchase("com.example.makingtracks.160000coins");
            Hyperion.Payment.purchaseProduct("160000 coins");
            Assert.True(Until(() => bought != null));
            Assert.True(Hyperion.Payment.isPurchased("160000 coins"));
        } finally {
            Application.platform = platform;
            GoogleIAB.ResetStore();
            PlayGamesPlatform.Reset();
        }
    }

    [Fact]
    public void OffTheStoresAPurchaseFailsAndOnceEventsFireOnce() {
        Game.Start();
        // With the platform left unchanged the backend is DummyPayment.
        Assert.IsType<DummyPayment>(Hyperion.Payment.active);
        int failed = 0, failedOnce = 0, failedDeprecated = 0, answers = 0;
        Hyperion.Payment.OnPurchaseFailedEvent += message => failed++;
        Hyperion.Payment.OnPurchaseFailedEventOnce += () => failedOnce++;
        Hyperion.Payment.listenerPurchaseFailed = () => failedDeprecated++;
        // Both purchases fail, one by universal name and one by store id. The failed event and the
        // older listener each run twice, the once event only once.
        Hyperion.Payment.purchaseProduct("160000 coins");
        Hyperion.Payment.PurchaseProduct("com.example.makingtracks.600000coins");
        Assert.Equal(2, failed);
        Assert.Equal(1, failedOnce);
        Assert.Equal(2, failedDeprecated);
        Assert.False(Hyperion.Payment.isPurchased("160000 coins"));
        // One IsPurchased request still gets one answer after two cacheProducts calls.
        Hyperion.Payment.IsPurchased("com.example.makingtracks.160000coins", paid => answers++);
        Hyperion.Payment.cacheProducts();
        Hyperion.Payment.cacheProducts();
        Assert.Equal(1, answers);
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, "com.example.makingtracks.600000coins")]
    [InlineData(RuntimePlatform.IPhonePlayer, "makingtracks.600000coins")]
    public void ProductNamesAndStoreIdsMapBothWays(RuntimePlatform store, string id) {
        Game.Start();
        RuntimePlatform platform = Application.platform;
        Application.platform = store;
        try {
            // The universal name maps to each store's own id and back, that id is second in the id
            // list, and an unknown name maps to null.
            Assert.Equal(id, StoreIds.InnAppProductPlatformID("600000 coins"));
            Assert.Equal("600000 coins", StoreIds.universalName(id));
            Assert.Equal(id, StoreIds.InnAppProductPlatformIDsList()[1]);
            Assert.Null(StoreIds.InnAppProductPlatformID("1 coin"));
        } finally {
            Application.platform = platform;
        }
    }

    [Fact]
    public void CurrencyConverterFormatsKnownCodesAndNotUnknownOnes() {
        var converter = new CurrencyConverter();
        // For USD the symbol goes before the amount, and for EUR after it with a space. An unknown
        // code gives an empty string from both calls.
        Assert.Equal("$0.99", converter.GetPriceAndCurrency("0.99", "USD"));
        Assert.Equal("0.99 €", converter.GetPriceAndCurrency("0.99", "EUR"));
        Assert.Equal("kr", converter.GetSymbol("SEK"));
        Assert.Equal(string.Empty, converter.GetPriceAndCurrency("0.99", "XYZ"));
        Assert.Equal(string.Empty, converter.GetSymbol("XYZ"));
    }

    // 20
    [Fact]
    public void RewardedVideoFinishesOrFails() {
        Game.Start();
        int finished = 0, failed = 0;
        Hyperion.Ads.FinishedCallback += () => finished++;
        Hyperion.Ads.FailedCallback += () => failed++;
        // With the default setup, a rewarded video finishes within a tenth of a second.
        Hyperion.Ads.TriggerRewardedAds();
        EngineHost.Run(0.1f);
        Assert.Equal(1, finished);

        HConfiguration config = HConfiguration.Instance;
        config.AdvertisementStartAppID = "Changed";
        // startAppLoadSaved overwrites the changed id with the saved one.
        config.startAppLoadSaved();
        Assert.Equal("MakingTracks", config.AdvertisementStartAppID);
        // An empty id followed by Configure makes the next video fail.
        config.AdvertisementStartAppID = string.Empty;
        config.GetComponent<VideoAdsAbstract>().Configure();
        Hyperion.Ads.TriggerRewardedAds();
        EngineHost.Run(0.1f);
        Assert.Equal(1, failed);

        // After switching to Unity Ads, the trigger fails at once, without running a frame.
        config.advertisementImplementation = AdvertisementImplementation.UnityAds;
        Hyperion.Ads.TriggerRewardedAds();
        Assert.Equal(2, failed);
        // With UnityAdsImpl and CustomVideoAds added to the SDK object, neither the next trigger
        // nor ShowAds changes the counts, and each component logs its state.
        var unityAds = (VideoAdsAbstract)Internal("HyperionApi.HypAdvertisement.Implementations.UnityAdsImpl");
        Internal("HyperionApi.HypAdvertisement.Implementations.CustomVideoAds");
        EngineHost.Run(0.1f);
        Hyperion.Ads.TriggerRewardedAds();
        unityAds.ShowAds();
        EngineHost.Run(0.1f);
        Assert.Equal(1, finished);
        Assert.Equal(2, failed);
        Assert.True(Logs("Hyperion: VideoAds: disabled UnityAds"));
        Assert.True(Logs("CustomVideoAds: Initialize()"));
    }

    // 21
    [Fact]
    public void ShareNotifyAndFeedbackReachTheDevice() {
        Game.Start();
        string shot = Path.Combine(Game.Folder, "screenshot.png");
        var shotWhenShared = new List<bool>();
        // The handler records whether screenshot.png existed when a share naming it was logged.
        // The file is deleted between the two six-second shares, so the second share has to write
        // it again.
        Application.LogCallback share = (text, trace, type) => { if (text.Contains("with image " + shot)) shotWhenShared.Add(File.Exists(shot)); };
        Application.logMessageReceived += share;
        Hyperion.Share.Native("Look!");
        EngineHost.Run(6);
        File.Delete(shot);
        // Without text, the default score message is shared.
        Hyperion.Share.Native();
        EngineHost.Run(6);
        Application.logMessageReceived -= share;
        Assert.Equal(new[] { true, true }, shotWhenShared);
        Assert.True(Logs("EtceteraAndroid: share \"Look!\" with image " + shot));
        Assert.True(Logs("EtceteraAndroid: share \"Whoa! look at my new score!\" with image " + shot));
        Hyperion.Notify.NativeDialog("Title", "Text", "OK");
        Assert.True(Logs("EtceteraAndroid: alert \"Title\": \"Text\" [OK]"));

        // Off Android, Rate only logs; with the platform set to Android it opens the review
        // dialog.
        new FeedbackApi().Rate();
        Assert.True(Logs("Rate for Android called but not on real Android"));
        RuntimePlatform platform = Application.platform;
        Application.platform = RuntimePlatform.Android;
        try {
            new FeedbackApi().Rate();
            Assert.True(Logs("EtceteraAndroid: review dialog \"Please rate my app!\""));
        } finally {
            Application.platform = platform;
        }
    }

    [Fact]
    public void NoInternetGivesTheNoticeOnShareFeedbackAndDeprecatedPayments() {
        Game.Start();
        int notices = 0;
        Hyperion.Notify.OnNoInternet += () => notices++;
        // While unreachable, each of the six calls raises OnNoInternet once and nothing is shared;
        // the finally restores reachability.
        Application.internetReachability = NetworkReachability.NotReachable;
        try {
            Hyperion.Share.Native();
            Hyperion.Share.Native("Look!");
            new FeedbackApi().Rate();
            Hyperion.Payment.ConsumeProduct("com.example.makingtracks.160000coins");
            Hyperion.Payment.ConsumeProducts(new[] { "com.example.makingtracks.160000coins" });
            Hyperion.Payment.IsPurchased("com.example.makingtracks.160000coins", paid => { });
            EngineHost.Run(6);
        } finally {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
        Assert.Equal(6, notices);
        Assert.False(Logs("EtceteraAndroid: share"));
        Assert.Equal("No internet connection!", Game.Text("NotificationCanvas/Panel/Title"));
    }

    // 22
    [Fact]
    public void SocialSignsInOnAndroidReportsScoresAndFacebookWantsItsPlugin() {
        LoggedIn();
        // A start off mobile logs why social login failed.
        Assert.True(Logs("Social: Login failed. Reason: Not mobile device."));
        Assert.True(Logs("Logged in fail via data manaager"));
        RuntimePlatform platform = Application.platform;
        Application.platform = RuntimePlatform.Android;
        try {
            bool google = false, social = false;
            Hyperion.Google.OnLoginSucessfully += () => google = true;
            // On Android, showing the leaderboard signs in to Google first; the name field becomes
            // Player and no leaderboards are listed yet.
            Hyperion.Google.LeaderboardShow();
            Assert.True(Until(() => google));
            Assert.Equal("Player", Hyperion.Network.GetData<string>("name"));
            Assert.True(Logs("Google Play: leaderboards: 0"));
            // After SetScore(500), showing it again lists one row.
            Hyperion.Google.SetScore(500);
            EngineHost.Run(0.1f);
            Hyperion.Google.LeaderboardShow();
            Assert.True(Logs("LEADERBOARD_ID_1: 1. Player 500"));
            HSocialController.Instance.AuthenticationSuccessCallback += () => social = true;
            HSocialController.Instance.Login();
            Assert.True(Until(() => social));
        } finally {
            Application.platform = platform;
            PlayGamesPlatform.Reset();
        }
        bool failed = false;
        // The handler runs as soon as it is added, so failed is true without a frame; it is
        // cleared before Share, which logs the missing plugin.
        Hyperion.Facebook.OnLoginFailed += () => failed = true;
        Assert.True(failed);
        Hyperion.Facebook.OnLoginFailed = null;
        Hyperion.Facebook.Share();
        EngineHost.Run(0.1f);
        Assert.True(Logs("HyperionSDK: Facebook: missing plugin: facebook-unity-sdk-7.3.0"));
    }

    // 23
    [Fact]
    public void ToolsLogByLevelAndResultsCarryTheirState() {
        LoggedIn();
        // Info and warning messages are logged with the Hyperion prefix while trace messages are
        // not, and RequiredServices logs where a service is enabled.
        DebugTools.Print("shown", DebugTools.LogLevel.Info);
        DebugTools.Print("hidden", DebugTools.LogLevel.Trace);
        DebugApi.LogWarning("warned");
        DebugApi.LogTrace("traced");
        DebugTools.RequiredServices("Network");
        Assert.True(Logs("Hyperion: shown"));
        Assert.True(Logs("Hyperion: warned"));
        Assert.False(Logs("hidden") || Logs("traced"));
        Assert.True(Logs("Add service: Network in Hyperion > Service Settings > Network"));

        // The login time is available while logged in and is no later than now; after logout the
        // Result is FAILED.
        Result<DateTime> since = NetworkController.Instance.getLogginTime();
        Assert.Equal(State.SUCCESSFUL, since.State);
        Assert.True(since.Value <= DateTime.UtcNow);
        Hyperion.Network.Logout();
        Assert.True(Until(() => !Hyperion.Network.IsLogin()));
        Assert.Equal(State.FAILED, NetworkController.Instance.getLogginTime().State);

        // The GameAnalytics implementation is built through its non-public constructor; it reports
        // itself unavailable, and an Event call only logs that it is not enabled.
        object analytics = Activator.CreateInstance(typeof(Hyperion).Assembly.GetType("HyperionApi.Analytics.Implementations.HGameAnalyticsImpl"), true);
        Assert.False((bool)analytics.GetType().GetProperty("IsAvailable").GetValue(analytics));
        analytics.GetType().GetMethod("Event").Invoke(analytics, new object[] { "race", HyperionApi.Analytics.Implementations.EventStatus.Start });
        Assert.True(Logs("Hyperion:Analytics: Not enabled GameAnalytics"));
    }

    [Fact]
    public void ActionQueueRunsHighPriorityFirstAndEachActionOnce() {
        var ran = new List<string>();
        void First() { ran.Add("first"); }
        void Second() { ran.Add("second"); }
        void Urgent() { ran.Add("urgent"); }
        var queue = new NetworkActionQueue();
        queue.Add(First);
        queue.Add(Second);
        // First is added twice and Second again as high priority, yet each runs only once, with
        // the high-priority Urgent first.
        queue.AddHighPriority(Urgent);
        queue.Add(First);
        queue.AddHighPriority(Second);
        // Update before ExecuteActions runs nothing.
        queue.Update();
        Assert.Empty(ran);
        queue.ExecuteActions();
        queue.Update();
        Assert.Equal(new[] { "urgent", "first", "second" }, ran);
    }
}
