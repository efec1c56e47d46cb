/*
 * Tilts this joint within limits in reaction to how fast its parent turns. Each frame it scales
 * the parent's z-rotation change by magnitued, clamps it, and eases the local rotation toward its
 * starting rotation plus that offset, mirrored when reverse is set.
 */
using UnityEngine;

public class S_TorsoJoint : MonoBehaviour {
	private float startRot;
	private float prevRot;
	public bool reverse;
    Vector3 startLocalRot;
	public float lowerLimit = -30;
	public float upperLimit = 30;
	public float speed = 5;
	public float magnitued = 10;
	
	// Use this for initialization
	void Start () {
		startRot = transform.parent.rotation.eulerAngles.z;
		prevRot = startRot;
        startLocalRot = transform.localRotation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		startRot = transform.parent.rotation.eulerAngles.z;
       
		// For example, a 2° parent turn in one frame with magnitued 10 gives 20°, inside the
		// default ±30 limits.
		var targetRot = Mathf.Clamp(Mathf.DeltaAngle(startRot, prevRot)*magnitued, lowerLimit, upperLimit);
        transform.localRotation = Quaternion.Lerp(
			transform.localRotation, 
            Quaternion.Euler(startLocalRot.x, startLocalRot.y, startLocalRot.z+(reverse ? -targetRot : targetRot)),
			Mathf.Clamp01(Time.deltaTime*speed));
		prevRot = startRot;
	}
}
