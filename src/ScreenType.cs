/// <summary>
/// The screen the game is on. Every SideNavigationButton name is also a ScreenType name, since
/// GameManager parses one into the other.
/// </summary>
public enum ScreenType {
	Wheel,
	Island,
	Map,
	Friends,
	Steal,
	Attack,
	Shop
}
