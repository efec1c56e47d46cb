/*
 * Serializable holder of one gear's acceleration and top speed, with no logic.
 */
using UnityEngine;

[System.Serializable ()]
public class Transmission_Options  {
public float GearAcceleration;
	public float GearMaxSpeed;
}
