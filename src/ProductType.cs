/// <summary>
/// What a store pack holds. Its names build asset paths and localization keys (UI/Shop/{type}Item,
/// x_{type}), so they must not change.
/// </summary>
public enum ProductType {
	Gold,
	Spins,
	SpinsPack,
	Upgrades
}
