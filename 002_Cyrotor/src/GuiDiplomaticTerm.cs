/*
 * Wraps a diplomatic term so that negotiation panels can show, sort and size it. The term's
 * category decides which gui element supplies its title, image, colour and tooltip. Treaties use
 * the term's own element, resource exchanges the resource's element, technology exchanges the
 * technology's element, and star-system exchanges the colonized system's localized name. Those
 * elements are looked up lazily and cached in private fields on first use. The constructors fix
 * the term, classify it once into the type that CompareTo sorts by, resolve the entity repository
 * used for star-system titles, and format any failure infos.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiDiplomaticTerm : GuiWrapper, IComparable<IGuiDiplomaticTerm>, IComparable, IPoliticalImpactProvider, IAlignmentProvider, IGuiDiplomaticTerm
{
    public static readonly string TermCategoryTreaty = "CategoryTreaty";

    public static readonly string TermCategoryResource = "CategoryResource";

    public static readonly string TermCategoryTechnology = "CategoryTechnology";

    public static readonly string TermCategoryStarSystem = "CategoryStarSystem";

    /// <summary>
    /// Resolved in the constructors; Title uses it to find the colonized star system of a
    /// star-system exchange.
    /// </summary>
    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Lazy caches for the gui elements. Each is filled on the first read of its matching private
    /// property and stays null when the term has no such element.
    /// </summary>
    private DiplomaticTermGuiElement termGuiElement;

    private ExtendedGuiElement resourceGuiElement;

    private TechnologyGuiElement2 technologyGuiElement;

    public DiplomaticTerm Term
    {
        get;
        private set;
    }

    public GuiContextualDynamicTerm AssociateGuiContextualDynamicTerm
    {
        get;
        set;
    }

    /// <summary>
    /// Computed once at construction by GetTermType; it is the primary sort key in CompareTo.
    /// </summary>
    public GuiDiplomaticTermType Type
    {
        get;
        private set;
    }

    /// <summary>
    /// Tries the categories in order. Any category whose element or entity cannot be found ends in
    /// red "Missing GuiElement" text naming the term definition.
    /// </summary>
    public override string Title
    {
        get
        {
            if (Category == TermCategoryTreaty && TermGuiElement != null)
            {
                // The type comparison is exact, so only DiplomaticTermProposal itself matches, not
                // subclasses. The chosen empire's leader name is then inserted into the title
                // format.
                if (TermGuiElement.ConcatenateEmpire && Term.GetType() == typeof(DiplomaticTermProposal))
                {
                    Empire chosenEmpire = ((DiplomaticTermProposal)Term).ChosenEmpire;
                    GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(chosenEmpire);
                    return Gui.Localize(TermGuiElement.Title, guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
                }
                return Gui.Localize(TermGuiElement.Title);
            }
            if (Category == TermCategoryResource && ResourceGuiElement != null)
            {
                return Gui.Localize(ResourceGuiElement.Title);
            }
            if (Category == TermCategoryTechnology && TechnologyGuiElement != null)
            {
                return Gui.Localize(TechnologyGuiElement.Title);
            }
            if (Category == TermCategoryStarSystem)
            {
                if (Term is DiplomaticTermStarSystemExchange diplomaticTermStarSystemExchange)
                {
                    // If the lookup fails, the out value is not a ColonizedStarSystem, so the code
                    // drops through to the missing-element text.
                    gameEntityRepositoryService.TryGetValue(diplomaticTermStarSystemExchange.ColonizedStarSystemGUID, out var value);
                    if (value is ColonizedStarSystem colonizedStarSystem)
                    {
                        return colonizedStarSystem.LocalizedName;
                    }
                }
            }
            return Gui.ColorizeText("Missing GuiElement (" + (string)Term.Definition.Name + ")", Color.red);
        }
    }

    public override string Description
    {
        get
        {
            if (TermGuiElement != null)
            {
                return Gui.Localize(TermGuiElement.Description);
            }
            return Gui.ColorizeText("Missing GuiElement (" + (string)Term.Definition.Name + ")", Color.red);
        }
    }

    public override string Category
    {
        get
        {
            return (string)Term.Definition.Category;
        }
    }

    public DiplomaticTerm.ApplicationMethod ApplicationMethod
    {
        get
        {
            return Term.Definition.ApplicationMethod;
        }
    }

    /// <summary>
    /// Only resource terms are quantified. ToString and the other-empire stock and maximum values
    /// branch on this.
    /// </summary>
    public bool IsQuantified
    {
        get
        {
            return Category == TermCategoryResource;
        }
    }

    /// <summary>
    /// Exchanged resource amount rounded down, e.g. 12.7 shows as 12; any term that is not a
    /// resource exchange gives 0.
    /// </summary>
    public float Amount
    {
        get
        {
            if (Term is DiplomaticTermResourceExchange)
            {
                DiplomaticTermResourceExchange diplomaticTermResourceExchange = Term as DiplomaticTermResourceExchange;
                return Mathf.Floor(diplomaticTermResourceExchange.Amount);
            }
            return 0f;
        }
    }

    /// <summary>
    /// Floor of the providing empire's stock of the traded resource, read from that empire's
    /// treasury. A failed lookup logs a warning and gives 0, as does a term outside the resource
    /// category.
    /// </summary>
    public float ResourceStockValue
    {
        get
        {
            if (Category == TermCategoryResource)
            {
                DiplomaticTermResourceExchange diplomaticTermResourceExchange = Term as DiplomaticTermResourceExchange;
                DepartmentOfTheTreasury departmentOfTheTreasury = Term.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
                float value;
                if (!departmentOfTheTreasury.TryGetResourceStockValue(Term.EmpireWhichProvides.SimulationObject, diplomaticTermResourceExchange.ResourceName, out value, true))
                {
                    Diagnostics.LogWarning("Could not get the available quantity of the resource {0}.", diplomaticTermResourceExchange.ResourceName);
                    return 0f;
                }
                return Mathf.Floor(value);
            }
            Diagnostics.LogWarning("Called StockValue on a term that doesn't have any quantity.");
            return 0f;
        }
    }

    /// <summary>
    /// Same rules as ResourceStockValue, but reads the receiving empire's stock.
    /// </summary>
    public float OtherEmpireResourceStockValue
    {
        get
        {
            if (IsQuantified)
            {
                DiplomaticTermResourceExchange diplomaticTermResourceExchange = Term as DiplomaticTermResourceExchange;
                DepartmentOfTheTreasury departmentOfTheTreasury = Term.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
                float value;
                if (!departmentOfTheTreasury.TryGetResourceStockValue(Term.EmpireWhichReceives.SimulationObject, diplomaticTermResourceExchange.ResourceName, out value, true))
                {
                    Diagnostics.LogWarning("Could not get the available quantity of the resource {0}.", diplomaticTermResourceExchange.ResourceName);
                    return 0f;
                }
                return Mathf.Floor(value);
            }
            Diagnostics.LogWarning("Called StockValue on a term that doesn't have any quantity.");
            return 0f;
        }
    }

    /// <summary>
    /// Receiving empire's storage maximum for the resource, not rounded. When the treasury reports
    /// no maximum, or the term is not quantified, it falls back to float.MaxValue, so comparisons
    /// against it place no cap.
    /// </summary>
    public float OtherEmpireResourceMaxValue
    {
        get
        {
            if (IsQuantified)
            {
                DiplomaticTermResourceExchange diplomaticTermResourceExchange = Term as DiplomaticTermResourceExchange;
                DepartmentOfTheTreasury departmentOfTheTreasury = Term.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
                if (!departmentOfTheTreasury.TryGetResourceMaximumValue(Term.EmpireWhichReceives.SimulationObject, diplomaticTermResourceExchange.ResourceName, out var value, true))
                {
                    value = float.MaxValue;
                }
                return value;
            }
            Diagnostics.LogWarning("Called MaxValue on a term that doesn't have any quantity.");
            return float.MaxValue;
        }
    }

    /// <summary>
    /// Empire-point cost charged to the proposing empire, as computed by the foreign-affairs
    /// department.
    /// </summary>
    public float EmpirePointCost
    {
        get
        {
            return DepartmentOfForeignAffairs.GetEmpirePointCost(Term, Term.EmpireWhichProposes);
        }
    }

    public int Cooldown
    {
        get
        {
            return -1;
        }
    }

    public float AIPreviewFeedbackValue
    {
        get;
        set;
    }

    public override Color Color
    {
        get
        {
            if (Category == TermCategoryResource && ResourceGuiElement != null)
            {
                return ResourceGuiElement.Color;
            }
            return Color.white;
        }
    }

    /// <summary>
    /// Checks the elements in a fixed order: resource, then technology, then term. A term with a
    /// resource element therefore always gets the tradable-resource tooltip. Each check may trigger
    /// that element's lazy lookup.
    /// </summary>
    public override string TooltipClass
    {
        get
        {
            if (ResourceGuiElement != null)
            {
                return "TradableResource";
            }
            if (TechnologyGuiElement != null)
            {
                return "TradableTechnology";
            }
            if (TermGuiElement != null)
            {
                return "DiplomaticTerm";
            }
            return "Advanced";
        }
    }

    /// <summary>
    /// Resource and technology exchanges point the tooltip at the shared wrapper of the traded
    /// resource or technology; other terms use this wrapper itself.
    /// </summary>
    public object TooltipTarget
    {
        get
        {
            if (Term is DiplomaticTermResourceExchange)
            {
                return Gui.GuiWrapperProviderService.GetGuiResource(((DiplomaticTermResourceExchange)Term).ResourceName);
            }
            if (Term is DiplomaticTermTechnologyExchange)
            {
                return Gui.GuiWrapperProviderService.GetGuiTechnology2(((DiplomaticTermTechnologyExchange)Term).TechnologyDefinition.Name, true);
            }
            return this;
        }
    }

    public object TooltipContext
    {
        get
        {
            return Term.EmpireWhichProposes;
        }
    }

    /// <summary>
    /// Terms without a gui element get int.MaxValue, the largest possible priority value.
    /// </summary>
    public int Priority
    {
        get
        {
            if (TermGuiElement != null)
            {
                return TermGuiElement.Priority;
            }
            return int.MaxValue;
        }
    }

    /// <summary>
    /// QuoteFormat, FallbackQuoteFormat and GenericFormatName share one fallback: red
    /// missing-element text naming the term.
    /// </summary>
    public string QuoteFormat
    {
        get
        {
            if (TermGuiElement != null)
            {
                return TermGuiElement.QuoteFormat;
            }
            return Gui.ColorizeText("Missing GuiElement (" + (string)Term.Definition.Name + ")", Color.red);
        }
    }

    public string FallbackQuoteFormat
    {
        get
        {
            if (TermGuiElement != null)
            {
                return TermGuiElement.FallbackQuoteFormat;
            }
            return Gui.ColorizeText("Missing GuiElement (" + (string)Term.Definition.Name + ")", Color.red);
        }
    }

    public string GenericFormatName
    {
        get
        {
            if (TermGuiElement != null)
            {
                return TermGuiElement.GenericFormatName;
            }
            return Gui.ColorizeText("Missing GuiElement (" + (string)Term.Definition.Name + ")", Color.red);
        }
    }

    public StaticString ImpactedPoliticsName
    {
        get
        {
            return Term.Definition.AssociatedPoliticsName;
        }
    }

    public DiplomaticTermAlignment Alignment
    {
        get
        {
            return Term.Definition.Alignment;
        }
    }

    public bool Hidden
    {
        get
        {
            return Term.Definition.Hidden;
        }
    }

    public string FailureInfos
    {
        get;
        private set;
    }

    /// <summary>
    /// Looked up by term definition name. The cast yields null when the element exists but is not a
    /// DiplomaticTermGuiElement, and a null result is looked up again on the next read.
    /// </summary>
    private DiplomaticTermGuiElement TermGuiElement
    {
        get
        {
            if (termGuiElement == null)
            {
                termGuiElement = Gui.GetExtendedGuiElement(Term.Definition.Name) as DiplomaticTermGuiElement;
            }
            return termGuiElement;
        }
    }

    /// <summary>
    /// Only resource exchanges get an element, keyed by resource name.
    /// </summary>
    private ExtendedGuiElement ResourceGuiElement
    {
        get
        {
            if (resourceGuiElement == null && Term is DiplomaticTermResourceExchange diplomaticTermResourceExchange)
            {
                resourceGuiElement = Gui.GetExtendedGuiElement(diplomaticTermResourceExchange.ResourceName);
            }
            return resourceGuiElement;
        }
    }

    /// <summary>
    /// Technology elements come from the plain gui element lookup, keyed by the technology
    /// definition name.
    /// </summary>
    private TechnologyGuiElement2 TechnologyGuiElement
    {
        get
        {
            if (technologyGuiElement == null && Term is DiplomaticTermTechnologyExchange diplomaticTermTechnologyExchange)
            {
                technologyGuiElement = (Gui.GetGuiElement(diplomaticTermTechnologyExchange.TechnologyDefinition.Name) as TechnologyGuiElement2);
            }
            return technologyGuiElement;
        }
    }

    /// <summary>
    /// Type must be set after Term, because GetTermType reads the term's category and definition.
    /// The repository service is asserted present because star-system titles depend on it.
    /// </summary>
    public GuiDiplomaticTerm(DiplomaticTerm diplomaticTerm, List<FailureInfo> failureInfos = null) : base((string)diplomaticTerm.Definition.Name)
    {
        Term = diplomaticTerm;
        Type = GetTermType();
        gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        FailureInfos = Gui.FormatFailureInfos(failureInfos);
    }

    /// <summary>
    /// Same as the first constructor, and also links the contextual dynamic term.
    /// </summary>
    public GuiDiplomaticTerm(DiplomaticTerm diplomaticTerm, GuiContextualDynamicTerm associateGuiContextuelDynamicTerm, List<FailureInfo> failureInfos = null) : base((string)diplomaticTerm.Definition.Name)
    {
        Term = diplomaticTerm;
        Type = GetTermType();
        AssociateGuiContextualDynamicTerm = associateGuiContextuelDynamicTerm;
        gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        FailureInfos = Gui.FormatFailureInfos(failureInfos);
    }

    /// <summary>
    /// Treaties and resources use their element's texture. Technology and star-system terms use
    /// fixed category textures whether or not an element exists. Any other case has no image.
    /// </summary>
    public override Texture2D GetImage(StaticString size)
    {
        if (Category == TermCategoryTreaty && TermGuiElement != null)
        {
            return Gui.GetTexture(TermGuiElement, size);
        }
        if (Category == TermCategoryResource && ResourceGuiElement != null)
        {
            return Gui.GetTexture(ResourceGuiElement, size);
        }
        if (Category == TermCategoryTechnology)
        {
            return Gui.GetTexture("CategoryTechnology", size);
        }
        if (Category == TermCategoryStarSystem)
        {
            return Gui.GetTexture("CategoryStarSystemImprovement", size);
        }
        return null;
    }

    /// <summary>
    /// Orders by term type first, then by wrapper name. For example, two Dust terms sort by name,
    /// while a Dust term and a Technology term sort by their enum order.
    /// </summary>
    public int CompareTo(IGuiDiplomaticTerm other)
    {
        if (Type != other.Type)
        {
            return Type.CompareTo(other.Type);
        }
        return Name.CompareTo(other.Name);
    }

    /// <summary>
    /// The cast throws for a non-null object that is not an IGuiDiplomaticTerm.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((IGuiDiplomaticTerm)obj);
    }

    public override string ToString()
    {
        string text = AgeLocalizer.Instance.LocalizeString(Title, null);
        if (IsQuantified)
        {
            text = text + " (" + Amount.ToString() + ")";
        }
        return Description;
    }

    /// <summary>
    /// Classifies by category, then by concrete term type. Treaties split on whether the term sets
    /// a relation state and whether it is proposed by negotiation. Resources split into dust,
    /// empire points and manpower by name, then into strategic or luxury by their resource database
    /// entry. Anything unmatched logs a warning and is Unknown.
    /// </summary>
    private GuiDiplomaticTermType GetTermType()
    {
        if (Category == TermCategoryTreaty)
        {
            if (Term is DiplomaticTermDiplomaticRelationState)
            {
                if (Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Negotiation)
                {
                    return GuiDiplomaticTermType.RelationStateNegotiationTreaty;
                }
                return GuiDiplomaticTermType.RelationStateDeclarationTreaty;
            }
            if (Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Negotiation)
            {
                return GuiDiplomaticTermType.StandardNegotiationTreaty;
            }
            return GuiDiplomaticTermType.StandardDeclarationTreaty;
        }
        if (Category == TermCategoryResource)
        {
            if (Term is DiplomaticTermResourceExchange diplomaticTermResourceExchange)
            {
                // The named empire resources are checked before the database, so they never fall
                // into strategic or luxury.
                if (diplomaticTermResourceExchange.ResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
                {
                    return GuiDiplomaticTermType.Dust;
                }
                if (diplomaticTermResourceExchange.ResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
                {
                    return GuiDiplomaticTermType.EmpirePoint;
                }
                if (diplomaticTermResourceExchange.ResourceName == DepartmentOfTheTreasury.Resources.EmpireManpower)
                {
                    return GuiDiplomaticTermType.EmpireManpower;
                }
                // A resource found in the database with a type other than strategic or luxury
                // falls through to Unknown.
                if (Databases.GetDatabase<ResourceDefinition>(false).TryGetValue(diplomaticTermResourceExchange.ResourceName, out var value))
                {
                    if (value.ResourceType == ResourceDefinition.Type.Strategic)
                    {
                        return GuiDiplomaticTermType.Strategic;
                    }
                    if (value.ResourceType == ResourceDefinition.Type.Luxury)
                    {
                        return GuiDiplomaticTermType.Luxury;
                    }
                }
            }
        }
        else
        {
            if (Category == TermCategoryTechnology && Term is DiplomaticTermTechnologyExchange)
            {
                return GuiDiplomaticTermType.Technology;
            }
            if (Term.Definition.Category == (StaticString)TermCategoryStarSystem && Term is DiplomaticTermStarSystemExchange)
            {
                return GuiDiplomaticTermType.ColonizedStarSystem;
            }
        }
        Gui.LogWarning("The Diplomatic term {0} of category {1} has an unknown type.", Term.Definition.Name, Term.Definition.Category);
        return GuiDiplomaticTermType.Unknown;
    }
}
