/*
 * Fuel pickup that grows in to 1.33× scale and spins its child like a coin. On the player's first
 * contact it sets the vehicle's fuelInLevel to counter before calling ResetFuel, and removes
 * itself from the terrain through RemoveFuel. It then flies toward the top of the screen a fifth
 * of the width in, and is destroyed after one second.
 */
using UnityEngine;

public class S_Ignition : MonoBehaviour {
	
	public GameObject terrain;
	Transform child;
	bool pickedUp;
	float pickedFloat;
	public int counter;
	
	void Start () {
		transform.localScale = Vector3.zero;
		if (transform.childCount > 0) {
			child = transform.GetChild(0);
			child.transform.localRotation = Quaternion.Euler(child.transform.localRotation.eulerAngles.x, child.transform.localRotation.eulerAngles.y + transform.position.x*10, child.transform.localRotation.eulerAngles.z);
		}
	}
	void Update () {
		transform.localScale = Vector3.Lerp (transform.localScale, Vector3.one * 1.33f, Time.deltaTime);
		if (child != null) {
			child.transform.localRotation = Quaternion.Euler(child.transform.localRotation.eulerAngles.x, child.transform.localRotation.eulerAngles.y + Time.deltaTime*200, child.transform.localRotation.eulerAngles.z);
		}
		if (pickedUp) {
			pickedFloat += Time.deltaTime;
			transform.position = Vector3.Lerp (transform.position, Camera.main.ScreenToWorldPoint(new Vector3 (Screen.width/5.7f, Screen.height)), Mathf.Clamp01(pickedFloat/2));
		}
	}
	void OnTriggerEnter2D(Collider2D other){
		// pickedUp blocks repeat refuels during that second.
		if (other.transform.root.tag == "Player" && !pickedUp) {
			other.transform.root.GetComponent<SimpleControlVehicle> ().fuelInLevel = counter;
			other.transform.root.GetComponent<SimpleControlVehicle> ().ResetFuel();
			if (terrain != null) {
				terrain.GetComponent<InfiniteTerrain> ().RemoveFuel (gameObject);
			}
			Destroy(gameObject, 1f);
			pickedUp = true;
		}
	}
}
