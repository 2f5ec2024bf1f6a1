/// <summary>
/// Steps of the boot state machine. Done must stay at 5: BranchTracker sends its data only once
/// the boot state's number is 5 or more.
/// </summary>
public enum BootState {
	GameOpsReadyToConnect = 0,
	ServerReadyToConnect = 1,
	ServerConnecting = 2,
	ServerErrorOccured = 3,
	WaitingForJSResponses = 4,
	Done = 5
}
