/*
 * Mirrors a reference Text each LateUpdate, optionally as a black copy at one ninth of its alpha
 * and at its scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class S_CopyText : MonoBehaviour {

	public Text reference;
	Text selfText;
	public bool copyColor = true, copySize;

	void Start () {
		selfText = GetComponent<Text>();
	}
	
	void LateUpdate () {
		selfText.text = reference.text;
		if (copyColor) {
			selfText.color = new Color (0, 0, 0, reference.color.a/9);
		}
		if (copySize) {
			transform.localScale = reference.transform.localScale;
		}

	}
}
