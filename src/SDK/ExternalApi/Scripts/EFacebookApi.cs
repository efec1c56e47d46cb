using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace HyperionApi
{
	/// <summary>
	/// FacebookAPI.
	/// </summary>
	public class EFacebookApi : MonoBehaviour {


		public Action _onloginSuccessfully;
		private Action _onLoginFailed;
		public Action OnLoginCanceled;

		private string _userName;
		private string _userID;

		private Texture2D _profileImage;
		private IDictionary<string, string> _friendsList;

		private bool _loginSuccessfully = false;
		private bool _loginFailed = false;
		private bool _loginCanceled = false;

		private bool _imageShared;

        private bool _logging;

        private bool _fb_initFinished = false;
		private bool _fb_callInit = false;

		public string facebookSDKVersion = "facebook-unity-sdk-7.3.0";

		/// <summary>
		/// This will be called when login has been successfully called from somewhere else.
		/// Adding a function to this callback after login has been performed will call it immediatelly.
		/// </summary>
		public Action OnLoginSuccessfully {
			get {
				return _onloginSuccessfully;
			}
			set {
				// When already logged in, the flag makes Update call the new handler on the next
				// frame.
				if(IsLoggedIn) {
					_onloginSuccessfully = value;
					_loginSuccessfully = true;
				} else {
					_onloginSuccessfully = value;
				}	
			}
		}

		/// <summary>
		/// This will be called when login has failed somewhere else. 
		/// Adding a function to this callback after login has been called and failed will call it once.
		/// </summary>
		public Action OnLoginFailed {
			get {
				return _onLoginFailed;
			}
			set {
			   	if(IsLoggedIn) return;

				// IsLoggedIn is always false here, so with no login in progress the handler is
				// invoked at once and not stored.
				if(_logging) {
					_onLoginFailed = value;
				} else if(!_logging && !IsLoggedIn){
					if(value != null) value();
				} else {
					_loginFailed = true;
					_onLoginFailed = value;
				}
			}
		}

		/// <summary>
		/// Returns true when connected
		/// </summary>
		public bool IsLoggedIn {
			get {
                // Always false, so every getter below returns null.
                return false;
			}
		}

		public bool LogingCalled {
			get {
				return _logging;
			}
			set {
				_logging = value;
			}
		}

		public void MissingPlugin(){
			Debug.LogWarning("HyperionSDK: Facebook: missing plugin: " + facebookSDKVersion);
		}

		/// <summary>
		/// Logins the dialog.
		/// </summary>
		public void LoginDialog() {
			// Marks a login as in progress, which makes OnLoginFailed store handlers instead of
			// calling them.
			_fb_callInit = true;
			_logging = true;
		}
		
		public string GetUserID() {
			if(!IsLoggedIn)
				return null;
			return _userID;
		}

		public string GetUserName() {
			if(!IsLoggedIn)
				return null;
			return _userName;
		}

		public Texture2D GetProfileImage() {
			if(!IsLoggedIn)
				return null;
			return _profileImage;
		}

		public IDictionary<string, string> GetFriendsList() {
			if(!IsLoggedIn)
				return null;
			return _friendsList;
		}

		/// <summary>
		/// Share this instance.
		/// </summary>
		public void Share() {
			this._imageShared = false;
			StartCoroutine( _takeScreenshotAndPublish() );
		}

		private IEnumerator _takeScreenshotAndPublish() {
			// ReadPixels reads the frame buffer, which holds the finished frame only after
			// rendering, hence the wait.
			yield return new WaitForEndOfFrame();
			  
			// Create a texture in RGB24 format the size of the screen.
			int width = Screen.width;
			int height = Screen.height;
			var tex = new Texture2D( width, height, TextureFormat.RGB24, false );

			// Read the screen contents into the texture.
			tex.ReadPixels( new Rect(0f, 0f, width, height), 0, 0 );
			tex.Apply();

			// Encode the texture into PNG format.
            var screenshot = tex.EncodeToPNG();
			// The PNG bytes are kept; the texture is destroyed to free its memory once encoded.
			Destroy( tex );

			// Create a Web Form
			var wwwForm = new WWWForm();
			wwwForm.AddBinaryData( "image", screenshot, "InteractiveConsole.png" );
			wwwForm.AddField( "message", "herp derp.  I did a thing!  Did I do this right?" );

			 MissingPlugin();
		}

		/// <summary>
		/// Loads the png texture.
		/// </summary>
		/// <returns>The PNG texture.</returns>
		/// <param name="filePath">File path.</param>
		public static Texture2D LoadPNG(string filePath) {
			Texture2D tex = null;
			if (System.IO.File.Exists(filePath)) {
				byte[] fileData = System.IO.File.ReadAllBytes(filePath);
				// 2x2 is a placeholder size; LoadImage resizes the texture to the image. A missing
				// file yields null.
				tex = new Texture2D(2, 2);
				tex.LoadImage(fileData);
			}
			return tex;
		}

        protected void Update() {
            // Each flag is cleared before its handler runs, so a handler that sets the flag again
            // is called on the next frame, not in a loop.
            if(_loginSuccessfully) {
                _loginSuccessfully = false;
                if(OnLoginSuccessfully != null)
                    OnLoginSuccessfully();
            }

            if(_loginFailed) {
                _loginFailed = false;
                if(OnLoginFailed != null)
                    OnLoginFailed();
            }

            if(_loginCanceled) {
                _loginCanceled = false;
                if(OnLoginCanceled != null)
                    OnLoginCanceled();
            }
        }

        protected void OnGUI() {
                // Runs once per finished init, since the flag is cleared first.
                if (_fb_initFinished) {
                    _fb_initFinished = false;
                    List<string> perms = new List<string>(){"publish_actions"};

					MissingPlugin();
                }
        }

		void _fb_onInitComplete() {
		
		}
	}
}
