using UnityEngine;

/// <summary>
/// Garage data of a car: its side, whether the player owns it and its price in credits.
/// </summary>
public class InfoCar : MonoBehaviour
{
	public bool police;
	public bool isBought;
	public float price;
}
