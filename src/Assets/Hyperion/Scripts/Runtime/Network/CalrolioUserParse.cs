/*
 * Wraps one Parse user account and its session for the game's network layer. login first signs in
 * with a hashed public name and the raw key as password, then falls back to the key as user name,
 * and moves such accounts to the public name. _sessionInitialize then fetches the session and
 * reports the outcome through the callback. isLogged needs both _user and _session, so data writes
 * and date queries succeed only after that whole chain. Outcomes come back either as a Result
 * object or through callbacks run from Parse task continuations.
 */
using System;
using Parse;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using HyperionApi.Network.Exceptions;

namespace HyperionApi.Network{
    public class CalrolioUserParse{
        private ParseUser _user;
        private ParseSession _session;
        /// <summary>
        /// Static, so one in-progress flag is shared by every instance, including the wrappers that
        /// GetUsers builds. A second login anywhere is ignored until the first task finishes.
        /// </summary>
        private static bool _logging;
        /// <summary>
        /// Per-instance guard that drops GetUsers calls while a query is running. Dropped calls
        /// never invoke their callback.
        /// </summary>
        private bool _gettingUsersInProcess;

        public bool LogingCalled{
            get{return _logging;}
            set{_logging = value;}
        }

        /// <summary>
        /// Checks only _user, not the session, so wrappers made by Create answer too. With no user,
        /// Value stays false and State is FAILED.
        /// </summary>
        public Result<bool> hasData(string key){
            Result<bool> result = new Result<bool>();
            if (_user == null){
                result.State = State.FAILED;
            }else{
                result.Value = _user.ContainsKey(key);
            }
            return result;
        }

        public Result<T> getData<T>(string key){
            Result<T> result = new Result<T>();
            if (_user == null){
                result.State = State.FAILED;
            }else{
                
                // Reads from the user object held here; no fetch from the server happens in this
                // method.
                result.Value = _user.Get<T>(key);
            }
            return result;
        }

        public Result setData<T>(string key, T value){
            Result result = new Result();
            // The field is written locally first and then saved. The Result is returned before the
            // save completes, and its State switches to FAILED afterwards only if the save task
            // faults.
            if (isLogged()){
                _user[key] = value;
                _user.SaveAsync().ContinueWith(t => { if (t.IsFaulted) result.State = State.FAILED; });
            }else{
                result.State = State.FAILED;
            }
            return result;
        }

        public bool isLogged(){
            if (_user == null || _session == null){
                return false;
            }
            return true;
        }

        public void login(string userId, Action<bool> onLogin = null){
            DebugTools.Print("Login userID: " + userId, DebugTools.LogLevel.Info);
            // A null or empty key returns before the in-progress flag is set, and onLogin is never
            // invoked.
            if (userId == null || userId.Length == 0) return;

            // While another login is running, this call returns without invoking onLogin.
            if (_logging){ DebugTools.Print("Already logging in", DebugTools.LogLevel.Info); return; }
            _logging = true;
            DebugTools.Print("Parse.LogInAsync userId: " + userId, DebugTools.LogLevel.Trace);
            // An account registered under the key itself as its user name logs in by the key alone, and takes its public name
            System.Threading.Tasks.Task<ParseUser> loginTask = ParseUser.LogInAsync(PublicName(userId), userId)
                .ContinueWith(t => t.IsFaulted ? ParseUser.LogInAsync(userId, userId) : t, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
            // The continuation clears the shared flag on both outcomes, so a later login can
            // start.
            loginTask.ContinueWith(t =>
            {
                DebugTools.Print("Login query finished", DebugTools.LogLevel.Debug);
                _logging = false;
                // Faulted here means both attempts failed: the hashed-name attempt and the
                // fallback with the raw key as user name.
                if (t.IsFaulted){
                    DebugTools.Print("Login failed", DebugTools.LogLevel.Info);
                    if (onLogin != null){
                        onLogin(false);
                    }
                }else{
                    DebugTools.Print("Login succesfully", DebugTools.LogLevel.Trace);
                        
                    _user = ParseUser.CurrentUser;
                    // True only when the fallback matched, meaning the account's user name is
                    // still the raw key. The account is renamed to the hash. The "name" field
                    // follows only if it still held the key, so a changed display name is kept.
                    // The save is not awaited.
                    if (_user.Username == userId){
                        _user.Username = PublicName(userId);
                        if (_user.ContainsKey("name") && _user.Get<string>("name") == userId) _user["name"] = _user.Username;
                        _user.SaveAsync();
                    }
                    // onLogin(true) is deferred to the session step, so success is reported only
                    // once _session is set and isLogged turns true.
                    _sessionInitialize(onLogin);
                }
            });

            //onLogined is invoked in initializeSession
            DebugTools.Print("Login called finished", DebugTools.LogLevel.Trace);

        }

        public void register(string userId, Action<bool> onRegister = null){

            DebugTools.PrintThis();

            // The user name and e-mail both derive from the hash, and the key is the password,
            // which matches what login tries first. For example, any key gives a 64-character hex
            // user name and an e-mail made of those characters plus the fixed domain.
            string publicName = PublicName(userId);
            var user = new ParseUser()
            {
                Username = publicName,
                Password = userId,
                Email = publicName + "@gmail.com"
            };
                

            //Add custom variables
            NetworkController nController = NetworkController.Instance;
            // Without a controller the account is still signed up, just without any zeroed default
            // or custom fields.
            if (nController == null){
                DebugTools.Print("No NetworkController. Game persistent datas not initialized for registered datas !", DebugTools.LogLevel.Error);
            }else{
                foreach (string def in Hyperion.Network.defaultDataKeys){
                    user[def] = 0;
                }

                string customDataKey = string.Empty;
                // Custom keys that repeat a default key are skipped, so each field is zeroed once.
                // customDataKey collects the rest as ", a, b" for the log line only.
                foreach (string name in nController.customDataKeys){
                    bool isDefaultDataKey = false;
                    foreach (string def in Hyperion.Network.defaultDataKeys){
                        if (def.Equals(name)){
                            isDefaultDataKey = true;
                            break;
                        }
                    }
                    if (isDefaultDataKey) continue;

                    customDataKey += ", " + name;
                    user[name] = 0;
                }


                //Data fields default settings
                user["name"] = publicName;
                // Like "name" above, this is set after the loops, so it overrides a zero that a
                // same-named default or custom key put there.
                user["highscore"] = 0;
                DebugTools.Print("Create persistent data for registered user: " + customDataKey, DebugTools.LogLevel.Info);
            }

            System.Threading.Tasks.Task signUpTask = user.SignUpAsync();
            // Without a callback, sign-up still runs but its outcome is not observed.
            if (onRegister != null){
                signUpTask.ContinueWith(t =>
                    {
                        if (t.IsFaulted){
                            onRegister(false);
                        }else{
                            onRegister(true);
                        }
                    });
            }
            Debug.Log("Registered new user: " + userId);
        }

        public void logout(Action<bool> logoutFinished = null){
            DebugTools.PrintThis();

            
            // On failure the user and session are kept, so isLogged stays true. The callback
            // receives the negation of IsFaulted on either outcome.
            ParseUser.LogOutAsync().ContinueWith(t =>
                {
                    if (t.IsFaulted){
                        DebugTools.Print("Logout failed !", DebugTools.LogLevel.Warning);
                    }
                    else{
                        _user = null;
                        _session = null;
                    }
                    if (logoutFinished != null){
                        logoutFinished(!t.IsFaulted);
                    }
                });
        }

        public Result<DateTime> GetLogginTime(){
            DebugTools.PrintThis();
            Result<DateTime> result = new Result<DateTime>();
            if (!isLogged()){
                result.State = State.FAILED;
            }else{
                // The cast unwraps the nullable creation time. It is when this session was created
                // on the server, not when the account was.
                result.Value = (DateTime)_session.CreatedAt;
            }

            return result;
        }

        public Result<DateTime> getRegisteredDate(){
            DebugTools.PrintThis();
            Result<DateTime> result = new Result<DateTime>();
            if (!isLogged()){
                result.State = State.FAILED;
            }else{
                result.Value = (DateTime)_user.CreatedAt;
            }

            return result;
        }


        public void GetUsers(Action<IList<CalrolioUserParse>> onFetched, int max = 10){
            DebugTools.PrintThis();
            if (_gettingUsersInProcess){
                return;
            }
            _gettingUsersInProcess = true;
            var userQuery = new ParseQuery<ParseUser>();
            // The query has no limit or filter, so the server decides how many users come back,
            // and the loop keeps the first max of them. With max 3 and five results, three
            // wrappers are passed on. With max 0 or below, c never equals max and all are kept.
            userQuery.FindAsync().ContinueWith(t =>
                {
                    // On failure the guard is reset but onFetched is never invoked.
                    if (t.IsFaulted){
                        DebugTools.Print("CalrolioUserParse: Can't fetch users from server !", DebugTools.LogLevel.Error);
                        _gettingUsersInProcess = false;
                    }else{
                        var users = t.Result;
                        IList<CalrolioUserParse> fetchedUsers = new List<CalrolioUserParse>();
                        int c = 0;
                        foreach (var user in users){
                            var eipUser = Create(user);
                            fetchedUsers.Add(eipUser);
                            c++;
                            if (c == max){
                                break;
                            }
                        }
                        onFetched(fetchedUsers);
                        _gettingUsersInProcess = false;
                    }
                });
        }

        /// <summary>
        /// Throws synchronously when no user is set, before any request is sent.
        /// </summary>
        private void _sessionInitialize(Action<bool> onLogin = null){
            DebugTools.PrintThis();
            if (_user == null){
                throw new UserNotLoggedException();
            }

            ParseSession.GetCurrentSessionAsync().ContinueWith(
                f => {
                    DebugTools.Print("GetSessionAsync fetched", DebugTools.LogLevel.Debug);
                    // A failed fetch reports false and then throws inside the continuation. The
                    // throw faults that task instead of reaching the caller, and _session stays as
                    // it was.
                    if (f.IsFaulted) {
                        if (onLogin != null){
                            onLogin(false);
                        }
                        throw new UserSessionException();
                    }

                    _session = f.Result;
                    if (onLogin != null){
                        onLogin(true);
                    }
                });
        }


        // Every client reads user names (the users query, leaderboard names): the account's is its key's hash,
        // and the key itself, which logs in, is the password.
        private static string PublicName(string userId){
            // SHA-256 yields 32 bytes, so the name is always 64 lowercase hex characters. The same
            // key maps to the same name on every device.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(userId))).ToLowerInvariant();
        }

        /// <summary>
        /// The wrapper has a user but no session, so isLogged is false on it. hasData and getData
        /// still work because they check only _user.
        /// </summary>
        private CalrolioUserParse Create(ParseUser user){
            DebugTools.PrintThis();
            return new CalrolioUserParse()
                {
                    _user = user
                };
        }
    } // class CalrolioUserParse
}// namespace
