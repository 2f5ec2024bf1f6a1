/// <summary>
/// What a wheel tile or a reward gives; parsed from the server's prizeType and productType names.
/// </summary>
public enum PrizeType {
	Gold,
	Spins,
	SpinsPack,
	Shield,
	Attack,
	Steal
}
