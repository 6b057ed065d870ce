/// <summary>
/// One hero-unlock gauge for an empire. It groups several class gauges and reports a total points
/// value read from a property on the education simulation object. It is built from a definition
/// with one class gauge per definition entry. After construction or deserialization, Load must be
/// called with the empire to cache the education department and load every class gauge, and Dispose
/// undoes this. IsOnHold is set when the empire is queued for an unlock and cleared on recruitment,
/// which also empties each class gauge. CalculateClassScores turns the class stocks into percentage
/// shares.
/// </summary>
public class HeroUnlockGauge : Cyrotor.Serialization.ISerializable
{
    public int Index;
    public Cyrotor.StaticString Name;
    public Cyrotor.StaticString GaugePointsPropertyName;
    public bool IsOnHold;
    public HeroUnlockClassGauge[] Classes;

    protected HeroUnlockGauge()
    {
    }

    public HeroUnlockGauge(HeroUnlockGaugeDefinition definition, int index)
    {
        Game.Assert(definition != null);
        this.Index = index;
        this.Name = definition.Name;
        this.GaugePointsPropertyName = (Cyrotor.StaticString)definition.GaugePointsPropertyName;
        // Class gauges keep the length and order of definition.ClassGauges.
        this.Classes = new HeroUnlockClassGauge[definition.ClassGauges.Length];
        for (int i = 0; i < this.Classes.Length; i++)
        {
            this.Classes[i] = new HeroUnlockClassGauge(definition.ClassGauges[i]);
        }
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
        this.Name = serializer.SerializeAttribute<Cyrotor.StaticString>("Name", this.Name);
        // IsOnHold is persisted under the name "OnHold".
        this.IsOnHold = serializer.SerializeAttribute<bool>("OnHold", this.IsOnHold);
        this.GaugePointsPropertyName = serializer.SerializeAttribute<Cyrotor.StaticString>("GaugePointsPropertyName", this.GaugePointsPropertyName);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Classes = serializer.SerializeElement<HeroUnlockClassGauge>("Classes", this.Classes, "Class");
    }

    public DepartmentOfEducation DepartmentOfEducation { get; private set; }

    public void Load(Empire empire)
    {
        this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
        for (int i = 0; i < this.Classes.Length; i++)
        {
            this.Classes[i].Load(empire);
        }
    }

    public void Dispose()
    {
        this.DepartmentOfEducation = null;
        for (int i = 0; i < this.Classes.Length; i++)
        {
            this.Classes[i].Dispose();
        }
    }

    public float GetPoints()
    {
        // If the property is missing, an error is logged and 0 is returned rather than throwing.
        if (this.DepartmentOfEducation.EducationSimulationObjectWrapper.HasProperty(this.GaugePointsPropertyName))
        {
            return this.DepartmentOfEducation.EducationSimulationObjectWrapper.GetPropertyValue(this.GaugePointsPropertyName);
        }

        Game.LogError("Could not retrieve property '{0}' in '{1}'", new object[]{ this.GaugePointsPropertyName, this.DepartmentOfEducation.EducationSimulationObjectWrapper });
        return 0f;
    }

    public float GetPointsNextTurn()
    {
        // A total of 50 plus a combined net of 8 gives 58.
        return this.GetPoints() + this.GetNetPoints();
    }

    public float GetNetPoints()
    {
        float netPoints = 0f;
        // The net is the sum of the class nets, and a class whose treasury lookup fails adds 0.
        for (int i = 0; i < this.Classes.Length; i++)
        {
            netPoints += this.Classes[i].GetNetPoints();
        }

        return netPoints;
    }

    public System.Collections.Generic.Dictionary<Cyrotor.StaticString, float> CalculateClassScores()
    {
        System.Collections.Generic.Dictionary<Cyrotor.StaticString, float> classScores = new System.Collections.Generic.Dictionary<Cyrotor.StaticString, float>();
        float totalStock = 0f;
        for (int i = 0; i < this.Classes.Length; i++)
        {
            totalStock += this.Classes[i].GetPointsStock();
        }

        // Stocks of 30 and 10 give a total of 40, so the scores are 75 and 25. A total of zero or
        // less gives every class 0, which avoids dividing by zero. UnlockedClass values must be
        // distinct, since Dictionary.Add rejects a repeated key.
        if (totalStock > 0f)
        {
            for (int j = 0; j < this.Classes.Length; j++)
            {
                classScores.Add(this.Classes[j].UnlockedClass, (this.Classes[j].GetPointsStock() / totalStock) * 100f);
            }
        }
        else
        {
            for (int k = 0; k < this.Classes.Length; k++)
            {
                classScores.Add(this.Classes[k].UnlockedClass, 0f);
            }
        }

        return classScores;
    }

    public void OnEmpireQueuedForUnlock()
    {
        // Only sets the flag; no points are touched.
        this.IsOnHold = true;
    }

    public void OnHeroRecruited()
    {
        // Clears the hold and empties each class gauge, which transfers out its stock and clears
        // its details.
        this.IsOnHold = false;
        for (int i = 0; i < this.Classes.Length; i++)
        {
            this.Classes[i].Empty();
        }
    }
}
