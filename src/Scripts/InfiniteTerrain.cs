using UnityEngine;
using System.Collections.Generic;

// The terrain's fuel cans: a can that was picked up leaves the list.
public class InfiniteTerrain : MonoBehaviour {

	public List<GameObject> fuels = new List<GameObject>();

	public void RemoveFuel(GameObject fuel){
		fuels.Remove(fuel);
	}
}
