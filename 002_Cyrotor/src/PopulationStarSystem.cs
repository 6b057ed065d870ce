/*
 * Star-system population that keeps a list of active politics, each with a score and a trend, and
 * marks the highest-scoring one as MainPolitics. BuildSimulationObject builds the list from the
 * definition's DefaultPolitics. SerializeElements restores it, and Load wires it to score-change
 * events; AddPoliticsScore and RefreshPoliticsScores then change it. Entries added through
 * AddActivePolitics are subscribed to their score event, and RemoveActivePolitics and Dispose
 * unsubscribe them, so each entry's change is re-raised as this population's
 * OnPoliticalScoreChanged. The main politics score is exposed to prerequisite scripts as
 * MainPoliticsScore.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class PopulationStarSystem : Population
{
	public static readonly StaticString SimulationClass = new StaticString("ClassPopulationStarSystem");

	/// <summary>
	/// Category for the flat base-score modifier that BuildActivePolitics applies; the modifier key
	/// appends the population definition name to it.
	/// </summary>
	public static readonly StaticString ReadOnlyPoliticsScoreModifierCategory = new StaticString("PopulationPoliticalFlat");

    public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;

	public List<PopulationActivePolitics> ActivePolitics { get; private set; }

	public PopulationActivePolitics MainPolitics { get; private set; }
    
    
    public PopulationStarSystem(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition):base(parentObject, populationDefinition, true)
	{
    }

	protected PopulationStarSystem()
	{
    }


    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // After a read, each restored entry is pointed back at this population with SetPopulation.
        // Event subscription happens later, in Load.
        ActivePolitics = serializer.SerializeElement<PopulationActivePolitics>("ActivePolitics", ActivePolitics);
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            if (MainPolitics != null)
            {
                MainPolitics.SetPopulation(this);
            }
            foreach (PopulationActivePolitics populationActivePolitics in ActivePolitics)
            {
                populationActivePolitics.SetPopulation(this);
            }
        }
    }

	public override StaticString DefaultSimulationClass
	{
		get
		{
			return PopulationStarSystem.SimulationClass;
		}
	}

    public override void Load(SimulationObjectWrapper parentObject)
    {
        base.Load(parentObject);
        // MainPolitics is recomputed from the restored scores. The handlers are then attached
        // because entries restored by the serializer were not added through AddActivePolitics and
        // so have no subscription yet.
        ComputeMainPolitics();
        for (int i = 0; i < ActivePolitics.Count; i++)
        {
            PopulationActivePolitics populationActivePolitics = ActivePolitics[i];
            populationActivePolitics.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
        }
    }

    public bool TryGetActivePolitics(StaticString politicsName, out PopulationActivePolitics activePolitics)
    {
        activePolitics = null;
        for (int i = 0; i < this.ActivePolitics.Count; i++)
        {
            // Unlike the other lookups, which compare PoliticsDefinition references, this one
            // matches by politics name.
            if (StaticString.Compare(this.ActivePolitics[i].Politics.Name, politicsName) == 0)
            {
                activePolitics = this.ActivePolitics[i];
                return true;
            }
        }
        return false;
    }

	public float GetPoliticsScore(PoliticsDefinition politicsDefinition)
	{
		for (int i = 0; i < this.ActivePolitics.Count; i++)
		{
			if (this.ActivePolitics[i].Politics == politicsDefinition)
			{
                return this.ActivePolitics[i].Score;
            }
		}
        // A politics that is not active counts as a score of 0.
        return 0f;
    }

    public void AddPoliticsScore(PoliticsDefinition politicsDefinition, float amount)
	{
		PopulationActivePolitics populationActivePolitics = null;
		// Only the first matching entry receives the amount; AddActivePolitics keeps at most one
		// entry per definition.
		for (int i = 0; i < this.ActivePolitics.Count; i++)
		{
			if (this.ActivePolitics[i].Politics == politicsDefinition)
			{
                this.ActivePolitics[i].TargetedScore += amount;
				populationActivePolitics = this.ActivePolitics[i];
				break;
			}
		}
		// A positive amount for an inactive politics creates it with trend 0 and the amount as its
		// starting score.
		if (amount > 0f && populationActivePolitics == null)
		{
            populationActivePolitics = this.AddActivePolitics(politicsDefinition, 0f, amount);
        }
		// A negative amount drops the entry only when its Score is already zero or below. Main
		// politics is then recomputed from what remains.
		if (amount < 0f && populationActivePolitics != null && populationActivePolitics.Score <= 0f)
		{
            this.RemoveActivePolitics(populationActivePolitics);
        }
        this.ComputeMainPolitics();
    }

    public void RefreshPoliticsScores()
    {
        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        PoliticsDefinition[] values = database.GetValues();
        if (values != null)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Each definition with a PopulationModifier whose trend property is non-zero on
                // this population becomes active. An entry already in the list is returned
                // unchanged by AddActivePolitics.
                if (values[i].PopulationModifier != null)
                {
                    // property to độ thay đổi của chính trị mỗi turn
                    float value = base.GetPropertyValue(values[i].PopulationModifier.TrendPropertyName);
                    
                    if (value != 0f)
                    {
                        // add chính trị vào hệ sao (system hoặc planet)
                        this.AddActivePolitics(values[i]);
                    }
                }
            }
        }
        // With zero or one active entry this block is skipped, so no trend is applied and
        // MainPolitics is left as it was.
        if (this.ActivePolitics.Count > 1)
        {
            // find MainPolitics out of ActivePolitics
            float bestScore = float.MinValue;
            // Starting from float.MinValue lets any score win, so leadingPolitics is set whenever
            // the list is non-empty. Ties keep the earlier entry because the comparison is strict.
            PopulationActivePolitics leadingPolitics = null;
            for (int j = 0; j < this.ActivePolitics.Count; j++)
            {
                PopulationActivePolitics activePolitics = this.ActivePolitics[j];
                // include trend every turn into overall score of Politics
                activePolitics.TargetedScore += activePolitics.Trend;
                activePolitics.ApplyTargetedScoreIntoScore();

                if (activePolitics.Score > bestScore)
                {
                    bestScore = activePolitics.Score;
                    leadingPolitics = activePolitics;
                }
            }
            this.SetMainPolitics(leadingPolitics);
            // Walking backwards keeps indices valid while entries are removed; an entry at exactly
            // 0 is removed too.
            for (int k = this.ActivePolitics.Count - 1; k >= 0; k--)
            {
                PopulationActivePolitics checkedPolitics = this.ActivePolitics[k];
                if (checkedPolitics.Score <= 0f)
                {
                    this.RemoveActivePolitics(checkedPolitics);
                }
            }
            // MainPolitics is null here only when the leader was removed. Since the leader had the
            // highest score, every score was zero or below and the list is now empty, so
            // ComputeMainPolitics leaves it null.
            if (this.MainPolitics == null)
            {
                this.ComputeMainPolitics();
            }
        }
    }

	public override string ToString()
	{
		return base.ToString() + "_" + (string)this.Affinity;
	}

    /// <summary>
    /// This public overload uses the two-argument PopulationActivePolitics constructor. Like the
    /// private overload, it returns the existing entry for a definition already in the list, so no
    /// definition is added twice.
    /// </summary>
    public PopulationActivePolitics AddActivePolitics(PoliticsDefinition politics)
    {
        for (int i = 0; i < this.ActivePolitics.Count; i++)
        {
            if (this.ActivePolitics[i].Politics == politics)
            {
                return this.ActivePolitics[i];
            }
        }
        PopulationActivePolitics populationActivePolitics = new PopulationActivePolitics(this, politics);
        this.ActivePolitics.Add(populationActivePolitics);
        populationActivePolitics.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
        return populationActivePolitics;
    }

    public void ComputeMainPolitics()
    {
        if (this.ActivePolitics == null)
        {
            SetMainPolitics(null);
            return;
        }

        // Starting at -1 means an entry is chosen only if its score is above -1. With scores 3, 5
        // and 5, the first 5 wins because ties do not replace it.
        float bestScore = -1f;
        PopulationActivePolitics mainPolitics = null;
        for (int i = 0; i < this.ActivePolitics.Count; i++)
        {
            PopulationActivePolitics populationActivePolitics = this.ActivePolitics[i];
            if (populationActivePolitics.Score > bestScore)
            {
                bestScore = populationActivePolitics.Score;
                mainPolitics = populationActivePolitics;
            }
        }
        this.SetMainPolitics(mainPolitics);
    }

    protected override void Dispose(bool disposing)
	{
		if (!this.disposed && disposing)
		{
            // Unbind
            if (this.ActivePolitics != null)
            {
                for (int i = 0; i < this.ActivePolitics.Count; i++)
                {
                    // Handlers are detached before the list is cleared, so the entries no longer
                    // call back into this population.
                    this.ActivePolitics[i].OnPoliticalScoreChanged -= PopulationActivePolitics_OnPoliticalScoreChanged;
                }
                this.ActivePolitics.Clear();
                this.ActivePolitics = null;
            }

    }
		base.Dispose(disposing);
	}

	protected override void CreateSimulationObject()
	{
        this.SimulationObject = new SimulationObject("PopulationStarSystem" + this.Affinity);
    }

	protected override void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
	{
        base.BuildSimulationObject(parentObject, populationDefinition, doBind);

        // BuildActivePolitics creates a new list every time it runs, replacing any earlier one.
        this.BuildActivePolitics(populationDefinition);
        this.RefreshActiveAspirations();
    }

	protected override void ResetPrerequisiteContext(PrerequisiteContext prerequisiteContext)
	{
        base.ResetPrerequisiteContext(prerequisiteContext);
        float mainPoliticsScore = 0f;
        if (this.MainPolitics != null)
        {
            mainPoliticsScore = this.MainPolitics.Score;
        }
        // Scripts always get MainPoliticsScore, set to 0 when there is no main politics.
        prerequisiteContext.InterpreterContext.Register("MainPoliticsScore", mainPoliticsScore);
    }

    private void BuildActivePolitics(PopulationDefinition populationDefinition)
    {
        this.ActivePolitics = new List<PopulationActivePolitics>();
        // A missing DefaultPolitics leaves an empty list, no main politics and no refresh.
        if (populationDefinition.DefaultPolitics == null)
        {
            return;
        }

        float bestBaseScore = -1f;
        PopulationActivePolitics leadingPolitics = null;
        for (int i = 0; i < populationDefinition.DefaultPolitics.Length; i++)
        {
            PoliticsDefinition politicsDefinition = null;
            // References that do not resolve to a PoliticsDefinition are skipped without a
            // warning.
            XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(populationDefinition.DefaultPolitics[i].PoliticsReference, ref politicsDefinition);
            if (politicsDefinition == null)
            {
                continue;
            }
            float baseScore = populationDefinition.DefaultPolitics[i].BaseScore;
            // The entry starts at score 0 with the definition's BaseTrend. BaseScore is then
            // applied as a modifier in ReadOnlyPoliticsScoreModifierCategory, keyed by that
            // category plus the population definition name.
            var addedPolitics = this.AddActivePolitics(politicsDefinition, populationDefinition.DefaultPolitics[i].BaseTrend, 0f);

            addedPolitics.SetScoreModifier(ReadOnlyPoliticsScoreModifierCategory + populationDefinition.Name, ReadOnlyPoliticsScoreModifierCategory, baseScore, true);
            // The leader is picked by BaseScore, which must be strictly above -1, so with base
            // scores 10 and 10 the first one listed stays main.
            if (baseScore > bestBaseScore)
            {
                bestBaseScore = baseScore;
                leadingPolitics = addedPolitics;
            }
        }
                        
        this.SetMainPolitics(leadingPolitics);
        this.Refresh(true);
    }

    private PopulationActivePolitics AddActivePolitics(PoliticsDefinition politics, float defaultTrend, float defaultScore)
    {
        for (int i = 0; i < this.ActivePolitics.Count; i++)
        {
            if (this.ActivePolitics[i].Politics == politics)
            {
                return this.ActivePolitics[i];
            }
        }
        PopulationActivePolitics populationActivePolitics = new PopulationActivePolitics(this, politics, defaultTrend, defaultScore);
        this.ActivePolitics.Add(populationActivePolitics);
        populationActivePolitics.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
        return populationActivePolitics;
    }

    private void RemoveActivePolitics(PopulationActivePolitics politics)
    {
        if (politics == null)
        {
            return;
        }
        // Clearing MainPolitics first demotes the entry through SetMainPolitics before it leaves
        // the list.
        if (this.MainPolitics == politics)
        {
            this.SetMainPolitics(null);
        }
        this.ActivePolitics.Remove(politics);
        politics.OnPoliticalScoreChanged -= this.PopulationActivePolitics_OnPoliticalScoreChanged;
    }

    private void SetMainPolitics(PopulationActivePolitics mainPolitics)
    {
        // Setting the same entry again does nothing, so SetAsMainPolitics is not called again.
        // Otherwise the old entry is demoted before the new one is promoted.
        if (this.MainPolitics == mainPolitics)
        {
            return;
        }
        if (this.MainPolitics != null)
        {
            this.MainPolitics.SetAsMainPolitics(false);
        }
        this.MainPolitics = mainPolitics;
        if (this.MainPolitics != null)
        {
            this.MainPolitics.SetAsMainPolitics(true);
        }
    }

    private void PopulationActivePolitics_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
    {
        this.NotifyPoliticalScorechanged();
    }

    private void NotifyPoliticalScorechanged()
    {
        // The event fires with this population as sender and in the arguments, whichever entry
        // changed.
        if (this.OnPoliticalScoreChanged != null)
        {
            this.OnPoliticalScoreChanged(this, new PoliticalScoreChangedEventArgs(this));
        }
    }
}
