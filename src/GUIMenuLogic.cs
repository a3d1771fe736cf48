using UnityEngine;

/// <summary>
/// Shows the current car and answers the garage's Next, Prev, Select and Cancel buttons.
/// </summary>
public class GUIMenuLogic : MonoBehaviour
{
	public GarageManager garageManager;
	public GameObject currentCar;

	/// <summary>
	/// Puts a copy of the car at index where place stands, in place of the current car, and makes
	/// it the current car. A purchase made on the shown copy is kept on its car in the list.
	/// </summary>
	public void PutCar(int index, Transform place)
	{
		MySingleton<Manager>.Instance.infoCarPrefabs[MySingleton<Manager>.Instance.indexCurrentCar].isBought |= currentCar.GetComponent<InfoCar>().isBought;
		GameObject car = (GameObject)Instantiate(MySingleton<Manager>.Instance.infoCarPrefabs[index].gameObject, place.position, place.rotation);
		car.SetActive(true);
		Destroy(currentCar);
		currentCar = car;
		SettingsManager.SetCurrentCarSelected(index);
	}

	public void OnNextCar()
	{
		ShowCar(garageManager.GetNextCarIx(MySingleton<Manager>.Instance.indexCurrentCar, 0));
	}

	public void OnPrevCar()
	{
		ShowCar(garageManager.GetPreviousCarIx(MySingleton<Manager>.Instance.indexCurrentCar, 0));
	}

	/// <summary>
	/// Leaving the garage lets GarageManager keep or revert the car.
	/// </summary>
	public void OnSelectCar()
	{
		garageManager.gameObject.SetActive(false);
	}

	public void OnCancel()
	{
		garageManager.cancel = true;
		garageManager.gameObject.SetActive(false);
	}

	void ShowCar(int index)
	{
		if(index == -1)
			return;
		PutCar(index, currentCar.transform);
		garageManager.UpdateBuyGUI();
	}
}
