/*
 * Gives game code keyed access to the logged-in user's fields. Each call returns a FAILED Result
 * when no user is set or isLogged is false, and otherwise forwards to CalrolioUserParse. Add
 * builds an integer increment on top of Get and Set.
 */
using System;

namespace HyperionApi.Network{

    public class NetworkDataManager{

        private CalrolioUserParse _user;

        public NetworkDataManager(CalrolioUserParse user){
            _user = user;
        }


        public bool isLogged(){
            if (_user != null && _user.isLogged()){
                return true;
            }
            return false;
        }

        public Result<bool> HasKey(string key){
            Result<bool> result = new Result<bool>();
            if (_user == null || !_user.isLogged()){
                result.State = State.FAILED;
            }else{
                result = _user.hasData(key);
            }
            return result;
        }
        public Result<T> Get<T>(string key){
            Result<T> result = new Result<T>();
            if (_user == null || !_user.isLogged()){
                result.State = State.FAILED;
            }else{
                result = _user.getData<T>(key);
            }
            return result;
        }

        public Result Set<T>(string key, T value){
            Result result = new Result();
            if (_user == null || !_user.isLogged()){
                result.State = State.FAILED;
            }else{
                result = _user.setData<T>(key, value);
            }
            return result;
        }

        /// <summary>
        /// Supports only int values; any other type throws. The current value is read, summed and
        /// written back: with 5 stored, Add(key, 3) sets 8 and returns Value 8. If the read fails,
        /// its FAILED State is returned and nothing is written. The warning does not stop the call.
        /// </summary>
        public Result Add(string key, object val){
            Result result  = new Result();
            if (!isLogged()){
                DebugTools.Print("User not logged but you call NetworkDataManager.Add method", DebugTools.LogLevel.Warning);
            }
            Result returnResult = new Result();
            if (val is int){
                Result<int> current = Get<int>(key);
                returnResult.State = current.State;
                result.Value = current.Value;
                result.Value = (int)result.Value + (int)val;
                if(returnResult.State == State.SUCCESSFUL){
                    returnResult = Set<int>(key, (int)result.Value);
                    returnResult.Value = result.Value;
                }
            }else{
                throw new Exception("CalrolioDataManager: Cannot add these two types");
            }
            return returnResult;
        }
    }
}// namespace
