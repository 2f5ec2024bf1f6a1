/// <summary>
/// Calls the web page makes into the boot scene.
/// </summary>
public enum BootJSResponse {
	IsFB,
	SyranorInit
}
