/*
 * Builds the list of diplomatic terms one empire can put into a negotiation and shows them as term
 * lines under a row of category filter toggles. Bind stores the empires and contract, builds a
 * prerequisite context, subscribes to AI feedback when the receiving empire is an AI-controlled
 * MajorEmpire, lays out the filters and shows the panel; Unbind undoes each of those steps. Each
 * Refresh rebuilds the list either from the terms and contextual terms databases, or from the
 * dynamic contexts of a selected contextual term. It then applies AI preview values and sorts.
 * Filter toggles and AI feedback events only set Dirty, so the rebuild waits for the next Refresh,
 * and LoadTermTypeFilters has to fill the filter keys before Bind for any filter to appear.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Panel in the <see cref="NegotiationScreen"/> to deal with sending to the AI another <see cref="GuiEmpire"/> diplomatic terms.
/// </summary>
public class NegotiationTermsPanel : GuiPanel
{
	/// <summary>
	/// Filter key that puts no limit on category. LoadTermTypeFilters always adds it first, so it
	/// sits at radio index 0, which ResetFilters selects.
	/// </summary>
	public static readonly string TermTypeFilterAll = "CategoryAll";

	#region Unity Inspector Fields.
	/// <summary>
	/// Prefab to use to replicate available <see cref="TermTypeFilter"/>.
	/// </summary>
	public Transform TermTypeFilterPrefab;
	/// <summary>
	/// Prefab to use to replicate available <see cref="GuiDiplomaticTerm"/>.
	/// </summary>
	public Transform TermLinePrefab;
	public AgeTransform TermsScrollView;
	/// <summary>
	/// Table that contains all <see cref="GuiDiplomaticTerm"/>'s <see cref="AgeTransform"/>.
	/// </summary>
	public AgeTransform TermsTable;

	/// <summary>
	/// Manage selection of the current filter to apply to available <see cref="GuiDiplomaticTerm"/>.
	/// </summary>
	public GuiRadioGroup FiltersRadioGroup;
	/// <summary>
	/// Table that contains all <see cref="TermTypeFilter"/>'s <see cref="AgeTransform"/>.
	/// </summary>
	public AgeTransform TermFiltersTable;

	#endregion.

	#region Fields.

	/// <summary>
	/// Category keys laid out as filter toggles, in insertion order: TermTypeFilterAll first, then
	/// the database categories, then the contextual category when it is asked for.
	/// </summary>
	private readonly List<string> termTypeFilters = new List<string>();

	/// <summary>
	/// Terms currently listed, cleared and rebuilt on each Refresh and sorted with
	/// diplomaticTermComparer; the term lines in TermsTable are bound in this order.
	/// </summary>
	private readonly List<IGuiDiplomaticTerm> availaibleGuiDiplomaticTerms = new List<IGuiDiplomaticTerm>();
	/// <summary>
	/// Scratch list of failures, cleared before each definition, term or context and filled by the
	/// prerequisite checks.
	/// </summary>
	private readonly List<FailureInfo> failureInfosCache = new List<FailureInfo>();
	/// <summary>
	/// Use to retrieve <see cref="ForeignAffairsConstructibleElement"/>.
	/// </summary>
	private IDatabase<ForeignAffairsConstructibleElement> termsDatabase;

	/// <summary>
	/// Snapshot of the failures found for the current definition; it is copied back into
	/// failureInfosCache for each of that definition's terms or contexts after the cache is
	/// cleared.
	/// </summary>
	private FailureInfo[] secondFailureInfosCache;
	/// <summary>
	/// Context GUIDs filled by FillAvailableContexts for the contextual definition being processed;
	/// one contextual entry is listed per GUID.
	/// </summary>
	private readonly List<GameEntityGUID> availableContextsGUIDs = new List<GameEntityGUID>();
	/// <summary>
	/// Dynamic contexts filled for each dynamic effect while listing the choices of a selected
	/// contextual term.
	/// </summary>
	private readonly List<ContextualDiplomaticTermDynamicEffectContext> availableDynamicContexts = new List<ContextualDiplomaticTermDynamicEffectContext>();

	/// <summary>
	/// Set in Bind and passed to each TermLine; cleared in Unbind.
	/// </summary>
	private GameObject client;

	/// <summary>
	/// Whether to include or not the contextual terms.
	/// </summary>
	private bool includeContextualTerms;

	/// <summary>
	/// Use to retrieve <see cref="ContextualDiplomaticTermDefinition"/>.
	/// </summary>
	private IDatabase<ContextualDiplomaticTermDefinition> contextualTermsDatabase;

	/// <summary>
	/// Built in Bind from the term owner's simulation object, with the owner and the other empire
	/// registered under their context names, and handed to FillAvailableContexts.
	/// </summary>
	private PrerequisiteContext prerequisiteContext;
	/// <summary>
	/// Created in Load and set to null in Unload; sorts the term list on every rebuild.
	/// </summary>
	private DiplomaticTermComparer diplomaticTermComparer;

	/// <summary>
	/// Repository for accessing <see cref="AITermFeedbackCollection"/>.
	/// </summary>
	private IAITermFeedbackRepository aiTermFeedbackRepository;

	/// <summary>
	/// Current AI preview value as returned.
	/// </summary>
	/// <remarks>
	/// This reference is used to unsubscribe of the event below.
	/// </remarks>
	private AITermFeedbackCollection aiTermFeedbackCollection;

	/// <summary>
	/// Handles the continuous refresh of the current AI variables value displayed as feedback under diplomatic term.
	/// </summary>
	/// <remarks>
	/// This event is only relevant when this instance of panel refer to a foreign AI <see cref="Empire"/>.
	/// </remarks>
	private EventHandler aiTermFeedbackCollectionChanged;

	/// <summary>
	/// Handles the initialization of the current AI variables value displayed as feedback under diplomatic term.
	/// </summary>
	/// <remarks>
	/// This event is only relevant when this instance of panel refer to a foreign AI <see cref="Empire"/>.
	/// </remarks>
	private EventHandler aiTermFeedbackCollectionAdded;
	#endregion

	#region Properties

	/// <summary>
	/// Gets the <see cref="GuiEmpire"/> that owns the terms.
	/// </summary>
	public GuiEmpire TermOwnerGuiEmpire { get; private set; }

	/// <summary>
	/// Gets the other <see cref="GuiEmpire"/> of the negotiation.
	/// </summary>
	public GuiEmpire OtherGuiEmpire { get; private set; }

	/// <summary>
	/// Refresh does nothing while this is null, which is the state before Bind and after Unbind.
	/// </summary>
	public DiplomaticContract DiplomaticContract { get; private set; }

	/// <summary>
	/// Category key of the active filter; null, empty or TermTypeFilterAll each let every category
	/// through.
	/// </summary>
	public string CurrentCategoryFilter { get; set; }

	/// <summary>
	/// Gets the <see cref="IContextualDiplomacyService"/> service.
	/// </summary>
	private IContextualDiplomacyService ContextualDiplomacyService { get; set; }

	/// <summary>
	/// Gets or sets the <see cref="GuiContextualDiplomaticTerm"/>.
	/// </summary>
	/// <value>May be null if there is currently no contextual term selected.</value>
	public GuiContextualDiplomaticTerm SelectedContextualTerm { get; set; }

	/// <summary>
	/// The current context chosen for each contextual diplomatic term definition.
	/// So far, only one is supported at a time.
	/// </summary>
	public Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> SelectedDynamicContexts { get; set; }

	/// <summary>
	/// When a contextual term that needs dynamic contexts is selected, only dynamic effects with
	/// this application method are listed.
	/// </summary>
	private DiplomaticTerm.ApplicationMethod ApplicationMethod { get; set; }

	private IDatabase<ForeignAffairsConstructibleElement> TermsDatabase
	{
		get
		{
			// Looked up on first access and kept for every later call.
			return this.termsDatabase ?? (this.termsDatabase = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false));
		}
	}

	private IDatabase<ContextualDiplomaticTermDefinition> ContextualTermsDatabase
	{
		get
		{
			// Looked up on first access and kept for every later call.
			return this.contextualTermsDatabase ?? (this.contextualTermsDatabase = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false));
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Gets the <see cref="IGuiDiplomaticTerm"/> that corresponds to the specified term name if found.
	/// </summary>
	public bool TryGetAvailableTerm(StaticString termName, out IGuiDiplomaticTerm guiTerm)
	{
		// Linear search over the terms from the last rebuild. If several terms share a name, the
		// first one in sorted order is returned.
		for (int i = 0; i < this.availaibleGuiDiplomaticTerms.Count; i++)
		{
			IGuiDiplomaticTerm term = this.availaibleGuiDiplomaticTerms[i];
			if (term.Name == termName)
			{
				guiTerm = term;
				return true;
			}
		}

		guiTerm = null;
		return false;
	}

	public override void Load()
	{
		base.Load();

		// The comparer and the contextual diplomacy service live from Load to Unload, across any
		// number of Bind and Unbind pairs.
		this.diplomaticTermComparer = new DiplomaticTermComparer();
		this.ContextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
	}

	public override void Unload()
	{
		this.ContextualDiplomacyService = null;

		this.diplomaticTermComparer = null;
		base.Unload();
	}

	/// <summary>
	/// Bind the <see cref="GuiEmpire"/>s and the <see cref="DiplomaticContract"/> to this panel.
	/// </summary>
	/// <remarks>
	/// This method auto show the <see cref="NegotiationTermsPanel"/> once all parameters have been specified.
	/// </remarks>
	public void Bind(GameObject client, GuiEmpire termOwnerGuiEmpire, GuiEmpire otherGuiEmpire, DiplomaticContract diplomaticContract, bool includeContextualTerms, DiplomaticTerm.ApplicationMethod applicationMethod)
	{
		this.client = client;
		this.TermOwnerGuiEmpire = termOwnerGuiEmpire;
		this.OtherGuiEmpire = otherGuiEmpire;
		this.DiplomaticContract = diplomaticContract;
		this.ApplicationMethod = applicationMethod;

		this.includeContextualTerms = includeContextualTerms;
		this.SelectedContextualTerm = null;

		// Rebuilt on each Bind so that contextual prerequisites are evaluated for the owner and
		// the other empire of this negotiation.
		this.prerequisiteContext = new PrerequisiteContext(this.TermOwnerGuiEmpire.Empire.SimulationObject);
		this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.TermOwnerGuiEmpire.Empire.SimulationObject);
		this.prerequisiteContext.InterpreterContext.Register(ContextualDiplomaticTermDefinition.OtherEmpireContextName, otherGuiEmpire.Empire.SimulationObject);

		// Subscribe to AI preview changes for foreign AI empires.
		if (this.DiplomaticContract.EmpireWhichReceives.IsControlledByAI && (this.DiplomaticContract.EmpireWhichReceives is MajorEmpire))
		{
			// If the collection already exists, the panel subscribes to its Changed event and
			// drops the repository. Otherwise it waits for the repository's Added event, and the
			// repository field left non-null tells Unbind and the Added handler that this wait is
			// still pending.
			this.aiTermFeedbackRepository = Services.GetService<IAITermFeedbackRepository>();
			if (this.aiTermFeedbackRepository.TryGetAITermFeedbacks(this.DiplomaticContract.EmpireWhichInitiated.Index, this.DiplomaticContract.EmpireWhichReceives.Index, out this.aiTermFeedbackCollection))
			{
				this.aiTermFeedbackCollection.Changed += this.aiTermFeedbackCollectionChanged;
				this.aiTermFeedbackRepository = null;
			}
			else
			{
				this.aiTermFeedbackRepository.AITermFeedbackCollectionAdded += this.aiTermFeedbackCollectionAdded;
			}
		}

		// One TermTypeFilter child is made per category key and bound through RefreshTermFilter.
		// The radio group is loaded after the children are arranged, and ResetFilters then selects
		// index 0.
		this.TermFiltersTable.ReserveChildren(this.termTypeFilters.Count, this.TermTypeFilterPrefab, "TermTypeFilter");
		this.TermFiltersTable.RefreshChildrenIList(this.termTypeFilters, this.RefreshTermFilter);
		this.TermFiltersTable.ArrangeChildren(false);
		this.FiltersRadioGroup.Load();
		this.ResetFilters();

		this.Show(true);
	}

	public void Unbind()
	{
		// Unsubscribe add service event if still subscribed.
		if (this.aiTermFeedbackRepository != null)
		{
			// The Added subscription is still pending only when no collection was found yet.
			this.aiTermFeedbackRepository.AITermFeedbackCollectionAdded -= this.aiTermFeedbackCollectionAdded;
			this.aiTermFeedbackRepository = null;
		}

		// Unsubscribe changed service event if still subscribed.
		if (this.aiTermFeedbackCollection != null)
		{
			// Releases the collection subscription taken in Bind or in
			// AITermFeedbackCollection_Added.
			this.aiTermFeedbackCollection.Changed -= this.aiTermFeedbackCollectionChanged;
			this.aiTermFeedbackCollection = null;
		}

		// Notify the service ...
		for (int i = 0; i < this.availaibleGuiDiplomaticTerms.Count; i++)
		{
			// Only contextual terms still flagged IsNew are reported, one service call per listed
			// term.
			if (!(this.availaibleGuiDiplomaticTerms[i] is GuiContextualDiplomaticTerm))
			{
				continue;
			}

			GuiContextualDiplomaticTerm guiContextualDiplomaticTerm = (GuiContextualDiplomaticTerm)this.availaibleGuiDiplomaticTerms[i];
			if (guiContextualDiplomaticTerm == null || !guiContextualDiplomaticTerm.IsNew)
			{
				continue;
			}

			this.ContextualDiplomacyService.NotifyTermNoLongerNewlyAvailable(guiContextualDiplomaticTerm.Name, guiContextualDiplomaticTerm.FirstEmpire, guiContextualDiplomaticTerm.SecondEmpire, guiContextualDiplomaticTerm.ContextGUID);
		}

		// The list is cleared only after the notifications above, which read it.
		this.availaibleGuiDiplomaticTerms.Clear();
		// Filters and term lines are unbound through the components found in the two tables at
		// this moment, not through the lists.
		TermTypeFilter[] termFilters = this.TermFiltersTable.GetComponentsInChildren<TermTypeFilter>();
		for (int i = 0; i < termFilters.Length; i++)
		{
			termFilters[i].Unbind();
		}

		TermLine[] termLines = this.TermsTable.GetComponentsInChildren<TermLine>();
		for (int i = 0; i < termLines.Length; i++)
		{
			termLines[i].Unbind();
		}

		// Bound references are dropped last; with DiplomaticContract null, Refresh returns early
		// until the next Bind.
		this.prerequisiteContext = null;
		this.SelectedContextualTerm = null;
		this.FiltersRadioGroup.Unload();
		this.DiplomaticContract = null;
		this.TermOwnerGuiEmpire = null;
		this.OtherGuiEmpire = null;
		this.client = null;
	}

	public void LoadTermTypeFilters(bool includeContextualTermFilter = false)
	{
		// Rebuilds the filter keys from scratch. Each element's category is passed to AddOnce, in
		// database order, after TermTypeFilterAll.
		this.termTypeFilters.Clear();
		this.termTypeFilters.Add(NegotiationTermsPanel.TermTypeFilterAll);

		foreach (ForeignAffairsConstructibleElement foreignAffairsConstructibleElement in this.TermsDatabase)
		{
			this.termTypeFilters.AddOnce(foreignAffairsConstructibleElement.Category);
		}

		if (includeContextualTermFilter)
		{
			// The contextual category is added after the database categories, without the AddOnce
			// check.
			this.termTypeFilters.Add(GuiContextualDiplomaticTerm.TermCategoryContextualTerm);
		}
	}

	public void UnloadTermTypeFilter()
	{
		// After this, a Bind lays out no filter toggles.
		this.termTypeFilters.Clear();
	}

	#endregion

	#region Unity Callback

	protected override void Awake()
	{
		base.Awake();

		// The handlers are created once here and reused for every subscribe and unsubscribe in
		// Bind, Unbind and the Added handler.
		this.aiTermFeedbackCollectionChanged = AITermFeedbackCollection_Changed;
		this.aiTermFeedbackCollectionAdded = AITermFeedbackCollection_Added;
	}

	#endregion

	#region GuiPanel

	/// <summary>
	/// Make display up to date.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();

		// Nothing to list until Bind has set a contract.
		if (this.DiplomaticContract == null)
		{
			return;
		}

		// Rebuild first, then reserve one TermLine child per term and bind each one through
		// RefreshTermLine in list order.
		this.UpdateAvailableTerms();
		this.TermsTable.ReserveChildren(availaibleGuiDiplomaticTerms.Count, TermLinePrefab, "TermLine");
		this.TermsTable.RefreshChildrenIList(this.availaibleGuiDiplomaticTerms, this.RefreshTermLine);
		this.TermsTable.ArrangeChildren(false);
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Writes AIPreviewFeedbackValue on each GuiDiplomaticTerm in the list and skips other
	/// IGuiDiplomaticTerm kinds. doAIProvide is true when the term's providing empire is the AI's
	/// own empire, and it selects ProvideFeedback; otherwise ReceiveFeedback is used. With no
	/// collection yet, the values stay as they are.
	/// </summary>
	private static void UpdateTermAIFeedback(List<IGuiDiplomaticTerm> termList, AITermFeedbackCollection aiTermFeedbackCollection)
	{
		if (aiTermFeedbackCollection == null)
		{
			return;
		}

		TermFeedback[] resources = aiTermFeedbackCollection.Resources;
		TermFeedback[] technologies = aiTermFeedbackCollection.Technologies;
		TermFeedback[] starSystems = aiTermFeedbackCollection.StarSystems;
		TermFeedback[] terms = aiTermFeedbackCollection.Terms;

		for (int i = 0; i < termList.Count; i++)
		{
			if (!(termList[i] is GuiDiplomaticTerm))
			{
				continue;
			}

			GuiDiplomaticTerm guiDiplomaticTerm = (GuiDiplomaticTerm)termList[i];
			bool doAIProvide = (guiDiplomaticTerm.Term.EmpireWhichProvides.Index == aiTermFeedbackCollection.MyEmpireIndex);

			// Star system terms are matched by GUID, Dust, manpower, empire point, luxury and
			// strategic terms by resource name, technology terms by definition name, and any other
			// term by its own name.
			if (guiDiplomaticTerm.Type == GuiDiplomaticTermType.ColonizedStarSystem)
			{
				ulong starSystemGuid = (ulong)((DiplomaticTermStarSystemExchange)guiDiplomaticTerm.Term).ColonizedStarSystemGUID;
				guiDiplomaticTerm.AIPreviewFeedbackValue = NegotiationTermsPanel.GetValueFrom(starSystems, doAIProvide, starSystemGuid);
			}
			else if ((guiDiplomaticTerm.Type == GuiDiplomaticTermType.Dust) ||
					 (guiDiplomaticTerm.Type == GuiDiplomaticTermType.EmpireManpower) ||
					 (guiDiplomaticTerm.Type == GuiDiplomaticTermType.EmpirePoint) ||
					 (guiDiplomaticTerm.Type == GuiDiplomaticTermType.Luxury) ||
					 (guiDiplomaticTerm.Type == GuiDiplomaticTermType.Strategic))
			{
				string resourceName = (string)((DiplomaticTermResourceExchange)guiDiplomaticTerm.Term).ResourceName;
				guiDiplomaticTerm.AIPreviewFeedbackValue = NegotiationTermsPanel.GetValueFrom(resources, doAIProvide, resourceName);
			}
			else if (guiDiplomaticTerm.Type == GuiDiplomaticTermType.Technology)
			{
				string technologyDefinitionName = (string)((DiplomaticTermTechnologyExchange)guiDiplomaticTerm.Term).TechnologyDefinition.Name;
				guiDiplomaticTerm.AIPreviewFeedbackValue = NegotiationTermsPanel.GetValueFrom(technologies, doAIProvide, technologyDefinitionName);
			}
			else
			{
				string termName = (string)guiDiplomaticTerm.Name;
				guiDiplomaticTerm.AIPreviewFeedbackValue = NegotiationTermsPanel.GetValueFrom(terms, doAIProvide, termName);
			}
		}
	}

	/// <summary>
	/// Returns the chosen side of the first entry whose StringValue matches, or 0 when nothing
	/// matches. Example: for an entry with provide 3 and receive -1, asking with doAIProvide false
	/// gives -1.
	/// </summary>
	private static float GetValueFrom(TermFeedback[] array, bool doAIProvide, string stringValue)
	{
		int length = array.Length;
		for (int j = 0; j < length; j++)
		{
			TermFeedback feedback = array[j];

			if (feedback.StringValue == stringValue)
			{
				return doAIProvide ? feedback.ProvideFeedback : feedback.ReceiveFeedback;
			}
		}

		return 0.0f;
	}

	/// <summary>
	/// Same lookup keyed by GUID, used for colonized star systems.
	/// </summary>
	private static float GetValueFrom(TermFeedback[] array, bool doAIProvide, ulong guid)
	{
		int length = array.Length;
		for (int j = 0; j < length; j++)
		{
			TermFeedback feedback = array[j];

			if (feedback.GuidValue == guid)
			{
				return doAIProvide ? feedback.ProvideFeedback : feedback.ReceiveFeedback;
			}
		}

		return 0.0f;
	}

	private void RefreshTermLine(AgeTransform tableItem, IGuiDiplomaticTerm guiDiplomaticTerm, int index)
	{
		// Rows without a TermLine component are left untouched.
		TermLine termLine = tableItem.GetComponent<TermLine>();
		if (termLine == null)
		{
			return;
		}

		// The row is renamed after the term. The flag passed says whether the other empire is
		// AI-controlled.
		tableItem.gameObject.name = "TermLine_" + guiDiplomaticTerm.Name;
		termLine.Bind(this.client, guiDiplomaticTerm, this.OtherGuiEmpire.Empire.IsControlledByAI);
	}

	private void RefreshTermFilter(AgeTransform tableItem, string type, int index)
	{
		TermTypeFilter termItem = tableItem.GetComponent<TermTypeFilter>();

		if (termItem != null)
		{
			// Binds the row to its category key and both empires, with this panel's gameObject
			// passed as its first argument.
			termItem.Bind(this.gameObject, type, this.TermOwnerGuiEmpire.Empire, this.OtherGuiEmpire.Empire);
		}
	}

	/// <summary>
	/// When a selected contextual term needs dynamic contexts, its dynamic choices replace the
	/// normal list. Otherwise regular terms are listed, then contextual ones. AI preview values are
	/// applied before the sort, so the rows bound afterwards get them.
	/// </summary>
	private void UpdateAvailableTerms()
	{
		this.availaibleGuiDiplomaticTerms.Clear();

		if (this.SelectedContextualTerm != null && this.SelectedContextualTerm.ContextualTermDefinition.RequiresDynamicContexts)
		{
			this.UpdateAvailableTerms_DemandDynamicTerms();
		}
		else
		{
			this.UpdateAvailableTerms_DiplomaticTerms();
			this.UpdateAvailableTerms_ContextualTerms();
		}

		// Handle AI Preview value.
		NegotiationTermsPanel.UpdateTermAIFeedback(this.availaibleGuiDiplomaticTerms, this.aiTermFeedbackCollection);
		this.availaibleGuiDiplomaticTerms.Sort(this.diplomaticTermComparer);
	}

	private void UpdateAvailableTerms_DiplomaticTerms()
	{
		DiplomaticContract diplomaticContract = this.DiplomaticContract;
		// Prerequisites and terms are checked against the first option of the contract.
		DiplomaticOption diplomaticOption = this.DiplomaticContract.Options[0];
		Empire empireWhichProposes = this.DiplomaticContract.EmpireWhichProposes;
		Empire thisEmpire = this.TermOwnerGuiEmpire.Empire;
		Empire otherEmpire = this.OtherGuiEmpire.Empire;

		foreach (ForeignAffairsConstructibleElement foreignAffairsConstructibleElement in this.TermsDatabase)
		{
			// Only DiplomaticTermDefinition entries produce terms; other constructible elements in
			// the same database are skipped.
			DiplomaticTermDefinition diplomaticTermDefinition = foreignAffairsConstructibleElement as DiplomaticTermDefinition;
			if (diplomaticTermDefinition == null)
			{
				continue;
			}

			if (diplomaticTermDefinition.Hidden)
			{
				continue;
			}

			// The category filter lets a definition through when it is unset, TermTypeFilterAll,
			// or equal to the definition's category.
			if ((string.IsNullOrEmpty(this.CurrentCategoryFilter) == false) &&
				(this.CurrentCategoryFilter != TermTypeFilterAll) &&
				((StaticString)this.CurrentCategoryFilter != diplomaticTermDefinition.Category))
			{
				continue;
			}

			// A definition is dropped only when its prerequisites fail with a Discard flag. Other
			// failures are kept and passed along with each of its terms.
			this.failureInfosCache.Clear();

			// Retrieves all information if the term is available or not.
			if (DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(diplomaticTermDefinition, diplomaticContract, diplomaticOption, empireWhichProposes, thisEmpire, otherEmpire, DepartmentOfForeignAffairs.TermPrerequisiteCheckTags, this.failureInfosCache) == false &&
				FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfosCache))
			{
				// Discard the term.
				continue;
			}

			// The definition-level failures are snapshotted because the cache is cleared for each
			// term below.
			this.secondFailureInfosCache = this.failureInfosCache.ToArray();

			// A DiplomaticTermDefinition may contains several Terms that may all be different for each Empire.
			foreach (DiplomaticTerm diplomaticTerm in diplomaticTermDefinition.GetTerms(diplomaticContract, diplomaticOption, thisEmpire, otherEmpire, false))
			{
				this.failureInfosCache.Clear();
				// With a contextual term already chosen, every regular term carries this failure
				// but is still listed.
				if (SelectedContextualTerm != null)
				{
					this.failureInfosCache.Add(new FailureInfo(FailureFlags.ContextualTermAlreadySelected));
				}
				this.failureInfosCache.AddRange(this.secondFailureInfosCache);

				// Same rule per term: only a failed CanApply whose failures hold a Discard flag
				// drops the term.
				if (diplomaticTerm.CanApply(diplomaticContract, diplomaticOption, this.failureInfosCache) == false &&
					FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfosCache))
				{
					// Discard the term.
					continue;
				}

				this.availaibleGuiDiplomaticTerms.Add(new GuiDiplomaticTerm(diplomaticTerm, this.failureInfosCache));
			}
		}
	}

	private void UpdateAvailableTerms_ContextualTerms()
	{
		// Contextual terms are listed only when Bind asked for them and the filter is unset, All,
		// or the contextual category.
		if (this.includeContextualTerms == false)
		{
			return;
		}

		if (string.IsNullOrEmpty(this.CurrentCategoryFilter) == false
			&& this.CurrentCategoryFilter != NegotiationTermsPanel.TermTypeFilterAll
			&& this.CurrentCategoryFilter != GuiContextualDiplomaticTerm.TermCategoryContextualTerm)
		{
			return;
		}

		IEnumerable<ContextualDiplomaticTermDefinition> contextualDefinitions = this.ContextualTermsDatabase.GetValues();
		foreach (ContextualDiplomaticTermDefinition contextualDefinition in contextualDefinitions)
		{
			// Subterms are not offered as entries of their own.
			if (contextualDefinition.IsSubterm)
			{
				continue;
			}

			this.failureInfosCache.Clear();
			this.availableContextsGUIDs.Clear();			

			if (this.SelectedContextualTerm != null)
			{
				this.failureInfosCache.Add(new FailureInfo(FailureFlags.ContextualTermAlreadySelected));
			}

			// A term already placed in the selected option blocks contextual terms, just as a
			// selected contextual term blocks regular ones; both are recorded as failures, not by
			// hiding the entry.
			if (this.DiplomaticContract.Options[this.DiplomaticContract.SelectedOptionIndex].Terms.Count > 0)
			{
				this.failureInfosCache.Add(new FailureInfo(FailureFlags.DiplomaticTermAlreadySelected));
			}

			// Collects the context GUIDs in which this definition applies between the two empires,
			// and may add failures. A definition with no context is not listed.
			contextualDefinition.FillAvailableContexts(
				this.TermOwnerGuiEmpire.Empire,
				this.OtherGuiEmpire.Empire,
				this.prerequisiteContext,
				this.availableContextsGUIDs,
				this.failureInfosCache);

			if (this.availableContextsGUIDs.Count <= 0)
			{
				continue;
			}

			// Snapshot of this definition's failures, restored for each context after the cache is
			// cleared.
			this.secondFailureInfosCache = this.failureInfosCache.ToArray();
			for (int j = 0; j < this.availableContextsGUIDs.Count; j++)
			{
				GameEntityGUID contextGUID = this.availableContextsGUIDs[j];
				this.failureInfosCache.Clear();

				// A context that is already active or cooling down gets a cooldown failure
				// carrying the value from GetTermCooldown.
				if (this.ContextualDiplomacyService.IsContextActive(contextualDefinition, TermOwnerGuiEmpire.Empire, OtherGuiEmpire.Empire, contextGUID) ||
					this.ContextualDiplomacyService.IsTermCoolingDown(contextualDefinition.Name, this.TermOwnerGuiEmpire.Empire, this.OtherGuiEmpire.Empire, contextGUID))
				{
					this.failureInfosCache.Add(new FailureInfo(FailureFlags.ContextualTermOnCooldown, this.ContextualDiplomacyService.GetTermCooldown(contextualDefinition, this.TermOwnerGuiEmpire.Empire, this.OtherGuiEmpire.Empire, contextGUID)));
				}

				this.failureInfosCache.AddRange(this.secondFailureInfosCache);

				// One entry per context GUID. Example: two GUIDs give two entries, each with the
				// definition's failures plus its own cooldown failure if it has one.
				this.availaibleGuiDiplomaticTerms.Add(
					new GuiContextualDiplomaticTerm(
						contextualDefinition,
						contextGUID,
						this.TermOwnerGuiEmpire.Empire,
						this.OtherGuiEmpire.Empire,
						this.failureInfosCache));
			}
		}
	}
	
	/// <summary>
	/// Lists the choices of the selected contextual term: for each choice and each of its dynamic
	/// effects that matches ApplicationMethod, every dynamic context the effect offers becomes one
	/// entry. The context entity is looked up once; when the GUID is invalid or not found, null is
	/// passed on.
	/// </summary>
	private void UpdateAvailableTerms_DemandDynamicTerms()
	{
		Gui.AssertNotNull(this.SelectedContextualTerm);
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(gameEntityRepositoryService);

		IGameEntity gameEntity = null;
		if (this.SelectedContextualTerm.ContextGUID.IsValid)
		{
			if (!gameEntityRepositoryService.TryGetValue(this.SelectedContextualTerm.ContextGUID, out gameEntity))
			{
				Gui.LogError("Could not retrieve entity #{0}", this.SelectedContextualTerm.ContextGUID);
			}
		}

		List<FailureInfo> cache = new List<FailureInfo>();

		ContextualDiplomaticTermDefinition contextualTerm = this.SelectedContextualTerm.ContextualTermDefinition;
		for (int i = 0; i < contextualTerm.Choices.Length; i++)
		{
			ContextualDiplomaticTermChoice contextualTermChoice = contextualTerm.Choices[i];
			for (int j = 0; j < contextualTermChoice.Effects.Length; j++)
			{
				ContextualDiplomaticTermDynamicEffect dynamicEffect = contextualTermChoice.Effects[j] as ContextualDiplomaticTermDynamicEffect;
				if (dynamicEffect == null || dynamicEffect.ApplicationMethod != this.ApplicationMethod)
				{
					continue;
				}

				this.availableDynamicContexts.Clear();
				// The boolean says whether the other empire is the local player's empire.
				dynamicEffect.FillAvailableDynamicContexts(this.TermOwnerGuiEmpire.Empire, this.OtherGuiEmpire.Empire, this.OtherGuiEmpire.Index == Gui.PlayerEmpire.Index, this.availableDynamicContexts);
				for (int k = 0; k < availableDynamicContexts.Count; k++)
				{
					ContextualDiplomaticTermDynamicEffectContext dynamicContext = availableDynamicContexts[k];

					cache.Clear();
					// A context already chosen in SelectedDynamicContexts is still listed, with a
					// failure attached.
					if (this.SelectedDynamicContexts.ContainsValue(dynamicContext))
					{
						cache.Add(new FailureInfo(FailureFlags.ContextualTermDynamicEffectAlreadyChosen));
					}

					GuiContextualDynamicTerm result = new GuiContextualDynamicTerm(dynamicEffect.Effects[dynamicContext.EffectIndex], dynamicEffect, TermOwnerGuiEmpire.Empire, OtherGuiEmpire.Empire, dynamicContext, gameEntity, cache);
					// The category filter is applied after the entry is built, because the
					// category is read from the built entry.
					if (string.IsNullOrEmpty(this.CurrentCategoryFilter) == false
						&& this.CurrentCategoryFilter != TermTypeFilterAll
						&& this.CurrentCategoryFilter != result.Category)
					{
						continue;
					}

					// A context whose parameter is a DiplomaticTerm is listed as a
					// GuiDiplomaticTerm built from both the term and the dynamic entry; any other
					// context is listed as the dynamic entry itself.
					DiplomaticTerm diplomaticTerm = dynamicContext.Parameter as DiplomaticTerm;
					if (diplomaticTerm != null)
					{
						this.availaibleGuiDiplomaticTerms.Add(new GuiDiplomaticTerm(diplomaticTerm, result, cache));
					}
					else
					{
						this.availaibleGuiDiplomaticTerms.Add(result);
					}
				}
			}
		}
	}

	/// <summary>
	/// Radio handler. Turning a filter on resets every other filter and makes its category current.
	/// Turning off the current filter clears the category, which lets every category through, and
	/// turning off any other filter leaves it unchanged. In every case Dirty is set so that the
	/// next Refresh rebuilds the list.
	/// </summary>
	private void OnToggleFilter(int currentSelection)
	{
		TermTypeFilter toggledFilter = this.TermFiltersTable.Children[currentSelection].GetComponent<TermTypeFilter>();
		Gui.AssertNotNull(toggledFilter);

		if (toggledFilter.Toggle.State)
		{
			for (int i = 0; i < this.TermFiltersTable.Children.Count; i++)
			{
				TermTypeFilter filter = this.TermFiltersTable.Children[i].GetComponent<TermTypeFilter>();
				if (filter != null && filter != toggledFilter)
				{
					filter.Reset();
				}
			}

			this.CurrentCategoryFilter = toggledFilter.Category;
		}
		else if (this.CurrentCategoryFilter == toggledFilter.Category)
		{
			this.CurrentCategoryFilter = string.Empty;
		}

		this.Dirty = true;
	}

	/// <summary>
	/// Resets each filter toggle, selects radio index 0 and runs the toggle handler so that the
	/// category and Dirty follow that selection.
	/// </summary>
	private void ResetFilters()
	{
		for (int i = 0; i < this.TermFiltersTable.Children.Count; i++)
		{
			TermTypeFilter filter = this.TermFiltersTable.Children[i].GetComponent<TermTypeFilter>();
			if (filter != null)
			{
				filter.Reset();
			}
		}
		
		this.CurrentCategoryFilter = NegotiationTermsPanel.TermTypeFilterAll;
		this.FiltersRadioGroup.CurrentSelection = 0;

		this.OnToggleFilter(this.FiltersRadioGroup.CurrentSelection);
	}

	/// <summary>
	/// Called when the <see cref="AITermFeedbackCollection"/> has changed.
	/// </summary>
	private void AITermFeedbackCollection_Changed(object sender, EventArgs eventArgs)
	{
		// Handle AI Preview value.
		NegotiationTermsPanel.UpdateTermAIFeedback(this.availaibleGuiDiplomaticTerms, this.aiTermFeedbackCollection);
		// Dirty schedules a full rebuild, which applies the feedback again to the new list.
		this.Dirty = true;
	}

	/// <summary>
	/// Called when the <see cref="AITermFeedbackCollection"/> has been added in the repository.
	/// </summary>
	private void AITermFeedbackCollection_Added(object sender, EventArgs eventArgs)
	{
		// Looks up the collection for this contract's initiator and receiver pair and returns if
		// it is still absent, keeping the Added subscription.
		if (!this.aiTermFeedbackRepository.TryGetAITermFeedbacks(this.DiplomaticContract.EmpireWhichInitiated.Index, this.DiplomaticContract.EmpireWhichReceives.Index, out this.aiTermFeedbackCollection))
		{
			return;
		}

		// Once found, the panel moves from the repository event to the collection's Changed event,
		// and the repository field is cleared so that Unbind does not unsubscribe again.
		this.aiTermFeedbackRepository.AITermFeedbackCollectionAdded -= this.aiTermFeedbackCollectionAdded;
		this.aiTermFeedbackRepository = null;

		this.aiTermFeedbackCollection.Changed += this.aiTermFeedbackCollectionChanged;

		// Handle AI Preview value.
		NegotiationTermsPanel.UpdateTermAIFeedback(this.availaibleGuiDiplomaticTerms, this.aiTermFeedbackCollection);
		this.Dirty = true;
	}


	#endregion

	#region DiplomaticTermComparer

	/// <summary>
	/// Orders terms by category using the GuiSorter entry named DiplomaticTerm_Category, then by
	/// Priority within a category; without that entry it compares titles.
	/// </summary>
	public class DiplomaticTermComparer : IComparer<IGuiDiplomaticTerm>
	{
		#region Fields

		private readonly GuiSorter categoryGuiSortingElement;

		#endregion

		#region Constructor

		public DiplomaticTermComparer()
		{
			IDatabase<GuiSorter> guiSorterDatabase = Databases.GetDatabase<GuiSorter>(true);
			// The entry may be absent, and Compare checks for null on every call.
			this.categoryGuiSortingElement = guiSorterDatabase.GetValue("DiplomaticTerm_Category", null);
		}

		#endregion

		#region IComparer<GuiDiplomaticTerm> implementation

		public int Compare(IGuiDiplomaticTerm x, IGuiDiplomaticTerm y)
		{
			Gui.AssertNotNull(x);
			Gui.AssertNotNull(y);

			if (this.categoryGuiSortingElement == null)
			{
				return x.Title.CompareTo(y.Title);
			}

			int result = this.categoryGuiSortingElement.Compare(x.Category, y.Category);
			return result == 0 ? x.Priority.CompareTo(y.Priority) : result;
		}

		#endregion
	}

	#endregion
}
