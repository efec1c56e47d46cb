/*
 * Serializable holder of wheel damping ratio, frequency, mass and gravity scale defaults, without
 * logic.
 */
using UnityEngine;

[System.Serializable ()]
public class Wheel_Options {
	public float dampingRatio = 0.7f;
public float frequency = 6.0f;
	public float mass = 0.1f;
	public float gravityScale = 1;
}
