/*
 * Holds the listed meteors kinematic until a living player enters the trigger, then hands them to
 * physics; destroyed entries are skipped.
 */
using UnityEngine;

public class S_MeteorTrigger : MonoBehaviour {

	public GameObject[] meteor;
	
	void Start () {
		foreach (var item in meteor) {
			item.transform.GetComponent<Rigidbody2D>().isKinematic = true;
		}
	}
	
	void Update () {
	
	}
	
	void OnTriggerEnter2D(Collider2D coll){
		if (coll.transform.root.tag == "Player" && GameHandler._instance.Player.alive) {
			foreach (var item in meteor) {
				if (item != null) {
					item.transform.GetComponent<Rigidbody2D>().isKinematic = false;
				}
			}
		}
	}
}
