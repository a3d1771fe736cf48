using UnityEngine;

/// <summary>
/// Game-wide state: the mode being played, the chosen cars and the services the scenes share.
/// </summary>
public class Manager : MySingleton<Manager>
{
	public enum GameMode
	{
		ChaseMode,
		EscapeMode,
		FreeMode
	}

	public GameMode gameMode;
	public int indexCurrentCar;
	public int indexCurrentPoliceCar;
	public int indexCurrentCommonCar;
	public InfoCar[] infoCarPrefabs;
	public BillingManager billingManager;
	public GameLogic gameLogic;
	public AdsManager ads;
}
