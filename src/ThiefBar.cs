using UnityEngine;

/// <summary>
/// The thief's resistance: full when the pursuit starts, worn down by the speed of each hit;
/// emptying it arrests the thief.
/// </summary>
public class ThiefBar : MonoBehaviour 
{
	public delegate void OnBarFinished();

	public OnBarFinished onBarFinished;
	public float maxValue = 100.0f;
	[HideInInspector]
	public float value;

	void OnEnable()
	{
		value = maxValue;
	}

	/// <summary>
	/// Hits count only while the pursuit runs; onBarFinished is raised once, when the bar empties.
	/// </summary>
	public void DecreaseSpeedVelocitySmash(Collision collision)
	{
		if (!enabled || value <= 0.0f) {
			return;
		}
		value = Mathf.Clamp (value - collision.relativeVelocity.magnitude, 0.0f, maxValue);
		if (value <= 0.0f && onBarFinished != null) {
			onBarFinished ();
		}
	}
}
