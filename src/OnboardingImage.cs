/// <summary>
/// The helper's picture; the numeric value picks the sprite UI/Sprites/helper_{n}.
/// </summary>
public enum OnboardingImage {
	Happy,
	Lightning
}
