/*
 * Pickup coin whose value sets its look: 5, 25 and 100 map to slots 0–2 of materials and colors,
 * and any other value maps to slot 3. It grows in from zero scale and spins its child mesh. On
 * first contact with the player it credits the value, spawns a pickup effect, flies toward the
 * top-left screen corner and is destroyed one second later.
 */
using UnityEngine;

public class S_Coin : MonoBehaviour {

	public Material[] materials;
	public Color[] colors;
	public int value = 5;
	bool pickedUp;
	float pickedFloat;
	Transform child;

	void Start () {
		if (transform.childCount>0) {
			child = transform.GetChild(0);
			// Ten degrees of spin per world x unit keeps neighbouring coins out of phase.
			child.transform.localRotation = Quaternion.Euler(child.transform.localRotation.eulerAngles.x, child.transform.localRotation.eulerAngles.y + transform.position.x*10, child.transform.localRotation.eulerAngles.z);
		}
		transform.localScale = Vector3.zero;

		
		if(value==5) child.GetComponent<MeshRenderer>().material = materials[0];
		else if(value==25) child.GetComponent<MeshRenderer>().material = materials[1];
		else if(value==100) child.GetComponent<MeshRenderer>().material = materials[2];
		else child.GetComponent<MeshRenderer>().material = materials[3];
		
		
		if(value==5) GetComponent<SpriteRenderer>().color = colors[0];
		else if(value==25) GetComponent<SpriteRenderer>().color = colors[1];
		else if(value==100) GetComponent<SpriteRenderer>().color = colors[2];
		else GetComponent<SpriteRenderer>().color = colors[3];
		
	}
	void Update () {
		transform.localScale = Vector3.Lerp (transform.localScale, Vector3.one, Time.deltaTime);
		if (child != null) {
			child.transform.localRotation = Quaternion.Euler(child.transform.localRotation.eulerAngles.x, child.transform.localRotation.eulerAngles.y + Time.deltaTime*200, child.transform.localRotation.eulerAngles.z);
		}
		// The flight pauses unless timeScale is exactly 1.
		if (pickedUp && Time.timeScale == 1) {
			transform.position = Vector3.Lerp (transform.position, Camera.main.ScreenToWorldPoint(new Vector3 (0, Screen.height)), Mathf.Clamp01(pickedFloat/2));
			pickedFloat += Time.deltaTime;
		}
	}
	
	void OnTriggerEnter2D(Collider2D other){
		// pickedUp stops a second contact during the one-second delay from crediting the coin
		// twice.
		if (other.transform.root.tag == "Player" && !pickedUp) {
			GameHandler._instance.AddCoinGround(value);
			Instantiate(PrefabManager.Instance.CoinPickupPrefab, transform.position, Quaternion.identity);
			Destroy(gameObject, 1);
			pickedUp = true;
		}
	}


}
