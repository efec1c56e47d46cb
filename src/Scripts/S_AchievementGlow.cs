using UnityEngine;
using UnityEngine.UI;

// The glow behind a notification: it flares up when started, turning, and fades out.
public class S_AchievementGlow : MonoBehaviour {

	public float duration = 2.5f;
	float glow;

	public void animStart(){
		glow = duration;
	}

	void Update () {
		if (glow > 0) {
			glow = Mathf.Max (0, glow - Time.deltaTime);
			transform.localRotation = Quaternion.Euler (0, 0, transform.localRotation.eulerAngles.z + Time.deltaTime * 30);
		}
		Color c = GetComponent<Image>().color;
		GetComponent<Image>().color = new Color (c.r, c.g, c.b, Mathf.Clamp01 (glow / duration * 2));
	}
}
