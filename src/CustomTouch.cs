using UnityEngine;

/// <summary>
/// One touch of this frame: where it is, how far it moved and in how many seconds since the last
/// frame, and its phase.
/// </summary>
public class CustomTouch{

	public Vector2 position;
	public Vector2 delta;
	public float time;
	public TouchPhase phase;

}
