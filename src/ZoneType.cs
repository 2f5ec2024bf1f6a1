/// <summary>
/// The four building zones of an island, named as the server and the island prefabs' Zones/{zone}
/// children name them.
/// </summary>
public enum ZoneType {
	BackLeft,
	BackRight,
	FrontRight,
	FrontLeft
}
