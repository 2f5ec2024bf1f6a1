/*
 * One test reads an envelope, feeds its userState into a fresh UserState, then feeds an object
 * that has only spinsBalance.
 */
using Boomlagoon.JSON;
using Xunit;

// The server's replies as the client reads them: NetworkResponse's envelope, then UserState's merge.
public class UserStateTests {
    [Fact]
    public void ReplyMergesIntoTheStateAndKeepsWhatItLeavesOut() {
        var reply = new NetworkResponse(JSONObject.Parse(
            "{\"serverTime\":1700000000,\"success\":true,\"data\":{\"userState\":{\"id\":\"u1\",\"goldBalance\":1000,\"spinsBalance\":50,\"rank\":0}}}"));
        var state = new UserState();
        state.InitFromJson(reply.ResponseData.GetObject("userState"), true);
        // Only spinsBalance is given here; userID and goldBalance stay as the first call set them.
        state.InitFromJson(JSONObject.Parse("{\"spinsBalance\":49}"), true);

        Assert.True(reply.IsSuccessful);
        Assert.Equal(1700000000, reply.ServerTime);
        Assert.Equal("u1", state.userID);
        Assert.Equal(1000, state.goldBalance);
        Assert.Equal(49, state.spinsBalance);
        // The reply sends rank 0, yet the state reads 1.
        Assert.Equal(1, state.rank);
    }
}
