/// <summary>
/// Upgrades a combo reward or special offer can give; parsed from the server's names.
/// </summary>
public enum UpgradeType {
	RouletteGoldTiles,
	StealMinMaxGold,
	ChargedTile
}
