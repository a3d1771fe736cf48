using UnityEngine;

/// <summary>
/// While the pursuit runs, an arrow on the player's car points toward the thief.
/// </summary>
public class ThiefDirectionArrowBehaviour : MonoBehaviour 
{
	public Transform arrow;

	void OnEnable()
	{
		arrow.gameObject.SetActive (true);
	}

	void OnDisable()
	{
		arrow.gameObject.SetActive (false);
	}

	void LateUpdate()
	{
		Vector3 direction = transform.position - Manager.Instance.gameLogic.car.position;
		direction.y = 0.0f;
		arrow.position = Manager.Instance.gameLogic.car.position;
		if (direction.sqrMagnitude > 0.0f) {
			arrow.forward = direction;
		}
	}
}
