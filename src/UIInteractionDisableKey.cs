/// <summary>
/// Who disabled UI interactions; they come back only when every key that disabled them has
/// enabled them again.
/// </summary>
public enum UIInteractionDisableKey {
	Transition,
	Inbox,
	SpecialOfferPopup,
	Shop,
	IslandComplete,
	IslandZoneUpgrade,
	RateUsPopup,
	IslandShop,
	ComboReward,
	Helper
}
