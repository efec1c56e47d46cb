/*
 * Shares text and screenshots through the Android native share intent. The screenshot overloads
 * capture the screen, wait in a coroutine, then pass the saved file path on to sharing. The
 * parameterless overload uses shareTextDefault as its text. LoadImage reads an image file back
 * into a texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using System.IO;

namespace HyperionApi
{
		public class ShareApi : MonoBehaviour
		{
				#region Params
				public string shareTextDefault = "Whoa! look at my new score!";
				#endregion
		
				#region Lifecycle
				public ShareApi ()
				{
			
				}

				#endregion

				#region Methods
				public void Native ()
				{
						if (Application.internetReachability == NetworkReachability.NotReachable) {
								Hyperion.Notify.NoInternet ();
								return;
						}
				
						var path = "screenshot.png";
						
						StartCoroutine (ScreenshotAndSend (path, shot => EtceteraAndroid.shareImageWithNativeShareIntent (shot, this.shareTextDefault)));
				}

				public void Native (string text)
				{
						// Text-only shares still attach a screenshot, with empty subject and
						// chooser text.
						Native (text, string.Empty, string.Empty);
				}
		
		
				public void Native (string text, string subject, string chooserText)
				{
						var path = "screenshot.png";
			
						// No reachability check here; the four-argument overload checks it after
						// the screenshot delay.
						StartCoroutine (ScreenshotAndSend (path, shot => Native (text, subject, chooserText, shot)));
				}
		
				public void Native (string text, string subject, string chooserText, string imagePath)
				{
						if (Application.internetReachability == NetworkReachability.NotReachable) {
								Hyperion.Notify.NoInternet ();
								return;
						}
				
						EtceteraAndroid.shareWithNativeShareIntent (text, subject, chooserText, imagePath);
				}

				// The screenshot is written after the frame ends: what is sent waits for it
				protected IEnumerator ScreenshotAndSend (string imgName, System.Action<string> send)
				{
						Application.CaptureScreenshot (imgName);
						// Fixed five-second wait; the path handed on is built under
						// persistentDataPath, where the relative screenshot name is expected to
						// land.
						yield return new WaitForSeconds (5);
						send (Path.Combine (Application.persistentDataPath, imgName));
				}
		
		
		
		
				public static Texture2D LoadImage (string filepath)
				{
						Texture2D tex = null;
		
						if (File.Exists (filepath)) {
								byte[] fileData = File.ReadAllBytes (filepath);
								// Returns null when the file is missing; the 2x2 size is a
								// placeholder that LoadImage replaces with the image's own size.
								tex = new Texture2D (2, 2);
								tex.LoadImage (fileData);
						}
		
						return tex;
				}
		
				#endregion
		}
}
