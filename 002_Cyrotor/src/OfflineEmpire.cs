/*
 * Captures a serializable snapshot of one major empire: identity, account ID, color, faction,
 * elimination state, per-victory score and rank, and a short list of trivia records. The
 * constructor taking a MajorEmpire reads this from the live empire and builds the trivia. The
 * parameterless constructor, followed by SerializeAttributes and SerializeElements, restores the
 * same data from storage. Color is saved as an RGB hex key and the faction as a name, and both are
 * resolved and cached on first access, as are each trivia's textures and model from their stored
 * paths.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OfflineEmpire : ISerializable
{
	/// <summary>
	/// Each name plus "Trivia" is the GUI element that CreateTrivia looks up, e.g. Hero gives
	/// "HeroTrivia".
	/// </summary>
	public enum TriviaType
	{
		Politics,
		MaxLevelSystem,
		Hero,
		Exploration,
		COUNT
	}

	/// <summary>
	/// Score and zero-based rank of this empire for one victory condition; all three fields are
	/// saved as attributes, with no elements.
	/// </summary>
	public class VictoryStatus : ISerializable
	{
		public float Score;

		public int Rank;

		public bool ExAequo;

		public bool HasWon
		{
			get
			{
				// Only rank 0 counts and ExAequo is not consulted, so a shared first place still
				// reports a win.
				return 0 == Rank;
			}
		}

		/// <summary>
		/// A default instance has Rank 0, so it reports HasWon until its attributes are read.
		/// </summary>
		public VictoryStatus()
		{
		}

		public VictoryStatus(float score, int rank, bool isExAequo)
		{
			Score = score;
			Rank = rank;
			ExAequo = isExAequo;
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			Score = serializer.SerializeAttribute("Score", Score);
			Rank = serializer.SerializeAttribute("Rank", Rank);
			ExAequo = serializer.SerializeAttribute("ExAequo", ExAequo);
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}

	/// <summary>
	/// One stat shown for the empire, with display text and asset paths; the textures and model are
	/// not saved and are loaded from the paths on first access.
	/// </summary>
	public class Trivia : ISerializable
	{
		public TriviaType Type;

		public string Title;

		public string Description;

		public float Value;

		public string UnitPath;

		public string ImagePath;

		public string ModelPath;

		private Texture2D privateUnit;

		private Texture2D privateImage;

		public GameObject privateModel;

		public bool IsAnimated
		{
			get
			{
				return null != Model;
			}
		}

		public Texture2D Unit
		{
			get
			{
				// The cache is filled only when it is empty and a path exists; a lookup that
				// returns null leaves it empty, so the lookup repeats on the next read.
				if (privateUnit == null && !string.IsNullOrEmpty(UnitPath))
				{
					privateUnit = AgeManager.Instance.FindDynamicTexture(UnitPath, false, false);
				}
				return privateUnit;
			}
		}

		public Texture2D Image
		{
			get
			{
				if (privateImage == null && !string.IsNullOrEmpty(ImagePath))
				{
					privateImage = AgeManager.Instance.FindDynamicTexture(ImagePath, false, false);
				}
				return privateImage;
			}
		}

		public GameObject Model
		{
			get
			{
				if (privateModel == null && !string.IsNullOrEmpty(ModelPath))
				{
					privateModel = Resources.Load<GameObject>(ModelPath);
				}
				return privateModel;
			}
		}

		/// <summary>
		/// Type, Value and Title go in attributes; Description and the three paths are written as
		/// elements below.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			Type = serializer.SerializeAttribute("TriviaType", Type);
			Value = serializer.SerializeAttribute("Value", Value);
			Title = serializer.SerializeAttribute("Title", Title);
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			Description = serializer.SerializeElement("Description", Description);
			UnitPath = serializer.SerializeElement("UnitPath", UnitPath);
			ImagePath = serializer.SerializeElement("ImagePath", ImagePath);
			ModelPath = serializer.SerializeElement("ModelPath", ModelPath);
		}
	}

	/// <summary>
	/// Color as RRGGBB without "#", the only saved form of the color; alpha is not kept.
	/// </summary>
	private string empireColorHexaKey;

	private StaticString factionName;

	/// <summary>
	/// Parsed color cache: the MajorEmpire constructor sets it directly, and it stays empty after
	/// deserialization until Color is first read.
	/// </summary>
	private Color? privateEmpireColor;

	private GuiFaction privateGuiFaction;

	public StaticString Name
	{
		get;
		private set;
	}

	public int Index
	{
		get;
		private set;
	}

	public uint SteamAccountID
	{
		get;
		private set;
	}

	public StaticString LocalizedName
	{
		get;
		private set;
	}

	public Color Color
	{
		get
		{
			if (privateEmpireColor.HasValue)
			{
				return privateEmpireColor.Value;
			}
			Color value = default(Color);
			// The parser needs the "#" prefix. Its success flag is ignored and whatever color
			// results is cached, so parsing runs at most once, and a color rebuilt from six hex
			// digits is opaque.
			ColorUtility.TryParseHtmlString("#" + empireColorHexaKey, out value);
			privateEmpireColor = value;
			return privateEmpireColor.Value;
		}
	}

	public GuiFaction Faction
	{
		get
		{
			if (privateGuiFaction == null)
			{
				// Resolved from the saved faction name; a null result is not cached, so the lookup
				// repeats on the next read.
				privateGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(factionName, true);
			}
			return privateGuiFaction;
		}
	}

	public bool IsPlayer
	{
		get;
		private set;
	}

	public bool IsEliminated
	{
		get;
		private set;
	}

	public Dictionary<StaticString, VictoryStatus> VictoryStatusTable
	{
		get;
		private set;
	}

	public List<Trivia> Trivias
	{
		get;
		private set;
	}

	public OfflineEmpire()
	{
	}

	public OfflineEmpire(MajorEmpire empire)
	{
		Name = empire.Name;
		LocalizedName = empire.LocalizedName;
		// The cache keeps the exact color for this instance, while the hex key below is what gets
		// saved.
		privateEmpireColor = empire.Color;
		empireColorHexaKey = ColorUtility.ToHtmlStringRGB(empire.Color);
		Index = empire.Index;
		SteamAccountID = empire.Player.SteamID.AccountID;
		IsEliminated = empire.HasBeenEliminated;
		factionName = empire.Faction.Name;
		VictoryStatusTable = new Dictionary<StaticString, VictoryStatus>();
		foreach (VictoryCondition victoryCondition in empire.VictoryConditions)
		{
			// Keyed by victory definition name; a later condition with the same name replaces the
			// earlier entry.
			VictoryStatusTable[victoryCondition.Definition.Name] = new VictoryStatus(victoryCondition.Score, victoryCondition.Rank, victoryCondition.ExAequo);
		}
		CreateTrivias(empire);
		IsPlayer = Gui.PlayerEmpire.Index == empire.Index;
	}

	/// <summary>
	/// Returns false for an eliminated empire or for a victory name absent from the table;
	/// otherwise returns whether that victory's rank is 0.
	/// </summary>
	public bool HasWon(StaticString victory)
	{
		if (!IsEliminated)
		{
			VictoryStatus value = null;
			if (VictoryStatusTable.TryGetValue(victory, out value))
			{
				return value.HasWon;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds up to four trivia, in the order Politics, MaxLevelSystem, Hero, Exploration. Each of
	/// the first three is skipped when its agency or data is null; Exploration has no such check.
	/// </summary>
	private void CreateTrivias(MajorEmpire empire)
	{
		Trivias = new List<Trivia>();
		DepartmentOfDomesticAffairs domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		Gui.AssertNotNull(domesticAffairs);
		if (domesticAffairs != null)
		{
			Senate senate = domesticAffairs.Senate;
			Gui.AssertNotNull(senate);
			if (senate != null)
			{
				StaticString mostUsedPolitics = null;
				int mostUsedPoliticsCount = int.MinValue;
				foreach (KeyValuePair<StaticString, int> item in senate.PoliticsHistory)
				{
					// Strict comparison keeps the first of several equal counts in enumeration
					// order, e.g. {A:3, B:5, C:5} gives B with 5. An empty history leaves the name
					// null and the count at int.MinValue.
					if (mostUsedPoliticsCount < item.Value)
					{
						mostUsedPoliticsCount = item.Value;
						mostUsedPolitics = item.Key;
					}
				}
				PoliticsGuiElement politicsGuiElement = Gui.GetGuiElement<PoliticsGuiElement>(mostUsedPolitics);
				if (politicsGuiElement != null)
				{
					Trivia politicsTrivia = CreateTrivia(TriviaType.Politics);
					politicsTrivia.Value = mostUsedPoliticsCount;
					// The large icon replaces the medium one set by CreateTrivia, and setting a
					// model makes the trivia animated.
					politicsTrivia.ImagePath = politicsGuiElement.Icons[Gui.ImageSize.Large];
					politicsTrivia.ModelPath = politicsGuiElement.ModelPath;
					Trivias.Add(politicsTrivia);
				}
			}
		}
		DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(interior);
		if (interior != null)
		{
			int maxLevelSystemCount = interior.CountMaxLevelColonizedStarSystem();
			Trivia systemTrivia = CreateTrivia(TriviaType.MaxLevelSystem);
			systemTrivia.Value = maxLevelSystemCount;
			Trivias.Add(systemTrivia);
		}
		DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
		Gui.AssertNotNull(education);
		if (education != null)
		{
			Hero hero = education.FindMostPowerfulHero();
			Gui.AssertNotNull(hero);
			if (hero != null)
			{
				HeroGuiElement heroGuiElement = Gui.GetGuiElement<HeroGuiElement>(hero.Definition.Name);
				Trivia heroTrivia = CreateTrivia(TriviaType.Hero);
				heroTrivia.Value = hero.Level;
				heroTrivia.ImagePath = heroGuiElement.Icons[Gui.ImageSize.Large];
				heroTrivia.ModelPath = heroGuiElement.ModelPath;
				Trivias.Add(heroTrivia);
			}
		}
		Trivia explorationTrivia = CreateTrivia(TriviaType.Exploration);
		explorationTrivia.Value = empire.NumberOfCuriositiesDiscovered;
		Trivias.Add(explorationTrivia);
	}

	/// <summary>
	/// Builds a trivia from the GUI element named after the type, e.g. Exploration gives
	/// "ExplorationTrivia", copying its title, its description, its small icon as UnitPath and its
	/// medium icon as ImagePath. The caller sets Value, may override the paths and adds the trivia
	/// to the list.
	/// </summary>
	private Trivia CreateTrivia(TriviaType type)
	{
		string elementName = type.ToString();
		elementName += "Trivia";
		GuiElement guiElement = Gui.GetGuiElement(elementName);
		Gui.AssertNotNull(guiElement);
		return new Trivia
		{
			Type = type,
			Title = guiElement.Title,
			Description = guiElement.Description,
			UnitPath = guiElement.Icons[Gui.ImageSize.Small],
			ImagePath = guiElement.Icons[Gui.ImageSize.Medium]
		};
	}

	/// <summary>
	/// Color and faction caches are not saved; after reading, they resolve from the hex key and the
	/// faction name on first access.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute("Name", Name);
		Index = serializer.SerializeAttribute("Index", Index);
		SteamAccountID = serializer.SerializeAttribute("SteamAccountID", SteamAccountID);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		LocalizedName = serializer.SerializeElement("LocalizedName", LocalizedName);
		empireColorHexaKey = serializer.SerializeElement("Color", empireColorHexaKey);
		IsPlayer = serializer.SerializeElement("IsPlayer", IsPlayer);
		IsEliminated = serializer.SerializeElement("IsEliminated", IsEliminated);
		factionName = serializer.SerializeElement("Faction", factionName);
		VictoryStatusTable = serializer.SerializeElement("VictoryStatuses", VictoryStatusTable);
		Trivias = serializer.SerializeElement("Trivias", Trivias);
	}
}
