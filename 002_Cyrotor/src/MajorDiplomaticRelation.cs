/*
 * The relation held by one major empire toward another. Its main job is listing the contextual
 * diplomatic terms that can be offered right now. For each term definition in the database, it
 * gathers candidate contexts, lets the contextual diplomacy service filter them, and drops those
 * on cooldown. The serialization overrides add nothing to the base class.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MajorDiplomaticRelation : DiplomaticRelation
{
    public MajorDiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex, float turnDurationFactor) : base(ownerEmpireIndex, otherEmpireIndex, turnDurationFactor)
    {
    }

    /// <summary>
    /// Parameterless constructor, reachable only from this class and its subclasses.
    /// </summary>
    protected MajorDiplomaticRelation()
    {
    }


    /// <summary>
    /// Delegates to the base class only; this subclass writes no extra attributes.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// Delegates to the base class only; this subclass writes no extra elements.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// Each result entry pairs one definition with one context guid. The entries for a single
    /// definition share the same dynamic-context list. A relation with an eliminated empire, or
    /// with itself, gets an empty list.
    /// </summary>
    public List<ContextualTermWithContext> GetAvailableContextTerm()
    {
        List<ContextualTermWithContext> availableContextualTerms = new List<ContextualTermWithContext>();
        IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
        ContextualDiplomaticTermDefinition[] contextualDiplomaticTermDefinitions = database.GetValues();
        // These buffers are reused for every definition and cleared at the start of each pass.
        // The dynamic contexts get a new list per definition, since the listed terms keep it.
        List<GameEntityGUID> availableContext = new List<GameEntityGUID>();
        List<FailureInfo> subTermsContextFailureInfos = new List<FailureInfo>();

        IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();

        Empire ownerEmpire = this.GetOwnerEmpire();
        Empire otherEmpire = this.GetOtherEmpire();

        // An eliminated empire on either side ends the search before any prerequisite context is
        // built.
        if (ownerEmpire.HasBeenEliminated || otherEmpire.HasBeenEliminated)
        {
            return availableContextualTerms;
        }

        // The context is rooted at the owner's simulation object, and the other empire is
        // registered under OtherEmpireContextName so definitions can refer to both sides.
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(this.GetOwnerEmpire().SimulationObject);
        prerequisiteContext.InterpreterContext.Register(ContextualDiplomaticTermDefinition.OtherEmpireContextName, otherEmpire.SimulationObject);

        // A relation of an empire with itself offers no terms, although the prerequisite context
        // above has already been built.
        if (ownerEmpire.Index != otherEmpire.Index)
        {
            int numberTermDefinition = contextualDiplomaticTermDefinitions.Length;
            for (int i = 0; i < numberTermDefinition; i++)
            {
                availableContext.Clear();
                subTermsContextFailureInfos.Clear();
                ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition = contextualDiplomaticTermDefinitions[i];

                // Filling comes before filtering, because FilterActiveContexts works on the list
                // that FillAvailableContexts has just filled.
                contextualDiplomaticTermDefinition.FillAvailableContexts(ownerEmpire, otherEmpire, prerequisiteContext, availableContext, subTermsContextFailureInfos);
                contextualDiplomacyService.FilterActiveContexts(contextualDiplomaticTermDefinition, ownerEmpire, otherEmpire, availableContext);

                List<ContextualDiplomaticTermDynamicEffectContext> availableDynamicContext = new List<ContextualDiplomaticTermDynamicEffectContext>();
                contextualDiplomaticTermDefinition.FillAvailableDynamicContexts(ownerEmpire, otherEmpire, false, availableDynamicContext);

                for (int j = 0; j < availableContext.Count; j++)
                {
                    GameEntityGUID contextGuid = availableContext[j];
                    // The cooldown is looked up by term name, both empires and the specific
                    // context guid, so one context of a term can be cooling down while another is
                    // offered.
                    if (!contextualDiplomacyService.IsTermCoolingDown(contextualDiplomaticTermDefinition.Name, ownerEmpire, otherEmpire, contextGuid))
                    {
                        // The GameEntityGUID is converted to ulong for storage in the entry.
                        availableContextualTerms.Add(new ContextualTermWithContext(contextualDiplomaticTermDefinition, (ulong)contextGuid, availableDynamicContext));
                    }
                }

            }
        }

        return availableContextualTerms;
    }

    /// <summary>
    /// Returns 0 for a relation of an empire with itself; otherwise it reads the property from the
    /// owner's foreign affairs department, keyed by the other empire's index.
    /// </summary>
    private float GetDiplomaticSimulationProperty(string property)
    {
        if (this.OwnerEmpireIndex == this.OtherEmpireIndex)
        {
            return 0;
        }
        Empire ownerEmpire = this.GetOwnerEmpire();
        Empire otherEmpire = this.GetOtherEmpire();

        var departmentOfForeignAffairs = ownerEmpire.GetAgency<DepartmentOfForeignAffairs>();
        return departmentOfForeignAffairs.GetDiplomaticSimulationProperty(this.OtherEmpireIndex, property);
    }



    /// <summary>
    /// A result entry: the term definition, the context guid as a ulong, and the dynamic contexts
    /// filled for that definition, all with public setters.
    /// </summary>
    public class ContextualTermWithContext
    {
        public ContextualTermWithContext(ContextualDiplomaticTermDefinition term, ulong contextGuid, List<ContextualDiplomaticTermDynamicEffectContext> dynamicContexts)
        {
            this.Term = term;
            this.TermContextGuid = contextGuid;
            this.DynamicTermContext = dynamicContexts;
        }

        public ContextualDiplomaticTermDefinition Term { get; set; }
        public ulong TermContextGuid { get; set; }
        public List<ContextualDiplomaticTermDynamicEffectContext> DynamicTermContext { get; set; }
    }
}
