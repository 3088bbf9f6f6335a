using UnityEngine;

/// <summary>
/// A behaviour with one object in the scene. Instance finds it when first asked (and again if
/// it was destroyed), so subclasses need not call a base Awake.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
				instance = FindObjectOfType<T>();
			return instance;
		}
	}
}
