/*
 * Wraps the shared network controller for game code: login and logout actions and listeners,
 * per-user keyed data reads and writes, leaderboard and user-list fetches, and login or
 * registration times. Every call goes through NetworkController.Instance, which is read fresh on
 * each access. Most methods log a required-service notice and return a default when the controller
 * is null. Failed fetches go to HandleFetchError, which inspects the call stack to log a hint or
 * throw. Leaderboard results arrive through a callback and are parked in temporary fields. They
 * reach the caller's delegate only when Update runs, so the owner must call Update regularly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HyperionApi.Network;
using HyperionApi.Network.Exceptions;
using System.Diagnostics;
using System.Linq;

namespace HyperionApi
{
	public class NetworkApi
	{
		#region Params
		
		public string[] defaultDataKeys;
		
		#endregion
		#region Variables
		/// <summary>
		/// Holds the caller's leaderboard delegate; Update invokes it once and then clears it, so
		/// each Leaderboards request gets at most one delivery.
		/// </summary>
		public Action<IDictionary<string, int>> LeaderboardCallback;
		public IList<CalrolioUserParse> Users;
		private IList<CalrolioUserParse> _leaderboardUserList_temp;
		/// <summary>
		/// Data key of the pending leaderboard request; all requests share it, so a second
		/// Leaderboards call before the first result arrives replaces it.
		/// </summary>
		private string _leaderboardTargetDataKey_temp;
		//execute callbacks from same thread as are triggerd, because they are triggert from another thread.
		private bool _triggerLeaderboardCallback;
		/// <summary>
		/// Name-to-value map built by the fetch callback and held until Update hands it to
		/// LeaderboardCallback.
		/// </summary>
		private IDictionary<string,int> _leaderboardData_temp;
		#endregion
		#region Lifecycle
		public NetworkApi()
		{
			init();
		}
		#endregion
		#region Listeners
		public Action OnLoginSuccessfully
		{
			get { return _networkManager.onLoginSuccessfully; }
			set
			{
				_networkManager.onLoginSuccessfully = value;
			}
		}
		
		public Action OnLoginFailed
		{
			get { return _networkManager.onLoginFailed; }
			set
			{
				// The listener is stored only when a login is underway or done; otherwise the
				// setter invokes the value at once and stores nothing, so it won't fire later.
				if (_networkManager.LogingCalled || IsLogin())
				{
					_networkManager.onLoginFailed = value;
				}
				else
				{
					//If login is not called call action
					//UserLogin will be called as soon as Parse initailize itself.
					if (value != null) value();
				}
			}
		}
		
		public Action OnLogoutSuccessfully
		{
			get { return _networkManager.onLogoutSuccessfully; }
			set { _networkManager.onLogoutSuccessfully = value; }
		}
		
		public Action OnLogoutFailed
		{
			get { return _networkManager.onLogoutFailed;}
			set { _networkManager.onLogoutFailed = value; }
		}
		#endregion
		#region Callbacks
		public void Update()
		{
			//If triggert on another thread catch it here and execute funcitons on Unity Thread
			if (_triggerLeaderboardCallback && LeaderboardCallback != null)
			{
				_triggerLeaderboardCallback = false;
				LeaderboardCallback(_leaderboardData_temp);
				LeaderboardCallback = null;
			}
		}
		#endregion
		#region Exceptions
		/// <summary>
		/// Runs the action only while a user is logged in; otherwise the action is dropped, neither
		/// run nor queued.
		/// </summary>
		public void Do(Action action)
		{
			if (IsLogin())
			{
				action();
			}
			else
			{
				//ignore errors
			}
		}	
		#endregion
		#region Base Core
		/// <summary>
		/// Called from the constructor; calling it again resets the default keys and empties Users.
		/// </summary>
		public void init()
		{
			defaultDataKeys = new[] {"name","highscore","facebookId"};	
			Users = new List<CalrolioUserParse>();
		}
		
		public void Logout()
		{
			_networkManager.Logout();	
		}
		
		public void Register()
		{
			_networkManager.Register();
		}
		
		public void Login()
		{			
			_networkManager.Login();
		}
		
		public void Login (string userID)
		{
			_networkManager.Login(userID);
		}
		
		public bool IsLogin()
		{
			return _networkManager.isLogged();
		}
		
		public string GetUserName()
		{
			return _networkManager.getUserName();
		}

		public string AccountTransferKey()
		{
			return _networkManager.AccountTransferKey();
		}

		public void AccountTransfer(string key)
		{
			_networkManager.AccountTransfer(key);
		}

		#endregion
		#region Core Data
		public bool HasKey(string key)
		{
			var returnValue = false;
			
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return returnValue;
			}
			
			// On FAILED the error handler runs and false is returned; any state other than
			// SUCCESSFUL also yields false.
			var getc = _networkManager.Datas.HasKey(key);
			if (getc.State == State.FAILED)
			{
				HandleFetchError();
			}
			else if (getc.State == State.SUCCESSFUL)
			{
				returnValue = getc.Value;
			}
			
			return returnValue;
		}
		
		public T GetData<T>(string key)
		{
			T returnValue = default(T);
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return returnValue;
			}
			//Autoinitialization
			if (!HasKey(key))
			{
				//if you are looking for string return empty string
				T valueDefault = default(T);
				// Missing keys are created before reading: strings get string.Empty instead of
				// null, and other types get default(T). For example, GetData<int>("highscore") on
				// a new user writes 0 and then reads 0. SetData repeats the HasKey check and logs
				// a missing-key warning.
				if(typeof(T).Name.Equals("String"))
				{
					SetData(key,string.Empty);
				}else{
					// otherwize return the default type
					SetData(key,valueDefault);
				}
			}
			// A failed read or a null value leaves default(T) in place, so the return value alone
			// does not tell a stored default from a failed fetch.
			var getc = _networkManager.Datas.Get<T>(key);
			if (getc.State == State.FAILED)
			{
				HandleFetchError();
			}
			else if (getc.State == State.SUCCESSFUL && getc.Value != null)
			{
				returnValue = getc.Value;
			}
			
			return returnValue;
		}
		
		public void SetData<T>(string key, T value)
		{
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return;
			}
			//if data for key is not initialized
			if (!HasKey(key))
			{
				// A missing key only warns; the Set below still runs and creates it.
				UnityEngine.Debug.LogWarning("Hyperion:Network: Missing key: " + key + " that you want to set. Create new!");
			}
			var setc = _networkManager.Datas.Set(key, value);
			if (setc.State == State.FAILED)
			{
				HandleFetchError();
			}
		}
		
		public void Add (string key, object value)
		{
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return;
			}
			var getc = _networkManager.Datas.Add(key,value);
			if (getc.State == State.FAILED)
			{
				HandleFetchError();
			}
		}
		#endregion
		#region Users
		public void Leaderboards(string dataKey, Action<IDictionary<string,int>> fetchedFinished, IList<string> userNames = null, int max = 10)
		{
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return;
			}
			// The key and delegate are stored only when GetUsers accepts the request; userNames
			// and max (10 by default) are passed through to it.
			if (_networkManager.GetUsers(_leaderboardUserList_CB, userNames, max))
			{
				this._leaderboardTargetDataKey_temp = dataKey;
				LeaderboardCallback = fetchedFinished;
			}
		}
		
		void _leaderboardUserList_CB(IList<CalrolioUserParse> onFetched)
		{
			// Maps each user's name to the int stored under the requested key. Users lacking the
			// key are skipped with a warning, and when two users share a name the first one seen
			// is kept.
			IDictionary<string,int> userList = new Dictionary<string,int>();
			
			foreach (CalrolioUserParse user in onFetched)
			{
				var name = user.getData<string>("name").Value;
				if (!user.hasData(_leaderboardTargetDataKey_temp).Value)
				{
					UnityEngine.Debug.LogWarning("Parse user corupted: " + name + " don't have key: " + _leaderboardTargetDataKey_temp);
					continue;
				}
				var data = user.getData<int>(_leaderboardTargetDataKey_temp).Value;
				if (userList.ContainsKey(name))
				{
					UnityEngine.Debug.LogWarning("Network Leaderboard: User with same name already addded to list");
					continue;
				}
				userList.Add(name, data);
			}
			_leaderboardData_temp = userList;
			// Delivery is deferred: Update reads this flag and the map above on its next run.
			_triggerLeaderboardCallback = true;
		}
		#endregion
		public void FetchUsersList()
		{
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return;
			}
			// Asks for up to 10 users with no name list; the callback replaces Users wholesale
			// with the fetched list.
			_networkManager.GetUsers(_setUsersList,null,10);
		}
		
		private void _setUsersList(IList<CalrolioUserParse> users)
		{
			this.Users = users;
		}
		
		#region Core
		#region SDKTime
		public DateTime GetLogginTime () // used as last login time
		{
			DebugTools.PrintThis();
			
			DateTime returnValue = default(DateTime);
			
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return returnValue;
			}
			var ret = _networkManager.getLogginTime();
			if (ret.State == State.FAILED)
			{
				HandleFetchError();
			}
			// ret.Value is returned even after a failure, once HandleFetchError has logged or
			// thrown.
			returnValue = ret.Value;
			
			return returnValue;
		}
		
		public TimeSpan GetLogginDuration()
		{
			DebugTools.PrintThis();
			
			TimeSpan returnValue = default(TimeSpan);
			
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return returnValue;
			}
			
			var ret = _networkManager.getLogginTime();
			if (ret.State == State.FAILED)
			{
				HandleFetchError();
			}
			else
			{
				// Elapsed time is current UTC time minus the stored login time. For example, a
				// login at 10:00 UTC read at 10:30 UTC gives 30 minutes; on failure a zero
				// TimeSpan is returned.
				returnValue = DateTime.Now.ToUniversalTime() - ret.Value;
			}
			return returnValue;
		}
		
		public DateTime GetRegisteredDate()
		{
			DebugTools.PrintThis();
			
			DateTime returnValue = default(DateTime);
			
			if (_networkManager == null)
			{
				DebugTools.RequiredServices("Network");
				return returnValue;
			}
			
			var ret = _networkManager.getRegisteredTime();
			if (ret.State == State.FAILED)
			{
				HandleFetchError();
			}
			returnValue = ret.Value;
			
			return returnValue;
		}
		#endregion
		#endregion
		private NetworkController _networkManager
		{
			// Read on every access, so a controller created or replaced later is picked up without
			// re-creating this object.
			get { return NetworkController.Instance; }
		}
		
		#region EM
		/// <summary>
		/// Handles the fetch error. Called only when fetch fails.
		/// </summary>
		private void HandleFetchError()
		{
			var inStart = false;
			
			var stackTrace = new StackTrace();
			
			// Frame 1 is the method that called this handler (for example GetData or HasKey), and
			// frame 2 is whoever called that method.
			var invoker1MethodName = stackTrace.GetFrame(1).GetMethod().Name;
			
			var invoker2MethodName = stackTrace.GetFrame(2).GetMethod().Name;
			
			// Collapses longer names containing Start, so that StartGame, for example, becomes
			// Start and the switch below treats it as Start.
			if (invoker2MethodName.Contains("Start") && invoker2MethodName.Length > 5)
			{
				invoker2MethodName = "Start";
			}
			
			var invoker2Class = stackTrace.GetFrame(2).GetMethod().DeclaringType.Name;
			
			var solution = " solution: <color=green>" + "Please run target line in form: ";
			
			var problem = "<color=blue>User not logged error in: " + invoker2Class + "." + invoker2MethodName + "()</color>. ";
			
			
			var reason = string.Empty;
			// Only GetData and GetLogginTime as direct callers get a reason and a suggested
			// Do(...) wrapping, and both mark the error as start-time.
			switch (invoker1MethodName)
			{
			case "GetData":
				reason = "<color=red>Assignment fail. Data not fetched</color>. ";
				solution += "Do(()=>{ <your error line>(var data = Network.Get<dataType>(dataKey);) });</color>.";
				inStart = true;
				break;
				
			case "GetLogginTime":
				reason = "<color=red>Assignment fail. Data not fetched</color>. ";
				solution += "Do(()=>{ <your error line>(var data = Network.GetLogginTime;) });</color>.";
				inStart = true;
				break;
			}
			
			switch(invoker2MethodName)
			{
			case "Update":
				break;
				
			case "Start":
				inStart = true;
				break;
				
			case "GetUsername":
				break;
			}
			
			//User not logged in error
			if(Environment.StackTrace.Contains("ActionQueue") && inStart)
			{
				// Throws only when the full stack trace mentions ActionQueue and the start-time
				// flag is set. Otherwise the warning is logged unless the trace mentions Update,
				// so failures under Update stay silent.
				throw new UserNotLoggedException();
			}
			//Data not initialzied or some other error
			else if (!Environment.StackTrace.Contains("Update"))
			{
				UnityEngine.Debug.LogWarning(reason + " cause -> " + problem + solution);
			}
		}
		#endregion
	}
}
