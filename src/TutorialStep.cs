/// <summary>
/// Names the tutorial's steps, Welcome through DailyOffer, in declaration order.
/// </summary>
public enum TutorialStep {
	Welcome,
	Build,
	GoToWheel,
	Steal,
	ShopButton,
	NavigateToMap,
	DailyOffer
}
