/*
 * Spawns a random car on the menu every 5.1 seconds through the repeat coroutine and shapes its
 * engine sound from its local x. Pitch climbs while x is below 7, and once x reaches 9, volume and
 * pitch fall until the next spawn. StopItAll ends the respawn loop and fades the sound out over
 * half a second.
 */
using UnityEngine;
using System.Collections;

public class S_MainMenuCarSpawn : MonoBehaviour {

	public GameObject[] cars;
	public AudioSource[] carSounds;
	public bool keepOnFallin;
	
	WaitForSeconds delay1, delay2;
	bool isFading;
	float volumeFadeFloat = 1;

	GameObject vehicle;
	float vol, pitch;
	/// <summary>
	/// volDown latches at x &gt;= 9 and is cleared only by repeat.
	/// </summary>
	bool volDown, pitchUp;
	
	void Start () {
		delay1 = new WaitForSeconds(2.1f);
		delay2 = new WaitForSeconds(3f);
		keepOnFallin = true;
		StartCoroutine(repeat());
		vol = 0;
		pitch = 1.5f;
	}
	
	void Update () {
		if (vehicle != null) {
			vehicle.GetComponent<AudioSource>().volume = vol;
			vehicle.GetComponent<AudioSource>().pitch = pitch;
		}
		if (vehicle != null) {
			if (vehicle.transform.localPosition.x<7) {
				pitchUp = true;
			} else
				pitchUp = false;
			if (vehicle.transform.localPosition.x >= 9) {
				volDown = true;
			} 
		}
		if (volDown) {
			if (vol > 0.1f) {
				if (vehicle != null) {
					vol-= Time.deltaTime *0.0215f*vehicle.transform.localPosition.x;
				}
			}
			else {
				vol = 0;
			}
			if (vehicle != null) {
				pitch -= Time.deltaTime *0.005f*vehicle.transform.localPosition.x;
			}
			
		} else {
			if (vol < 0.6f) {
				if (vehicle != null) {
					// Rates scale with x: at x 5 and a 0.02 s frame, vol gains 0.02 per frame;
					// once it passes 0.6 it is snapped to 0.7.
					vol+= Time.deltaTime *0.2f*vehicle.transform.localPosition.x;
				}
			} else
				vol = 0.7f;
		}
		if (pitchUp) {
			if (vehicle != null) {
				pitch += Time.deltaTime *0.025f*vehicle.transform.localPosition.x;
			}
		}
		if (isFading) {
			// Runs after the volume set at the top of Update, so the faded value wins this frame.
			VolumeFade();
		}
	}
	public void StopItAll(){
		keepOnFallin = false;
		isFading = true;
	}
	void VolumeFade(){
		if (volumeFadeFloat != 0) {
			volumeFadeFloat -= Time.deltaTime*2;
			volumeFadeFloat = Mathf.Clamp01(volumeFadeFloat);
			if (vehicle != null) {
				vehicle.GetComponent<AudioSource>().volume = vol*volumeFadeFloat;
			}
		} else {
			isFading = false;
			if (vehicle != null) {
				vehicle.GetComponent<AudioSource>().Stop();
			}
		}
	}
	
	IEnumerator repeat (){
		// The index runs from 0 to 3, so cars needs at least four entries.
		int index = Random.Range(0,4);
		GameObject temp = (GameObject) Instantiate(cars[index], transform.position, Quaternion.Euler(new Vector3(0, 0, 327)));
		temp.transform.parent = transform;
		vehicle = temp;
		vol = 0;
		pitch = 1.5f;
		volDown = false;
		if (vehicle != null) {
			vehicle.GetComponent<AudioSource>().volume = 0;
			vehicle.GetComponent<AudioSource>().pitch = 1.5f;
			vehicle.GetComponent<AudioSource>().Play();
		}
		
		yield return delay1;
		temp.GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-100, 100);
		temp.GetComponent<Rigidbody2D>().velocity *= Random.Range(0.8f, 1.5f);
		
		
		yield return delay2;

		if (keepOnFallin) {
			StartCoroutine(repeat());
		}
	}
	
}
