using UnityEngine;

/// <summary>
/// Initializes the error handler and creates the UI and game managers
/// </summary>
public class PlanetSceneLoader : MonoBehaviour {

    /// <summary>
    /// The error handler is set up before the managers, so it is ready when they start.
    /// </summary>
    void Awake(){
        Singleton<ErrorHandler>.Instance.Init();

        new GameObject ("UIManager").AddComponent<UIManager>();
        new GameObject ("GameManager").AddComponent<GameManager>();
    }
}
