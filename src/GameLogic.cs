using UnityEngine;

/// <summary>
/// The running game: the player's car and the in-game GUI.
/// </summary>
public class GameLogic : MonoBehaviour
{
	public Transform car;
	public GUIGameLogic guiLogic;

	/// <summary>
	/// Switches off the lights and siren of the player's police car.
	/// </summary>
	public void TurnOffSirens()
	{
		car.GetComponentInChildren<PoliceLights>().TurnOff();
		car.GetComponent<AudioSource>().Stop();
	}
}
