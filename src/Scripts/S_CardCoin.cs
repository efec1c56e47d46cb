/*
 * Selects one card among its siblings: the selected card fades its child Image in and swells
 * toward the parent's origin, while the rest return to their start pose. FadeIn deselects every
 * sibling before marking itself, which leaves DataManager.canBuy true.
 */
using UnityEngine;
using UnityEngine.UI;

public class S_CardCoin : MonoBehaviour {

	GameObject child;
	bool fade;
	float fadeAmount;
	Vector3 startScale = Vector3.one, startPos = Vector3.zero;


	void Start () {
		if (transform.childCount>0){
			child = transform.GetChild(0).gameObject;
		}
		startScale = transform.localScale;
		startPos = transform.localPosition;
	}
	
	void Update () {
		//Fade
		if (fade) {
			if (fadeAmount<1) fadeAmount+=Time.deltaTime*3;
			if (fadeAmount>=1) fadeAmount=1;
		} else {
			if (fadeAmount>0) fadeAmount-=Time.deltaTime*3;
			if (fadeAmount<=0) fadeAmount=0;
		}
		if (child!=null){
			Color currentColor = child.GetComponent<Image>().color;
			child.GetComponent<Image>().color = new Color (currentColor.r, currentColor.g, currentColor.b, fadeAmount*0.75f);
		}
		if (fade) {
			// At fadeAmount 1 the curve term is about 1.10, and 1.10 × 1.2 puts the card near
			// 1.32× startScale; Max keeps that term at 1 or above.
			transform.localScale = startScale*Mathf.Max(1,(Mathf.Atan (fadeAmount*10)/1.47f * (Mathf.Cos(fadeAmount*4.7f)*0.3f + 1) * Mathf.Atan (fadeAmount*2) / (fadeAmount*fadeAmount*2+1))*3 )*(1+0.2f*fadeAmount);
			transform.localPosition = Vector3.Lerp (transform.localPosition, Vector3.zero + new Vector3 (0,0,1), fadeAmount);
		} else {
			// Scale and position ease back to their Start values as fadeAmount drops to 0.
			transform.localScale = Vector3.Lerp (startScale, transform.localScale, fadeAmount);
			transform.localPosition = Vector3.Lerp (startPos, transform.localPosition, fadeAmount);
		}
	}
	public void FadeOutAll(){
		foreach (S_CardCoin item in transform.parent.GetComponentsInChildren<S_CardCoin>()) {
			item.FadeOut();
		}
		GUIManager._instance.BuyCoins(-1);
	}
	public void FadeIn(){
		foreach (S_CardCoin item in transform.parent.GetComponentsInChildren<S_CardCoin>()) {
			item.FadeOut();
		}
		fade = true;
		DataManager._instance.canBuy = true;
		Transform parent = transform.parent;
		// Leaving and rejoining the parent makes this card the last sibling, so it draws above the
		// others.
		transform.parent = transform.parent.parent;
		transform.parent = parent;
	}
	public void FadeOut(){
		fade = false;
		DataManager._instance.canBuy = false;
	}
	
	
}
