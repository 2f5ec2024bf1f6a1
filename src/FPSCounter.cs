/*
 * Keeps a smoothed frame rate in a static field, readable without an instance, on an object that
 * survives scene loads.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{


    readonly int movingAverageLength = 10;

    private static float averageFPS = 0;

    public static float AverageFPS
    {
        get
        {
            return averageFPS;
        }
    }
    void Awake()
    {
        DontDestroyOnLoad (transform.gameObject);
    }
    void Update()
    {
        // Exponential moving average with length 10: an average of 60 and a 30 fps frame give
        // (60·9 + 30)/10 = 57; it starts at 0 and climbs over the first frames.
        averageFPS = (averageFPS * (movingAverageLength - 1) + 1.0f / Time.deltaTime) / movingAverageLength;
    }
}
