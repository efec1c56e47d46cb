using UnityEngine;

public class CameraControl : MonoBehaviour {
	//The transform for the camera to follow
	public Transform target;
	
	//Damp time to reach new position
	private float dampTime= 0.3f;
	
	//vector3 the offset from the target
	public Vector3 offset = Vector3.zero;
	
	//camera velocity that changes when camera is going to new position
	private Vector3 velocity = Vector3.zero;
	
	/// <summary>
	/// minDistance is the resting orthographic size, and speed adds at most maxDistance-minDistance
	/// to it. With 5 and 12, speed is clamped to 0..7, so the size heads toward 5..12.
	/// </summary>
	public float minDistance = 5;
	public float maxDistance = 12;
    public bool slowMo;
	public GameObject activeBackground;

    // Use this for initialization
    void Start()
    {

		//Default size
		gameObject.GetComponent<Camera>().orthographicSize=8;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	//Use in case adjusting the physics
	void FixedUpdate()
	{
		//only do this if the camera has target to move to
		if(target)
		{
			//Find the position in screen space of the target
			Vector3 point= GetComponent<Camera>().WorldToViewportPoint(target.position);
			
			//How far is the target is away from the center of screen
			Vector3 delta= target.position-GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f,0.5f,point.z));
			
			//select new camera distance
			var distance= Mathf.Clamp(target.GetComponent<Rigidbody2D>().velocity.magnitude, 0,maxDistance-minDistance);

			// At the top clamped speed of 7, the background scale heads toward 1+7*0.05625 =
			// 1.39375, easing at half of deltaTime per frame.
			activeBackground.transform.localScale= Vector3.Lerp(
				activeBackground.transform.localScale, 
				Vector3.one *(1+distance *0.05625f),
				Mathf.Clamp01 (0.5f*Time.deltaTime));

            // This runs after the background scale is set, so slow motion shrinks only the camera
            // size (toward minDistance-4, which is 1 with the defaults).
            if (slowMo) {
                distance = -4; 
            }

            //Destination for the camera
            Vector3 destination = transform.position + delta - offset * gameObject.GetComponent<Camera>().orthographicSize / 8;
            
			// SmoothDamp keeps its state in velocity, so the field must persist between calls.
			transform.position= Vector3.SmoothDamp(transform.position, destination,ref velocity,dampTime);
			
			//Adjust the camera field of view to the change in distance

			if(target.GetComponent<SimpleControlVehicle>() != null){
				gameObject.GetComponent<Camera>().orthographicSize= Mathf.Lerp(gameObject.GetComponent<Camera>().orthographicSize,
                    minDistance +distance, 
					Mathf.Clamp01(0.75f*Time.deltaTime));

			}
		}
	}
}
