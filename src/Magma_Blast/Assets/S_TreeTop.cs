/*
 * Starts the audio source at child 28 of GameHandler's audio object when the player leaves this
 * trigger, unless it already plays; while it plays, Update sets its volume to the player's
 * SpeedFloat times timeScale.
 */
using UnityEngine;

public class S_TreeTop : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(GameHandler._instance.audioSources.transform.GetChild(28).GetComponent<AudioSource>().isPlaying){
			GameHandler._instance.audioSources.transform.GetChild(28).GetComponent<AudioSource>().volume= GameHandler._instance.Player.SpeedFloat*Time.timeScale;
		}
	}

	void OnTriggerExit2D (Collider2D other){
		if(other.transform.root.tag == "Player" && !GameHandler._instance.audioSources.transform.GetChild(28).GetComponent<AudioSource>().isPlaying){
			GameHandler._instance.audioSources.transform.GetChild(28).GetComponent<AudioSource>().Play();
		}
	}

}
