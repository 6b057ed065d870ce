/// <summary>
/// Choice when deactivating a trading company: destroy or disable its trading routes.
/// </summary>
public enum TradingCompanyDeactivateOption
{
	DestroyTradingRoutes,
	DisableTradingRoutes
}
