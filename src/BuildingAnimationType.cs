/// <summary>
/// Two ways a building is animated: blinking or fading.
/// </summary>
public enum BuildingAnimationType {
	Blink,
	Fade
}
