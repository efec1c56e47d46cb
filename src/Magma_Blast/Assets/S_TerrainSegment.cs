using UnityEngine;

/// <summary>
/// This has no fields, and its Start and Update are empty.
/// </summary>
public class S_TerrainSegment : MonoBehaviour {


		// Use this for initialization
		void Start () {
			
		}
		
		// Update is called once per frame
		void Update () {
			
		}
		
	}
