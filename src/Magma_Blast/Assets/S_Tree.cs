/*
 * Destroys the tree once it is more than distance units from the main camera, checking every two
 * seconds by restarting its coroutine.
 */
using UnityEngine;
using System.Collections;

public class S_Tree : MonoBehaviour {
	public float distance=50;

	// Use this for initialization
	void Start () {
		StartCoroutine(AutoDestroy());
	}

	 IEnumerator AutoDestroy() {
		yield return new WaitForSeconds(2);
			if((transform.position-Camera.main.transform.position).magnitude > distance){
				Destroy(gameObject);
				yield return true;
			}else{
				StartCoroutine(AutoDestroy());
			}
	}
	
}
