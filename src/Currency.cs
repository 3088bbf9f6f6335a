/// <summary>
/// Resource ids (positive), "no resource" (0) and payment types (negative: -n is
/// ResourceSet.PaymentTypes n). Saved as a short.
/// Real resources are numbered by world (Coins 100, Frog 110, Food 120, Energy 130, prestige
/// 200s), as UIWInsightPen and UIWEnergy give their slots; the aliases the world pages use
/// equal the resource Game.GetResource returns for them.
/// </summary>
public enum Currency : short
{
	None = 0,
	Null = 0,
	Unknown = 0,

	// Payment types, in ResourceSet.PaymentTypes order
	IAP = -1,
	Facebook = -2,
	Twitter = -3,
	Review = -4,
	MoreGames = -5,

	// Resources
	Coins = 100,
	Frog = 110,
	Food = 120,
	Energy = 130,
	EnergyTotal = 131,
	PrestigeActive = 200,
	PrestigeInactive = 201,
	Prestige = 210,
	Special = 300,
	Free = 400,

	// Aliases used by the world pages
	Frogs = Frog,
	Larvae = Frog,
	SlimeGold = Coins,
	SlimeCrystals = PrestigeActive,
	Milk = Food,
	Soil = Coins,
}
