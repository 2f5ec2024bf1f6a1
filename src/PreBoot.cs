/*
 * Runs one-time setup in Awake, then loads the boot scene in Start, so setup finishes before that
 * scene loads.
 */
using UnityEngine;
using DG.Tweening;

public class PreBoot : MonoBehaviour {

    void Awake()
    {
        ErrorHandler.Instance.Init();

        Application.targetFrameRate = 60;

        ImmersiveMode.AddCurrentActivity();

        // DOTween with tween recycling off, safe mode on and verbose logging.
        DOTween.Init(false, true, LogBehaviour.Verbose);
    }

    void Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene ("boot");
    }
}
