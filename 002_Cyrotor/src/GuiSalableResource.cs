/*
 * Presents one of the player's resources as sellable. Quantity is the floored empire-level stock.
 * Prices come from the trading management service, held as a weak reference and checked on every
 * call, with an error logged and 0 returned when it is gone. The image reuses the resource's
 * per-empire unknown-luxury masking.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiSalableResource : GuiWrapper, IGuiTradable
{
    private WeakReference<ITradingManagementService> tradingManagementService;

    public GuiSalableResource(GuiResource guiResource) : base((string)guiResource.Name)
    {
        GuiResource = guiResource;
        Gui.AssertNotNull(GuiResource);
        tradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();

    }

    public GuiResource GuiResource { get; private set; }

    public int Quantity
    {
        get
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                // The stock is read at the player empire's simulation object and floored, so 12.7
                // gives 12. The result is 0 without a treasury.
                return UnityEngine.Mathf.FloorToInt(this.GuiResource.GetStockValue(Gui.PlayerEmpire.SimulationObject, departmentOfTheTreasury));
            }
            return 0;
        }
    }

    public float UnitPrice
    {
        get
        {
            if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
            {
                Gui.LogError("Trying to get get unit price for {0} but the trading management service is null.", new object[]
                    {
                        Name
                    });
                return 0f;
            }
            // The unit price is the sellout value of one unit, converted into empire money for the
            // player empire.
            float tradableResourceValue = this.tradingManagementService.Target.GetTradableResourceValue(TradableTransactionType.Sellout, this.GuiResource.Name, 1);
            return this.tradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, Gui.PlayerEmpire, tradableResourceValue);
        }
    }

    public float Tendancy
    {
        get
        {
            return 0f;
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryTradable";
        }
    }

    public override Color Color
    {
        get
        {
            return this.GuiResource.Color;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "SalableResource";
        }
    }

    public float GetTotalPrice(int quantity, StaticString currency)
    {
        if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
        {
            Gui.LogError("Trying to get get total price for {0} but the trading management service is null.", new object[]
                {
                    Name
                });
            return 0f;
        }
        // This works like UnitPrice but for the given quantity and currency, so the price can
        // differ from UnitPrice times quantity.
        float tradableResourceValue = this.tradingManagementService.Target.GetTradableResourceValue(TradableTransactionType.Sellout, this.GuiResource.Name, quantity);
        return this.tradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, currency, Gui.PlayerEmpire, tradableResourceValue);
    }

    public override Texture2D GetImage(StaticString size)
    {
        return this.GuiResource.GetImage(Gui.PlayerEmpire, size);
    }
}
