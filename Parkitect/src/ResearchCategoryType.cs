/// <summary>
/// Research categories with fixed numeric values, from calm rides to statistics.
/// </summary>
public enum ResearchCategoryType
{
	CALM_RIDE = 0,
	THRILL_RIDE = 1,
	COASTER = 2,
	TRANSPORT_RIDE = 3,
	WATER_RIDE = 4,
	DECO = 5,
	SHOPS = 6,
	STATISTICS = 7
}
