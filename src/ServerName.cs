/// <summary>
/// The game servers BootManager can connect to; Custom uses BootManager.customServer.
/// </summary>
public enum ServerName {
	Local,
	Dev,
	Prod,
	Custom
}
