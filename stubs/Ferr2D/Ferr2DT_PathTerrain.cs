// Stand-in for the Ferr2D terrain plug-in's path terrain component: it holds the field the game reads.
using UnityEngine;

public class Ferr2DT_PathTerrain : MonoBehaviour {
    public float[] surfaceOffset;
}
