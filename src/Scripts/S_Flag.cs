/*
 * Checkpoint flag: Reset drops it onto the ground at a given x, MoveToStart parks it far below at
 * y -250 with the pole lowered, and RiseFlag raises it.
 */
using UnityEngine;

public class S_Flag : MonoBehaviour {

	Vector3 targetPos, startPos;
	public GameObject flag;
	public LayerMask whatIsGround;
	bool activated;

	void Start () {
		targetPos = new Vector3 (0, 0.8f, 0.1f);
		startPos = new Vector3 (0, -1.75f, 0.1f);
		flag.GetComponent<Animation>()["Take 001"].speed = 8;
	}
	
	void Update () {
		if (activated) {
			flag.transform.localPosition = Vector3.Lerp (flag.transform.localPosition, targetPos, Mathf.Clamp01(Time.deltaTime * 8));
		}
	}
	public void Reset(float x){
		// Finds ground between y 1000 and -500; on a miss the flag stays where it was.
		RaycastHit2D hit = Physics2D.Raycast (new Vector2 (x, 1000), Vector2.down, 1500, whatIsGround);
		if (hit) {
			transform.position = new Vector3(x, hit.point.y + 2, 1);
		}
		activated = false;
	}
	public void MoveToStart(){
		transform.position = new Vector3 (0, -250, 1);
		activated = false;
		flag.transform.localPosition = startPos;
	}
	public void RiseFlag(){
		// The sound plays only if the player is within 25 units vertically.
		if (GameHandler._instance.Player.transform.position.y + 25 >= transform.position.y && GameHandler._instance.Player.transform.position.y - 25 <= transform.position.y) {
			GameHandler._instance.audioSources.transform.GetChild(41).GetComponent<AudioSource>().Play();
		}
		transform.GetChild(1).GetComponent<ParticleSystem>().Emit(20);
		activated = true;
	}
}
