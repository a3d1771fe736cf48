/// <summary>
/// Stores the player's car choices in the Manager.
/// </summary>
public class SettingsManager
{
	public static void SetCurrentCarSelected(int index)
	{
		MySingleton<Manager>.Instance.indexCurrentCar = index;
	}

	public static void SetCurrentPoliceCarSelected(int index)
	{
		MySingleton<Manager>.Instance.indexCurrentPoliceCar = index;
	}

	public static void SetCurrentCommonCarSelected(int index)
	{
		MySingleton<Manager>.Instance.indexCurrentCommonCar = index;
	}
}
