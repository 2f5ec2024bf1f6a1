/*
 * Gives typed access to a parsed server reply: the getters read serverTime, success, reason and
 * data from the JSON object. The members are virtual so TestNetworkResponse can return fixed
 * values without any JSON.
 */
using Boomlagoon.JSON;

public class NetworkResponse {
  private JSONObject responseJson;

  public NetworkResponse(JSONObject _responseJson) {
    responseJson = _responseJson;
  }

  public virtual int ServerTime {
    get {
      return responseJson.GetInt("serverTime");
    }
  }

  public virtual bool IsSuccessful {
    get {
      return responseJson.GetBoolean("success");
    }
  }

  public virtual string FailureReason {
    get {
      return responseJson.GetString("reason");
    }
  }

  public virtual JSONObject ResponseData {
    get {
      return responseJson.GetObject("data");
    }
  }
}

public class TestNetworkResponse : NetworkResponse {
  /// <summary>
  /// The base gets no JSON, so each getter is overridden and never reads from null.
  /// </summary>
  public TestNetworkResponse() : base(null) {
  }

  public override int ServerTime {
    get {
      return 0;
    }
  }
  
  public override bool IsSuccessful {
    get {
      return true;
    }
  }
  
  public override string FailureReason {
    get {
      return "This is a test response";
    }
  }
  
  public override JSONObject ResponseData {
    get {
      return null;
    }
  }
}
