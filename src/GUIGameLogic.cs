using UnityEngine;

/// <summary>
/// In-game messages: each is an NGUI label shown or hidden as the chase ends or starts again.
/// </summary>
public class GUIGameLogic : MonoBehaviour
{
	public UILabel lbArrested;
	public UILabel lbEscaped;
	public UILabel lbThiefArrested;

	public void ShowArrested()
	{
		NGUITools.SetActive(lbArrested.gameObject, true);
	}

	public void ShowSuccessfullyEscaped()
	{
		NGUITools.SetActive(lbEscaped.gameObject, true);
	}

	public void RestartEscapeModeGUI()
	{
		NGUITools.SetActive(lbArrested.gameObject, false);
		NGUITools.SetActive(lbEscaped.gameObject, false);
	}

	public void ShowThiefArrested()
	{
		NGUITools.SetActive(lbThiefArrested.gameObject, true);
	}
}
