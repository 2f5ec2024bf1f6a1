/// <summary>
/// Buttons of the side navigation bar. The order matters: NavigationSideBar gives every value but
/// Map, in this order, the bar's Canvas/Button_0, Button_1, ...
/// </summary>
public enum SideNavigationButton {
	Wheel,
	Island,
	Map,
	Friends
}
