/*
 * Raises OnNoInternet for listeners when NoInternet is called, and shows a one-button Android
 * native alert through EtceteraAndroid.
 */
using System;
using UnityEngine;
using Prime31;

namespace HyperionApi
{
	public class NotifyApi : MonoBehaviour
	{
		#region Lifecycle
		public NotifyApi()
		{
		}
		#endregion
		#region Events
		public event Action OnNoInternet;
		#endregion
		void Start ()
		{
		}

		public void NoInternet ()
		{
			if (this.OnNoInternet != null)
			{
				this.OnNoInternet();
			}
		}
		
		public void NativeDialog(string title, string message, string positiveButton)
		{
			EtceteraAndroid.showAlert(title,message,positiveButton);
		}
		
	}
}
