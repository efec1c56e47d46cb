/*
 * Removes its game object when DestroyGameObject is invoked; it has no other behaviour.
 */
using UnityEngine;

public class S_explosion : MonoBehaviour {

		void DestroyGameObject()
		{
			Destroy(gameObject);
		}
	}
