/*
 * Falling stone tagged Enemy that drives sounds by index in GameHandler's audioSources. Its first
 * trigger contact of any kind lightens it to mass 0.1 and starts a ten-second timer that spawns
 * effect once and destroys the stone. Player contacts choose an impact sound from the stone's
 * speed; other contacts choose one only when the player is within 25 units along x. Each frame it
 * also scales the volume of the sounds it uses by timeScale.
 */
using UnityEngine;
using System.Collections;

public class S_Stone : MonoBehaviour {
	
	public GameObject effect;
	bool isHit, done;
	
	
	void Start () {
		tag = "Enemy";
	}
	void Update () {
		// Once the stone is low enough (local y at most 25) and within 20 units of the player
		// along x, child 40 starts unless it is already playing.
		if (transform.localPosition.y <= 25) {
			if (GameHandler._instance.Player.transform.position.x + 20 >= transform.position.x) {
				if (transform.position.x + 20 >= GameHandler._instance.Player.transform.position.x) {
					if (!GameHandler._instance.audioSources.transform.GetChild(40).GetComponent<AudioSource>().isPlaying) {
						GameHandler._instance.audioSources.transform.GetChild(40).GetComponent<AudioSource>().Play();
					}
				}
			}
		}
		// Volume follows timeScale, so slow motion quietens these sounds and a timeScale of 0
		// mutes them; every stone repeats this each frame.
		if (GameHandler._instance.audioSources.transform.GetChild(31).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(31).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(34).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(34).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(35).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(35).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(36).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(36).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(37).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(37).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(38).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(38).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(39).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(39).GetComponent<AudioSource>().volume = Time.timeScale;
		}
		if (GameHandler._instance.audioSources.transform.GetChild(40).GetComponent<AudioSource>().isPlaying) {
			GameHandler._instance.audioSources.transform.GetChild(40).GetComponent<AudioSource>().volume = Time.timeScale;
		}
	}
	/// <summary>
	/// Started through the isHit guard, with time 10.
	/// </summary>
	IEnumerator DelayedDeath(float time){
		yield return new WaitForSeconds (time);
		// Child 31 plays only if the player is within 25 x units when the timer ends.
		if (GameHandler._instance.Player.transform.position.x + 25 >= transform.position.x) {
			if (transform.position.x + 25 >= GameHandler._instance.Player.transform.position.x) {
				GameHandler._instance.audioSources.transform.GetChild(31).GetComponent<AudioSource>().Play();
			}
		}
		// done makes the effect spawn at most once.
		if (!done) {
			Instantiate (effect, transform.position, Quaternion.identity);
		}
		done = true;
		Destroy (gameObject);
	}
	
	void OnTriggerEnter2D(Collider2D coll){
		// isHit ensures only the first contact starts the death timer.
		if (!isHit) {
			isHit = true;

			GetComponent<Rigidbody2D> ().mass = 0.1f;
			if (!done) {
				StartCoroutine (DelayedDeath (10));
			}
		}
		if (coll.transform.root.tag == "Player") {
			// Bands are checked from fastest down: at speed 12 the first test fails and child 38
			// plays; at speed 3 or less nothing plays.
			if(GetComponent<Rigidbody2D> ().velocity.magnitude > 15) {
				if (!GameHandler._instance.audioSources.transform.GetChild(37).GetComponent<AudioSource>().isPlaying) {
					GameHandler._instance.audioSources.transform.GetChild(37).GetComponent<AudioSource>().Play();
				}
			}
			else if(GetComponent<Rigidbody2D> ().velocity.magnitude > 9) {
				if (!GameHandler._instance.audioSources.transform.GetChild(38).GetComponent<AudioSource>().isPlaying) {
					GameHandler._instance.audioSources.transform.GetChild(38).GetComponent<AudioSource>().Play();
				}
			}
			else if(GetComponent<Rigidbody2D> ().velocity.magnitude > 3) {
				if (!GameHandler._instance.audioSources.transform.GetChild(39).GetComponent<AudioSource>().isPlaying) {
					GameHandler._instance.audioSources.transform.GetChild(39).GetComponent<AudioSource>().Play();
				}
			}
		}
		else {
			// Impacts away from the player sound only when the player is within 25 x units, and
			// use higher thresholds: above 30 child 34, above 20 child 35, above 11 child 36.
			if (GameHandler._instance.Player.transform.position.x + 25 >= transform.position.x) {
				if (transform.position.x + 25 >= GameHandler._instance.Player.transform.position.x) {
					if(GetComponent<Rigidbody2D> ().velocity.magnitude > 30) {
						if (!GameHandler._instance.audioSources.transform.GetChild(34).GetComponent<AudioSource>().isPlaying) {
							GameHandler._instance.audioSources.transform.GetChild(34).GetComponent<AudioSource>().Play();
						}
					}
					else if(GetComponent<Rigidbody2D> ().velocity.magnitude > 20) {
						if (!GameHandler._instance.audioSources.transform.GetChild(35).GetComponent<AudioSource>().isPlaying) {
							GameHandler._instance.audioSources.transform.GetChild(35).GetComponent<AudioSource>().Play();
						}
					}
					else if(GetComponent<Rigidbody2D> ().velocity.magnitude > 11) {
						if (!GameHandler._instance.audioSources.transform.GetChild(36).GetComponent<AudioSource>().isPlaying) {
							GameHandler._instance.audioSources.transform.GetChild(36).GetComponent<AudioSource>().Play();
						}
					}
				}
			}
		}
	}
}
