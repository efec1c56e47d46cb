/*
 * Starts and stops child 42 of GameHandler's audioSources object; Start and Update do nothing.
 */
using UnityEngine;

public class S_LowFuelAlert : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	}
	public void PlayAlertSound(){
		GameHandler._instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Play();
	}
	public void StopAlertSound(){
		GameHandler._instance.audioSources.transform.GetChild(42).GetComponent<AudioSource>().Stop();
	}
}
