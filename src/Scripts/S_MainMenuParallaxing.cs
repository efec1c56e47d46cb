/*
 * Scrolls each background's texture offset sideways at a rate set by its depth, wrapping the
 * offset into 0–1.
 */
using UnityEngine;

public class S_MainMenuParallaxing : MonoBehaviour {
	
	public Transform[] backgrounds;
	private float[] parallaxScales;
	public float smoothing = 1f;
	public float speed = 1;
	
	void Start () {
		parallaxScales = new float[backgrounds.Length];
		
		for (int i = 0; i < backgrounds.Length; i++){
			// A layer at z 20 gets -0.5, so its offset moves by -0.5 × speed per second; deeper
			// layers scroll slower.
			parallaxScales[i] = -10/backgrounds[i].position.z;
		}
	}
	
	void Update () {
		for (int i = 0; i < backgrounds.Length; i++){
			float parallax  = Time.deltaTime * speed;
			float backgroundTargetPosX = backgrounds[i].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").x + (parallax * parallaxScales[i]);

			if (backgroundTargetPosX > 1)
				backgroundTargetPosX -= 1;
			else if (backgroundTargetPosX < 0)
				backgroundTargetPosX += 1;

			Vector2 textureOffset = new Vector2(backgroundTargetPosX, backgrounds[i].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").y);
			backgrounds[i].GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", textureOffset);
		}
	}
	

}
