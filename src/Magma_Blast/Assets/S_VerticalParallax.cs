/*
 * Slides this object and five layers vertically between a rest pose and a lowered pose, with
 * nearer layers moving farther. position runs between 0 and 1 at one unit per second, toward 1
 * after ScrollUp or SnapUp and toward 0 after ScrollDown. Update eases it and offsets each layer
 * from the start position stored in Start, while this object blends toward (0,-8,10). Start must
 * run before the public calls, as they use those stored positions.
 */
using UnityEngine;

public class S_VerticalParallax : MonoBehaviour {
	public GameObject firstPlan;
	public GameObject secondPlan;
	public GameObject thirdPlan;
	public GameObject fourthPlan;
	public GameObject sun;
	float position;
	Vector3 firstPlanStart;
	Vector3 secondPlanStart;
	Vector3 thirdPlanStart;
	Vector3 fourthPlanStart;
	Vector3 sunStart;
	Vector3 starsStart;
	Vector3 startPos;
	Vector3 endPos;
	/// <summary>
	/// Selects the direction position moves; once position reaches the matching end, Update changes
	/// nothing.
	/// </summary>
	bool fadeUp;

	// Use this for initialization
	void Start () {
		firstPlanStart=firstPlan.transform.localPosition;
		secondPlanStart=secondPlan.transform.localPosition;
		thirdPlanStart=thirdPlan.transform.localPosition;
		fourthPlanStart=fourthPlan.transform.localPosition;
		sunStart=sun.transform.localPosition;
		startPos=transform.localPosition;
		endPos= new Vector3(0,-8,10);
	}
	
	// Update is called once per frame
	void Update () {
		if(fadeUp){
			if(position < 1){
				position+=Time.deltaTime;
				if(position > 1){
					position=1;
				}
				float easedPosition=position;
				// Ease in and out, x²/(x²+(1-x)²): 0.25 gives 0.0625/0.625 = 0.1, while 0.5 and 1
				// stay unchanged.
				easedPosition= easedPosition*easedPosition/(easedPosition*easedPosition + (1-easedPosition)*(1-easedPosition));
				// At full position the layers drop 5, 4, 3, 2 and 1 units, so the first plan moves
				// most.
				firstPlan.transform.localPosition=firstPlanStart + Vector3.down*easedPosition*5;
				secondPlan.transform.localPosition=secondPlanStart + Vector3.down *easedPosition*4;
				thirdPlan.transform.localPosition=thirdPlanStart + Vector3.down*easedPosition*3;
				fourthPlan.transform.localPosition=fourthPlanStart + Vector3.down*easedPosition*2;
				sun.transform.localPosition=sunStart + Vector3.down*easedPosition*1;
				transform.localPosition=Vector3.Lerp(startPos,endPos,easedPosition);
				
			}
		}else{
			if(position > 0){
				position-=Time.deltaTime;
				if(position < 0){
					position=0;
				}
				
				float easedPosition=position;
				easedPosition= easedPosition*easedPosition/(easedPosition*easedPosition + (1-easedPosition)*(1-easedPosition));
				firstPlan.transform.localPosition=firstPlanStart + Vector3.down*easedPosition*5;
				secondPlan.transform.localPosition=secondPlanStart + Vector3.down *easedPosition*4;
				thirdPlan.transform.localPosition=thirdPlanStart + Vector3.down*easedPosition*3;
				fourthPlan.transform.localPosition=fourthPlanStart + Vector3.down*easedPosition*2;
				sun.transform.localPosition=sunStart + Vector3.down*easedPosition*1;
				transform.localPosition=Vector3.Lerp(startPos,endPos,easedPosition);
			}
		}
	}
	
	public void ScrollDown(){
		fadeUp= false;
	}
	
	public void ScrollUp(){
		fadeUp=true;
	}
	
	/// <summary>
	/// Jumps straight to the lowered pose; easing is skipped since 1 eases to 1, and fadeUp keeps
	/// Update from sliding back.
	/// </summary>
	public void SnapUp(){
		fadeUp=true;
		position=1;
		float easedPosition=position;
		firstPlan.transform.localPosition=firstPlanStart + Vector3.down*easedPosition*5;
		secondPlan.transform.localPosition=secondPlanStart + Vector3.down *easedPosition*4;
		thirdPlan.transform.localPosition=thirdPlanStart + Vector3.down*easedPosition*3;
		fourthPlan.transform.localPosition=fourthPlanStart + Vector3.down*easedPosition*2;
		sun.transform.localPosition=sunStart + Vector3.down*easedPosition*1;
		transform.localPosition=Vector3.Lerp(startPos,endPos,easedPosition);
	}
	
}
