/*
 * Fills the same leaderboard rows as its base class, but passes the keys of the Facebook friends
 * list to the leaderboard request where the base class passes null. It refreshes on Facebook login
 * instead of network login.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using HyperionApi.Storage;

namespace DraneVik
{
    class LeaderboardUiControllerFacebook : LeaderboardUIController
    {
        void OnEnable()
        {
            // Runs on every enable, including before Start; if scores arrive before Start has
            // collected rows, SetDatas ignores them.
            UpdateDatas();
        }
        void Start()
        {
            childContentNamePrefix = "UserScoreObject";
            
            SetHoldersElemenents(childContentNamePrefix);//inicijalizacija elemenata sa scene
            Hyperion.Facebook.OnLoginSuccessfully += _onSuccessfullyLogin;
            Hyperion.Facebook.OnLoginFailed += _onFailedLogin;
        }
        void _onSuccessfullyLogin()
        {
            UpdateDatas();
        }
        void _onFailedLogin()
        {
            Debug.LogWarning("Leaderboard Facebook: User not logged");
        }

        /// <summary>
        /// Declared with new, so it hides the base method and runs only when called through this
        /// type, as the handlers here do.
        /// </summary>
        public new void UpdateDatas(string dataKey = "highscore")
        {
            if (Hyperion.Facebook == null)
                return;
            IDictionary<string,string> datas = Hyperion.Facebook.GetFriendsList();
            // With no friends list yet, it subscribes to Facebook login so that the request is
            // repeated after login succeeds.
            if(datas == null)
            {
                Hyperion.Facebook.OnLoginSuccessfully += _onSuccessfullyLogin;
                return;
            }
            IList<string> clients = datas.Keys.ToList();
            Hyperion.Network.Leaderboards(dataKey, list =>
            {
                SetDatas(list);//nove podatke za scene
            }, clients, 10);
        }
    }
}
