using UnityEngine;

/// <summary>
/// Waits for the player's car to ram the thief; the first hit after BeginTryCollision starts the
/// pursuit.
/// </summary>
public class ThiefCollideToPoliceBehaviour : MonoBehaviour 
{
	public delegate void OnStartPersuit();

	public OnStartPersuit onStartPersuitEvent;

	bool _tryingCollision;

	public void BeginTryCollision()
	{
		_tryingCollision = true;
	}

	/// <summary>
	/// Collision messages also reach a disabled behaviour, so the armed flag decides.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (_tryingCollision && collision.gameObject.transform.root == Manager.Instance.gameLogic.car.root) {
			_tryingCollision = false;
			if (onStartPersuitEvent != null) {
				onStartPersuitEvent ();
			}
		}
	}
}
