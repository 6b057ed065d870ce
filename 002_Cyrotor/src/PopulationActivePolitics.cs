/*
 * Tracks one politics' score for a population, where Score follows TargetedScore: it jumps up at
 * once but falls by at most one decay step per ApplyTargetedScoreIntoScore call. Named score
 * modifiers add up into TargetedScore; each change makes the population, which must be a
 * PopulationStarSystem, recompute its main politics and then raises OnPoliticalScoreChanged. Trend
 * is not a field but a property on the population's simulation object. SetAsMainPolitics adds or
 * removes the politics' descriptors on the population.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class PopulationActivePolitics : ISerializable
{
    private float targetedScore;

    /// <summary>
    /// One entry per modifier name; an entry is removed once its score returns to zero.
    /// </summary>
    private Dictionary<StaticString, ScoreModifier> scoreModifiers = new Dictionary<StaticString, ScoreModifier>();

    public PopulationActivePolitics(Population population, PoliticsDefinition politics)
    {
        this.Politics = politics;
        this.Population = population;
        // This constructor leaves the trend property on the population untouched.
        this.Score = 0;
        this.TargetedScore = 0;
    }

    public PopulationActivePolitics(Population population, PoliticsDefinition politics, float defaultTrend, float defaultScore)
    {
        this.Politics = politics;
        this.Population = population;
        this.Score = defaultScore;
        this.TargetedScore = defaultScore;
        // Population and Politics must be assigned before this line, because the Trend setter
        // writes a property named by Politics onto Population and refreshes it.
        this.Trend = defaultTrend;
    }

    protected PopulationActivePolitics()
    {
    }

    public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;

    public Population Population { get; private set; }

    public PoliticsDefinition Politics { get; private set; }

    public float Score { get; private set; }

    public float TargetedScore
    {
        get
        {
            return this.targetedScore;
        }

        set
        {
            this.targetedScore = value;
        }
    }

    public float Trend
    {
        get
        {
            // Trend lives on the population's simulation object, so it is not serialized here and
            // reflects any other effects that modify that property.
            return this.Population.GetPropertyValue(this.Politics.PopulationModifier.TrendPropertyName);
        }

        private set
        {
            this.Population.SetPropertyBaseValue(this.Politics.PopulationModifier.TrendPropertyName, value);
            this.Population.Refresh(true);
        }
    }

    public IEnumerable<KeyValuePair<StaticString, ScoreModifier>> ScoreModifiers
    {
        get
        {
            return this.scoreModifiers;
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        var politicsDefinitionSerializer = new DatabaseElementSerializer<PoliticsDefinition>(this.Politics, Databases.GetDatabase<PoliticsDefinition>(false));
        // Population is not saved; SetPopulation attaches it again after loading.
        this.Politics = (PoliticsDefinition)serializer.SerializeElement("Definition", politicsDefinitionSerializer);
        this.Score = serializer.SerializeElement("Score", this.Score);
        this.targetedScore = serializer.SerializeElement("TargetedScore", this.targetedScore);
        this.scoreModifiers = serializer.SerializeElement("ScoreModifiers", this.scoreModifiers);
    }

    public void ApplyTargetedScoreIntoScore()
    {
        // Differences below float.Epsilon count as equal, so no event is raised.
        if (Math.Abs(this.TargetedScore - this.Score) < float.Epsilon)
        {
            // Nothing to do
            return;
        }

        if (this.TargetedScore > this.Score)
        {
            // Direct application to Score
            this.Score = this.TargetedScore;
            NotifyPoliticalScorechanged();
            return;
        }

        var decayStep = this.Population.GetPropertyValue(SimulationProperties.Population.PoliticsScoreDecayStep);
        if (decayStep <= 0)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Levers, "Population.PoliticsScoreDecayStep equals 0.");
        }

        // Decays toward the target without going past it: Score 10, target 4 and step 3 give 7,
        // then 4. With a step of 0 the score does not move.
        this.Score = Math.Max(this.Score - decayStep, this.TargetedScore);

        NotifyPoliticalScorechanged();
    }

    public void IncrementScoreModifier(StaticString name, StaticString category, float amount, bool noDecay = false)
    {
        // Amounts smaller than float.Epsilon are ignored: no entry is created and no event is
        // raised.
        if (Math.Abs(amount) < float.Epsilon)
        {
            return;
        }

        if (!this.scoreModifiers.ContainsKey(name))
        {
            this.scoreModifiers.Add(name, new ScoreModifier(name, category, 0));
        }

        this.scoreModifiers[name].Score += amount;

        this.TargetedScore += amount;
        if (noDecay)
        {
            // Without noDecay an increase only moves the target, and Score follows on the next
            // ApplyTargetedScoreIntoScore.
            this.Score += amount;
        }

        // A modifier that returns to zero is removed: +5 followed by -5 leaves no entry.
        if (Math.Abs(this.scoreModifiers[name].Score) < float.Epsilon)
        {
            this.scoreModifiers.Remove(name);
        }

        ((PopulationStarSystem)this.Population).ComputeMainPolitics();
        NotifyPoliticalScorechanged();
    }

    public void SetScoreModifier(StaticString name, StaticString category, float value, bool noDecay = false)
    {
        if (!this.scoreModifiers.ContainsKey(name))
        {
            this.scoreModifiers[name] = new ScoreModifier(name, category, 0);
        }

        if (noDecay)
        {
            this.Score += (value - this.scoreModifiers[name].Score);
        }

        // Applies only the difference from the previous value: an old value of 2 set to 5 raises
        // the target by 3.
        this.TargetedScore += (value - this.scoreModifiers[name].Score);

        this.scoreModifiers[name].Score = value;

        // Score is never left below the target here, so increases made with Set take effect at
        // once even without noDecay.
        if (this.Score < this.TargetedScore)
        {
            this.Score = this.TargetedScore;
        }

        if (Math.Abs(value) < float.Epsilon)
        {
            this.scoreModifiers.Remove(name);
        }

        ((PopulationStarSystem)this.Population).ComputeMainPolitics();
        NotifyPoliticalScorechanged();
    }

    public float GetScoreModifier(StaticString name)
    {
        ScoreModifier scoreModifier = null;
        // Returns 0 for names that have no modifier.
        this.scoreModifiers.TryGetValue(name, out scoreModifier);
        if (scoreModifier != null)
        {
            return scoreModifier.Score;
        }

        return 0;
    }

    public void SetAsMainPolitics(bool isMainPolitics)
    {
        if (isMainPolitics)
        {
            IEnumerable<SimulationDescriptor> descriptors = this.Politics.PopulationModifier.GetDescriptors();
            foreach (var descriptor in descriptors)
            {
                this.Population.AddDescriptor(descriptor, false);
            }
        }
        else
        {
            IEnumerable<SimulationDescriptor> descriptors = this.Politics.PopulationModifier.GetDescriptors();
            foreach (var descriptor in descriptors)
            {
                this.Population.RemoveDescriptor(descriptor);
            }
        }

        // A single refresh covers every descriptor added or removed above.
        this.Population.Refresh(false);
    }

    internal void SetPopulation(Population population)
    {
        this.Population = population;
    }

    private void NotifyPoliticalScorechanged()
    {
        if (this.OnPoliticalScoreChanged != null)
        {
            // The sender is this politics entry, and the event arguments carry the population.
            this.OnPoliticalScoreChanged(this, new PoliticalScoreChangedEventArgs(this.Population));
        }
    }

    /// <summary>
    /// One named contribution to a politics score; its name, category and score are saved as
    /// attributes, and it has no child elements.
    /// </summary>
    public class ScoreModifier : ISerializable
    {
        public StaticString Name;

        public StaticString Category;

        public float Score;

        public ScoreModifier()
        {
        }

        public ScoreModifier(StaticString name, StaticString category, float score)
        {
            this.Name = name;
            this.Category = category;
            this.Score = score;
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.Name = serializer.SerializeAttribute("Name", this.Name);
            this.Category = serializer.SerializeAttribute("Category", this.Category);
            this.Score = serializer.SerializeAttribute("Score", this.Score);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }
    }
}
