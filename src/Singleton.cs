using UnityEngine;

/// <summary>
/// Base of the game's managers. Instance is made on first use: an active one already in the scene
/// is taken, otherwise a new object named after the type is created and kept across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static T instance;

	public static T Instance {
		get {
			// Unity's null check also catches an instance destroyed since the last call.
			if (instance == null) {
				instance = FindObjectOfType<T>();

				if (instance == null) {
					GameObject go = new GameObject(typeof(T).Name);
					instance = go.AddComponent<T>();
					DontDestroyOnLoad(go);
				}
			}

			return instance;
		}
	}
}
