using UnityEngine;

/// <summary>
/// Instance is looked up in the scene on first use and cached until that object is destroyed.
/// </summary>
public class MySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<T>();
				if(instance == null)
					Debug.LogError("MySingleton >> no active " + typeof(T).Name + " in the scene");
			}
			return instance;
		}
	}
}
