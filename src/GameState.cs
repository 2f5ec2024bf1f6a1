/// <summary>
/// Keeps one lazily created shared GameState that stores the latest network response and estimates
/// the current server time between responses. Each response resets the elapsed-seconds delta, and
/// replaces ServerTime only when it carries a positive value. UpdateEstimatedServerTime then adds
/// each frame's Time.deltaTime, so the estimate properties return ServerTime plus the seconds since
/// the last response.
/// </summary>
public class GameState {

    private static GameState instance;

    private NetworkResponse lastNetworkResponse;

    private float estimatedServerTimeDelta;

    public GameState()
    {
        this.estimatedServerTimeDelta = 0;
    }

    public static GameState Instance
    {
        get {
            if (instance == null)
            {
                instance = new GameState();
            }
            return instance;
        }
    }

    public void UpdateWithNetworkResponse(NetworkResponse response) {
        this.lastNetworkResponse = response;
        this.estimatedServerTimeDelta = 0;

        if (response.ServerTime > 0)
        {
            this.ServerTime = response.ServerTime;
        }
    }

    public void UpdateEstimatedServerTime()
    {
        this.estimatedServerTimeDelta += UnityEngine.Time.deltaTime;
    }

    public float EstimatedServerTimeDelta
    {
        get { return this.estimatedServerTimeDelta; }
    }

    public double ServerTime { get; set; }

    public bool LastServerCallSucceeded
    {
        get { return this.lastNetworkResponse.IsSuccessful; }
    }

    public string LastFailureReason
    {
        get { return this.lastNetworkResponse.FailureReason; }
    }

    public int EstimatedServerTime
    {
        // Example: ServerTime 1000.0 with 2.7 seconds accumulated gives 1002.7, and the int cast
        // truncates that to 1002.
        get { return (int) (ServerTime + this.estimatedServerTimeDelta); }
    }

    public double EstimatedServerTimeDouble
    {
        get { return ServerTime + this.estimatedServerTimeDelta; }
    }

}
