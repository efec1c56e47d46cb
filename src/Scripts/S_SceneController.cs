/*
 * Plays the FadeOut Animator state on the canvas group, and loads scene index 1.
 */
using UnityEngine;

public class S_SceneController : MonoBehaviour 
{
	public CanvasGroup canvasGroup;

	public void StarAnimation()
	{
		canvasGroup.GetComponent<Animator>().Play("FadeOut");
	}

	public void LoadNextScene()
	{
		Application.LoadLevel(1); // load next level
	}
}
