/*
 * Turns this trigger block into a falling body when the player's root object first enters it, then
 * fades and destroys it. The block becomes solid, gains gravity, takes the player's velocity as a
 * force and the opposite spin, and stops colliding with the player; a linked otherBlock gets the
 * same treatment. Die pauses Update until a coroutine resumes it three seconds later with fading
 * on.
 */
using UnityEngine;
using System.Collections;

public class S_StoneBlock : MonoBehaviour {
	public GameObject otherBlock;
	bool fadeOut;
	float fade=1;
	public bool messageSent;
	/// <summary>
	/// Cleared on the first hit, and on the partner too, so neither block reacts to the player
	/// again.
	/// </summary>
	bool doOnce=true;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// fade falls from 1 by deltaTime, so the sprite goes transparent over about one second
		// before the object is destroyed.
		if(fadeOut){
			fade-=Time.deltaTime;
			
			if(fade <= 0){
				Destroy(gameObject);
			}
			
			GetComponent<SpriteRenderer>().color= new Color(1,1,1,Mathf.Clamp01(fade));
		}
	}
	
	void OnTriggerEnter2D (Collider2D other){
		Vector2 playerVelocity= new Vector2();
		float playerAngularVelocity=0;
		if(other.transform.root.tag == "Player" && doOnce){
			playerVelocity=other.transform.root.GetComponent<Rigidbody2D>().velocity;
			playerAngularVelocity=other.transform.root.GetComponent<Rigidbody2D>().angularVelocity;
			doOnce=false;
			// With isTrigger off and gravityScale at 1, the block stops being a sensor and falls
			// as a solid body.
			GetComponent<BoxCollider2D>().isTrigger=false;
			GetComponent<Rigidbody2D>().gravityScale=1;
			Die();
			GetComponent<Rigidbody2D>().angularVelocity= -playerAngularVelocity;
			GetComponent<Rigidbody2D>().AddForce(playerVelocity);
			var playerMainCollider = other.transform.root.GetComponentInChildren<PolygonCollider2D>();
			// Ignoring the player's polygon and circle colliders lets the player pass through the
			// block it just made solid.
			Physics2D.IgnoreCollision(playerMainCollider, GetComponent<BoxCollider2D>(), true);
			foreach(var playerColliders in other.GetComponentsInChildren<CircleCollider2D>()){
				Physics2D.IgnoreCollision(playerColliders, GetComponent<BoxCollider2D>());
			}
			
			if(otherBlock!=null){
				otherBlock.GetComponent<S_StoneBlock>().doOnce=false;
				otherBlock.GetComponent<BoxCollider2D>().isTrigger=false;
				otherBlock.GetComponent<Rigidbody2D>().gravityScale=1;
				otherBlock.GetComponent<S_StoneBlock>().Die();
			    otherBlock.GetComponent<Rigidbody2D>().angularVelocity= -playerAngularVelocity;
				otherBlock.GetComponent<Rigidbody2D>().AddForce(playerVelocity);
				var playerMainCollider2 = other.transform.root.GetComponentInChildren<PolygonCollider2D>();
				Physics2D.IgnoreCollision(playerMainCollider2, otherBlock.GetComponent<BoxCollider2D>());
			
				foreach(var playerColliders in other.transform.root.GetComponentsInChildren<CircleCollider2D>()){
					Physics2D.IgnoreCollision(playerColliders, otherBlock.GetComponent<BoxCollider2D>(),true);
				}
				
				// Marking the partner keeps a second deceleration message from being sent for the
				// same pair.
				otherBlock.GetComponent<S_StoneBlock>().messageSent=true;
			}
			if (!messageSent) {
				// Slows the first SimpleControlVehicle found in the scene by sending
				// DecelerateVehicle with 100.
				FindObjectOfType<SimpleControlVehicle>().SendMessage("DecelerateVehicle",100f);
				messageSent = true;
			}
			this.enabled=false;
		}	
	}
	
	/// <summary>
	/// Disabling the component stops Update until delayedDeath enables it again with fadeOut set.
	/// </summary>
	public void Die(){
		this.enabled=false;
		StartCoroutine(delayedDeath());
	}
	
	IEnumerator delayedDeath (){
		yield return new WaitForSeconds(3);
		fadeOut=true;
		this.enabled=true;
	}
}
