/// <summary>
/// Tracks hero-unlock points for one hero class inside a gauge. The point stock is a resource on
/// the empire's education simulation object, read and moved through the treasury department.
/// Details keeps a per-event breakdown for display. Load must run before anything that touches the
/// resource, because it caches the simulation object and the treasury, and Dispose clears both.
/// Adding points raises the "&lt;resource&gt;BaseStock" property and books the amount as pending
/// NetPoints on the matching detail. PostLateResourceCollection then zeroes that property and folds
/// each detail's pending NetPoints into its Points.
/// </summary>
public class HeroUnlockClassGauge : Cyrotor.Serialization.ISerializable, IDescriptionProvider
{
    public Cyrotor.StaticString Name;
    public Cyrotor.StaticString HeroUnlockPointsResourceName;
    public Cyrotor.StaticString UnlockedClass;

    /// <summary>
    /// Holds at most one entry per event name, because AddPoints merges into an existing name
    /// before appending; the definition constructor starts it empty.
    /// </summary>
    public System.Collections.Generic.List<HeroUnlockClassGaugeDetail> Details;

    /// <summary>
    /// Null until Load runs, and null again after Dispose.
    /// </summary>
    private Cyrotor.Unity.Simulation.SimulationObject resourceLocation;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    protected HeroUnlockClassGauge()
    {
    }

    public HeroUnlockClassGauge(HeroUnlockClassGaugeDefinition definition)
    {
        Game.Assert(definition != null);
        this.Name = (Cyrotor.StaticString)definition.Name;
        this.HeroUnlockPointsResourceName = (Cyrotor.StaticString)definition.HeroUnlockPointsResourceName;
        this.UnlockedClass = (Cyrotor.StaticString)definition.UnlockedClass;
        this.Details = new System.Collections.Generic.List<HeroUnlockClassGaugeDetail>();
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<Cyrotor.StaticString>("Name", this.Name);
        this.HeroUnlockPointsResourceName = serializer.SerializeAttribute<Cyrotor.StaticString>("ResourceName", this.HeroUnlockPointsResourceName);
        this.UnlockedClass = serializer.SerializeAttribute<Cyrotor.StaticString>("UnlockedClass", this.UnlockedClass);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Details = serializer.SerializeElement<HeroUnlockClassGaugeDetail>("Details", this.Details, "Detail");
    }

    public Cyrotor.StaticString GaugeClassPointsBaseStockPropertyName
    {
        get
        {
            // For example, a resource named HeroPoints gives the property name
            // HeroPointsBaseStock.
            return (Cyrotor.StaticString)string.Format("{0}BaseStock", this.HeroUnlockPointsResourceName);
        }
    }

    public string Description
    {
        get
        {
            return this.GetDetails();
        }
    }

    public void Load(Empire empire)
    {
        this.resourceLocation = (Cyrotor.Unity.Simulation.SimulationObject)empire.GetAgency<DepartmentOfEducation>().EducationSimulationObjectWrapper;
        this.departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
    }

    public void Dispose()
    {
        this.resourceLocation = null;
        this.departmentOfTheTreasury = null;
    }

    public void PostLateResourceCollection()
    {
        // Zeroes the base-stock property that AddPoints raised and refreshes the object, then
        // banks the pending amounts: a detail with Points 10 and NetPoints 5 ends with 15 and 0.
        this.resourceLocation.SetPropertyBaseValue(this.GaugeClassPointsBaseStockPropertyName, 0f);
        this.resourceLocation.Refresh();
        for (int i = 0; i < this.Details.Count; i++)
        {
            if (this.Details[i].NetPoints != 0f)
            {
                this.Details[i].Points += this.Details[i].NetPoints;
                this.Details[i].NetPoints = 0f;
            }
        }
    }

    public void Empty()
    {
        this.resourceLocation.SetPropertyBaseValue(this.GaugeClassPointsBaseStockPropertyName, 0f);
        // Transfers the negative of the current stock, so a stock of 30 transfers -30. The
        // transfer's result is not checked, and Details is cleared either way.
        this.departmentOfTheTreasury.TryTransferResources(this.resourceLocation, this.HeroUnlockPointsResourceName, -this.GetPointsStock());
        this.Details.Clear();
    }

    public float GetPointsNextTurn()
    {
        // Projected value: a stock of 30 with a net of 5 gives 35.
        return this.GetPointsStock() + this.GetNetPoints();
    }

    public float GetPointsStock()
    {
        float result;
        // When the treasury cannot supply the value, 0 is returned, so an unresolved resource
        // reads as empty.
        if (this.departmentOfTheTreasury.TryGetResourceStockValue(this.resourceLocation, this.HeroUnlockPointsResourceName, out result, false))
        {
            return result;
        }

        return 0f;
    }

    public float GetNetPoints()
    {
        float result;
        if (this.departmentOfTheTreasury.TryGetNetResourceValue(this.resourceLocation, this.HeroUnlockPointsResourceName, out result, false))
        {
            return result;
        }

        return 0f;
    }

    public string GetDetails()
    {
        string text = string.Empty;
        // Lines are joined with CRLF and no trailing separator; an empty Details list gives an
        // empty string.
        for (int i = 0; i < this.Details.Count; i++)
        {
            if (text != string.Empty)
            {
                text += "\r\n";
            }

            text += this.Details[i].ToString();
        }

        return text;
    }

    public override string ToString()
    {
        // The name is localized through the "%{0}" key pattern, and the stock is printed as the
        // raw float.
        return string.Format("{0}: {1} {2}", Gui.Localize("%{0}", this.Name), this.GetPointsStock(), Gui.Localize("%pts"));
    }

    public void AddOrderPoints(Cyrotor.StaticString eventName, float points)
    {
        // Asserts that a game service and a Game instance exist, then adds points exactly as
        // AddEventPoints does.
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        AddPoints(eventName, points);
    }

    public void AddEventPoints(Cyrotor.StaticString eventName, float points)
    {
        AddPoints(eventName, points);
    }

    private void AddPoints(Cyrotor.StaticString eventName, float points)
    {
        // Reads the current value and writes it back increased, so several calls in one turn add
        // up until PostLateResourceCollection resets it: 0, plus 5, plus 3 gives 8.
        float classPointsStock = this.resourceLocation.GetPropertyValue(this.GaugeClassPointsBaseStockPropertyName);
        this.resourceLocation.SetPropertyBaseValue(this.GaugeClassPointsBaseStockPropertyName, classPointsStock + points);
        this.resourceLocation.Refresh();
        // Linear search by name. A match only grows NetPoints, while a new name gets a detail
        // whose Points are 0 and whose NetPoints equal the amount.
        for (int i = 0; i < this.Details.Count; i++)
        {
            if (this.Details[i].Name == eventName)
            {
                this.Details[i].NetPoints += points;
                return;
            }
        }

        this.Details.Add(new HeroUnlockClassGaugeDetail(eventName, points));
    }
}
