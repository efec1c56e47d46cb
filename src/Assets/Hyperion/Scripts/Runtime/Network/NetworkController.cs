/*
 * Unity component that drives the player's network account. On Start it creates the
 * CalrolioUserParse, optionally logs in, and exposes a NetworkDataManager for data. Login reads
 * the device-stored key, and when none exists it registers a new GUID key; a successful
 * registration triggers Login again. Completion callbacks from the Parse layer only set flags.
 * Update calls _update_callbacks each frame, which reads those flags and invokes the stored
 * success or failure Actions there. Instance is a lazily located singleton that Start also sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HyperionApi.Network{
    public class NetworkController : MonoBehaviour{
        public NetworkDataManager Datas;

        private Action _onLoginSuccessfully;
        private Action _onLoginFailed;
        private Action _onLogoutSuccessfully;
        private Action _onLogoutFailed;
        private bool _logingFinished;
        private bool _logingFinishedSuccessfully;
        private bool _logoutFinished;
        private bool _logoutFinishedSuccessfully;
        private string _userId;
        public string[] customDataKeys;
        private static NetworkController _instance;
        private CalrolioUserParse user;
        public bool autoLogin = true;
        /// <summary>
        /// Number of users fetched when GetUsers filters by name. Users outside this first batch
        /// are never matched.
        /// </summary>
        public static int FETCHED_LIST_MAX = 100;

        private int _tempMaxCount;
		/// <summary>
		/// These hold the filter of the latest name-filtered GetUsers call. A second such call
		/// before the first result arrives overwrites them.
		/// </summary>
		private IList<string> _tempUsersNames;
		private Action<IList<CalrolioUserParse>> _onFetchedFinishedTargetUsers;


        /// <summary>
        /// Invoked once on the next successful login and then cleared. It fires from the login
        /// callback, not from Update.
        /// </summary>
        public event Action onLogin;

        public NetworkController(){}

        /// <summary>
        /// Forwards to CalrolioUserParse's static in-progress flag. user is null until Start runs,
        /// so this is usable only after Start.
        /// </summary>
        public bool LogingCalled{
            get{return user.LogingCalled;}
            set{user.LogingCalled = value;}
        }

        public Action onLoginSuccessfully{
            get{return _onLoginSuccessfully;}
            // Assigning while already logged in arms both flags, so the next Update calls this
            // action right away instead of waiting for a login.
            set{
                _onLoginSuccessfully = value;
                if (isLogged()){
                    _logingFinishedSuccessfully = true;
                    _logingFinished             = true;

                }
            }
        }

		public Action onLoginFailed{
			get { return _onLoginFailed; }
			set{
				_onLoginFailed = value;
			}
		}

		public Action onLogoutSuccessfully{
			get { return _onLogoutSuccessfully; }
			set { 
				_onLogoutSuccessfully = value;
			}
		}

		public Action onLogoutFailed{
			get { return _onLogoutFailed; }
			// Every branch stores the value, because when no one is logged in and no login runs,
			// the else-if condition always holds. That last case also sets _logoutFinished while
			// the success flag stays false, so the next Update calls onLogoutFailed at once.
			set{ 
				if (isLogged()){
					_onLogoutFailed = value;
					return;
				}
				if (LogingCalled){
					_onLogoutFailed = value;
				}
				else if (!LogingCalled && !isLogged())
                {
					_logoutFinished = true;
					_onLogoutFailed = value;
				}
			}
		}

        public static NetworkController Instance{
            get
            {
                // Looks up the Hyperion object and takes the NetworkController among its children,
                // so a Hyperion object must exist in the scene. The result is cached.
                if (_instance == null) {
                    var h = FindObjectOfType<Hyperion>();
                    _instance = h.gameObject.GetComponentInChildren<NetworkController>();
                }
                return _instance;
            }
        }

        void Start(){
            // Start also sets the singleton, so Instance skips the lookup. user must exist before
            // Login runs. Datas is built after Login starts, since login completes asynchronously.
            _instance = this;
            user            = new CalrolioUserParse();

            if (autoLogin) {
                Login();
            }

            Datas           = new NetworkDataManager(user);
        }

        public void Configure(){
			string appId = HConfiguration.Instance.NetworkParseSDKAppID;
			string dotnetKey = HConfiguration.Instance.NetworkParseSDKDotnetKey;
			DebugTools.Print("ApplicationID: " + appId, DebugTools.LogLevel.Info);
			// Logs only whether the key is set, never its value.
			DebugTools.Print("DotnetKey: " + (string.IsNullOrEmpty(dotnetKey) ? "missing" : "set"), DebugTools.LogLevel.Info);
            
			Parse.ParseInitializeBehaviour parseInitBehaviour = gameObject.GetComponentInChildren<Parse.ParseInitializeBehaviour>();
			// Without the Parse init component nothing is configured and only an error is logged.
			if(parseInitBehaviour == null){
				DebugTools.Print("ParseInitializeBehaviour component missing", DebugTools.LogLevel.Error);
				return;
			}
			parseInitBehaviour.applicationID = appId;
			parseInitBehaviour.dotnetKey	 = dotnetKey;
        }

        /// <summary>
        /// Returns true only when the component exists and both values equal the given ones.
        /// </summary>
        public bool compareParam(string appID, string dotnetKey){
            Parse.ParseInitializeBehaviour parseInitBehaviour = gameObject.GetComponentInChildren<Parse.ParseInitializeBehaviour>();
            if (parseInitBehaviour == null)
            {
                DebugTools.Print("Hyperion:NetworkController: ParseInitializeBehaviour component missing", DebugTools.LogLevel.Error);
                return false;
            }

            if (parseInitBehaviour.applicationID != appID)
            {
                return false;
            }
			
            if (parseInitBehaviour.dotnetKey != dotnetKey)
            {
                return false;
            }
			
            return true;
        }

        public void Register(){
            // The new random GUID is saved as the device's key before sign-up, so the Login that
            // follows a successful registration finds it.
            string username = System.Guid.NewGuid().ToString();
			DeviceIdentification.Instance.SaveUserID( username );
            user.register(username, _registerFinished);
        }

        public void Login(){
            if (user.isLogged()){
                Debug.Log("Already logged");
                return;
            }
            string username = DeviceIdentification.Instance.GetUserID();
            // A missing key means this device never registered. A new account is created and then
            // logged in through _registerFinished.
            if (string.IsNullOrEmpty( username )){
                DebugTools.Print("Network: No ID. Register new", DebugTools.LogLevel.Warning);
                Register();
                return;
            }

            _userId = username;
            user.login(username, _loginFinished);
        }

        /// <summary>
        /// Unlike Login(), this ignores the device-stored key. _userId reaches the device only when
        /// a success callback runs in _update_callbacks.
        /// </summary>
        public void Login(string userId){
            if (user.isLogged()){
                Debug.Log("Already logged. Logging out....");
                Logout();
            }
            
            user.login(userId, _loginFinished);
            _userId = userId;
        }

        public void Logout(){
            if (!user.isLogged()){
                Debug.Log("Not logged");
                return;
            }
            user.logout(_logoutFinished_cb);
        }

        public bool isLogged(){
            if (user != null && user.isLogged()){
                return true;
            }
            return false;
        }

        public string getUserName(){
            if (isLogged()){
				// Returns the device-stored key, not the account's Parse user name, which is its
				// hash. The key is also the password, and AccountTransferKey hands out the same
				// string.
				return DeviceIdentification.Instance.GetUserID();
            }
            return string.Empty;
        }

        public string AccountTransferKey(){
            return getUserName();
        }

        /// <summary>
        /// Chains a logout and then a login with the other key; the login callbacks are added only
        /// after logout succeeds. If no one is logged in, Logout returns early and the chained
        /// login never runs. The handlers are appended with +=, alongside any existing ones.
        /// </summary>
        public void AccountTransfer(string key){
            _userId = key;
            onLogoutSuccessfully += () =>
            {
                onLoginSuccessfully += () =>
                {
                    Debug.Log("Account transfered !");
                };
                onLoginFailed += () =>
                {
                    Debug.LogWarning("Bad userId !");
                };
                Login(key);
            };
            Logout();
        }

        public Result<DateTime> getLogginTime(){
            Result<DateTime> logginTime = new Result<DateTime>();
            if (user.isLogged()){
                logginTime =  user.GetLogginTime();
            }else{
                logginTime.State = State.FAILED;
            }

            return logginTime;
        }

        public Result<DateTime> getRegisteredTime(){
            Result<DateTime> registerTime = new Result<DateTime>();
            if (user.isLogged()){
                registerTime = user.getRegisteredDate();
            }else{
                registerTime.State = State.FAILED;
            }
            return registerTime;
        }

        /// <summary>
        /// Without names, up to max users pass straight through. With names, FETCHED_LIST_MAX users
        /// are fetched and filtered by their "name" field, and the filtered list can hold as many
        /// matches as were fetched. Returning true only means a request was started.
        /// </summary>
        public bool GetUsers(Action<IList<CalrolioUserParse>> onFetched, IList<string> usersNames = null, int max = 10){
            
            if (user == null){
                return false;
            }

            if (usersNames == null){
                user.GetUsers(onFetched, max);
            }else{
                _tempMaxCount               = max;
                _tempUsersNames             = usersNames;
                _onFetchedFinishedTargetUsers= onFetched;
                user.GetUsers(_targetUsersFetchedCallback, FETCHED_LIST_MAX);
            }
            return true;
        }

        private void _targetUsersFetchedCallback(IList<CalrolioUserParse> fetchedList){
            IList<CalrolioUserParse> cloneFilteredList = new List<CalrolioUserParse>();
            foreach (var u in fetchedList){
                string uname = u.getData<string>("name").Value;
                foreach (string name in _tempUsersNames){
                    // CompareTo is a culture-sensitive comparison. The inner break adds each
                    // fetched user at most once, even if a name is listed twice.
                    if (name.CompareTo(uname) == 0){
                        cloneFilteredList.Add(u);
                        break;
                    }
                }
            }
            _onFetchedFinishedTargetUsers(cloneFilteredList);
		}


        private void _registerFinished(bool succesfully){
            DebugTools.PrintThis();
            if(succesfully){
                Login();
            }else{
                Debug.LogError("Network: Register failed");
            }
        }

        /// <summary>
        /// Runs in the Parse task continuation. It only fires the onLogin event and sets flags,
        /// leaving the stored Actions to Update. On failure _logingFinishedSuccessfully stays
        /// false, so Update takes the failure branch.
        /// </summary>
        private void _loginFinished(bool successfully){
            if(!successfully){
                Debug.LogWarning("Network: Can't login! No internet or bad username or password");
            }
            else{
                DebugTools.Print("Login successfully", DebugTools.LogLevel.Info);

                if (onLogin != null){
                    onLogin();
                }
                onLogin = null;

                _logingFinishedSuccessfully = true;
            }
            _logingFinished = true;
        }

        private void _logoutFinished_cb(bool successfully){
            _logoutFinished = true;
            if (successfully){
                _logoutFinishedSuccessfully = true;
            }else{
                DebugTools.Print("Can't logout!", DebugTools.LogLevel.Warning);
            }
        }

        /// <summary>
        /// Forces the next Update to run the login-success path, even without a login.
        /// </summary>
        public void CallLoginSuccessfullyCallback(){
            _logingFinished = true;
            _logingFinishedSuccessfully = true;
        }

        private void _update_callbacks(){
            if (_logingFinished){
                // A success callback is called once and then cleared, and the key is saved to the
                // device only at that point; with no callback registered, the key is not saved.
                // Failure callbacks are not cleared and fire on every later failure.
                if (_logingFinishedSuccessfully){
                    if (_onLoginSuccessfully == null){
                    }
                    else{
                        _onLoginSuccessfully();
                        _onLoginSuccessfully = null;
                        DeviceIdentification.Instance.SaveUserID(_userId);
                    }
                }
                else{
                    if (onLoginFailed == null){
                        DebugTools.Print("onLoginFailed callback does not exists!", DebugTools.LogLevel.Debug);
                    }
                    else{
                        onLoginFailed();
                    }
                }
                // Both flags are reset after handling, so each completion is reported once.
                _logingFinished = false;
                _logingFinishedSuccessfully = false;
            }
            if (_logoutFinished){
                if (_logoutFinishedSuccessfully){
                    if (_onLogoutSuccessfully == null){
                        DebugTools.Print("ononLogoutSuccessfully callback does not exists!", DebugTools.LogLevel.Warning);
                    }else{
                        _onLogoutSuccessfully();
                        _onLogoutSuccessfully = null;
                    }
                }else{
                    if (onLogoutFailed == null){
                        DebugTools.Print("ononLogoutFailed callback does not exists!", DebugTools.LogLevel.Warning);
                    }else{
                        onLogoutFailed();
                    }
                }
                _logoutFinished = false;
                _logoutFinishedSuccessfully = false;
            }
        }

        public void Update(){
            _update_callbacks();
        }

        /// <summary>
        /// Logout is started without a callback, and the quit does not wait for it.
        /// </summary>
        void OnApplicationQuit(){
            DebugTools.PrintThis();
            //Before quit logout logged user
            if (user != null){
                user.logout();
            }
        }

    } // class NetworkController
}// namespace
