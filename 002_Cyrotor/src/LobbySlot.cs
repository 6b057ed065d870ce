/*
 * Holds the state of one lobby seat: who fills it (a human by Steam ID, or AI), its faction,
 * color, team, lock, ready and eliminated flags, and ship skins. The slot is copied three ways.
 * Pack and Unpack write and read one fixed binary field order. UpdateFrom copies every field from
 * another slot. The nested Descriptor keeps a smaller set for attribute serialization, with a
 * version gate on its newest field. Username works out a display name from the custom name, the
 * Steam persona or a localized AI label.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Serialization;
using System;
using System.IO;

using Newtonsoft.Json;
using Cyrotor.Unity.Session;

public class LobbySlot 
{
	#region Enums and Constants 

	/// <summary>
	/// Pack writes this as an int and Unpack casts it back, so member order is part of the binary
	/// format (Human is 0, AI is 1).
	/// </summary>
	public enum AssignationType
	{
		Human,
		AI
	}

	public delegate void ChangeEventHandler(LobbySlot sender);

	public static readonly StaticString RegistryPathPrefix = "GameSettings/Competitors";

	public static readonly StaticString CustomUsernameSuffix = "/CustomUsername";

	#endregion

	#region Variables

	/// <summary>
	/// Backing store for the explicit lock only; the IsLocked getter also ORs in IsEliminated.
	/// </summary>
	bool isLocked;

	#endregion

	#region Constructors

	/// <summary>
	/// Index and TeamIndex start at -1 here, unlike the indexed constructor, which gives both the
	/// slot's index.
	/// </summary>
	public LobbySlot()
	{
		Index = -1;
		TeamIndex = -1;
		Assignation = LobbySlot.AssignationType.AI;
		SteamIDMember = SteamID.Zero;
		ReservedSteamIDMember = SteamID.Zero;
	}

	/// <summary>
	/// Each slot starts on its own team, equal to its index: slot 3 starts on team 3.
	/// </summary>
	public LobbySlot(int index)
	{
		Index = index;
		Assignation = LobbySlot.AssignationType.AI;
		SteamIDMember = SteamID.Zero;
		ReservedSteamIDMember = SteamID.Zero;
		TeamIndex = index;
	}

	/// <summary>
	/// Chains to the indexed constructor first, so the assignation and Steam ID defaults are
	/// already set before the faction and color are applied.
	/// </summary>
	public LobbySlot(int index, StaticString factionName, int colorIndex) 
		: this(index)
	{
		FactionName = factionName;
		ColorIndex = colorIndex;
		TeamIndex = index;
	}

	/// <summary>
	/// Chains through the faction and color constructor, so all the indexed defaults apply before
	/// the three descriptions are stored.
	/// </summary>
	public LobbySlot(int index, StaticString factionName, string factionDesc, string factionLocDesc, string populationDesc, int colorIndex)
		: this(index, factionName, colorIndex)
	{
		FactionDescription = factionDesc;
		FactionLocalizedDescription = factionLocDesc;
		PopulationDescription = populationDesc;
	}

	#endregion

	#region Properties

	public int Index { get; private set; }

	public LobbySlot.AssignationType Assignation { get; set; }

	public SteamID SteamIDMember { get; set; }

	public SteamID ReservedSteamIDMember { get; set; }

	public StaticString FactionName { get; set; }

	/// <summary>
	/// A plain string view of FactionName made through StaticString casts; setting it replaces
	/// FactionName.
	/// </summary>
	public string SerializableFactionName {
		get { return (string)this.FactionName; }
		set { this.FactionName = (StaticString)value; }
	}

	public string FactionDescription { get; set; }

	public string FactionLocalizedDescription { get; set; }

	public string PopulationDescription { get; set; }

	public int ColorIndex { get; set; }

	/// <summary>
	/// An eliminated slot always reads as locked: setting false has no effect while IsEliminated is
	/// true. Every copy path reads this getter, so it copies the effective lock, not the stored
	/// field.
	/// </summary>
	public bool IsLocked {
		get { return this.isLocked || this.IsEliminated; }
		set { this.isLocked = value; }
	}

	public int TeamIndex { get; set; }

	public bool IsReady { get; set; }

	public double OvertimeGameTimer { get; set; }

	public string FactionShipsCustomSkin { get; set; }

	public string HeroShipsCustomSkin { get; set; }

	public string CustomUsername { get; set; }

	public bool IsEliminated { get; set; }

	/// <summary>
	/// Order for humans: a non-empty custom name, then the Steam persona of SteamIDMember if Steam
	/// is running, then a fixed literal. AI slots get a localized label. Any other enum value, such
	/// as one cast from an unpacked int, throws.
	/// </summary>
	public string Username {
		get {
			switch (this.Assignation) {
				case LobbySlot.AssignationType.Human:
					if (!string.IsNullOrEmpty(this.CustomUsername)) {
						return this.CustomUsername;
					}

					if (SteamAPI.IsSteamRunning) {
						return SteamAPI.SteamFriends.GetFriendPersonaName(this.SteamIDMember);
					}

					return "DefaultPlayerName";
				case LobbySlot.AssignationType.AI:
					return Gui.Localize("%AIPlayerName"); ;
				default:
					throw new ArgumentOutOfRangeException("AssignationType");
			}
		}
	}

	/// <summary>
	/// Gives the same answer as IsAI: every AI-assigned slot counts as free.
	/// </summary>
	public bool IsFree {
		get { return this.Assignation == LobbySlot.AssignationType.AI; }
	}

	public bool IsHuman {
		get { return this.Assignation == LobbySlot.AssignationType.Human; }
	}

	public bool IsAI {
		get { return this.Assignation == LobbySlot.AssignationType.AI; }
	}

	/// <summary>
	/// Needs both the faction and the population description to be non-empty; the localized
	/// description is not checked.
	/// </summary>
	public bool HasCustomFaction {
		get {
			return !string.IsNullOrEmpty(this.FactionDescription) && !string.IsNullOrEmpty(this.PopulationDescription);
		}
	}

	#endregion

	/// <summary>
	/// A null provider or no matching slot falls back to asking Steam directly, without the
	/// IsSteamRunning check that Username makes. A found slot goes through Username, so its custom
	/// name or AI label wins.
	/// </summary>
	public static string FindUsername(ILobbySlotProvider slotProvider, SteamID steamId)
	{
		var slot = slotProvider != null ? slotProvider.GetBySteamID(steamId) : null;
		return (slot != null) ? slot.Username : SteamAPI.SteamFriends.GetFriendPersonaName(steamId);
	}

	#region Private Propeties

	/// <summary>
	/// Converts between SteamID and its 64-bit form. It is private, but the nested Descriptor can
	/// still reach it because nested types may use the outer type's private members.
	/// </summary>
	private ulong SerializableReservedSteamID {
		get {
			return (ulong)this.ReservedSteamIDMember;
		}
		set {
			this.ReservedSteamIDMember = new SteamID(value);
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Needs a non-null session and a valid owner ID, so an invalid owner ID never matches, even
	/// when this slot's ID is equal to it.
	/// </summary>
	public bool IsHost(Session session)
	{
		return (((session != null) && session.LobbyOwnerSteamID.IsValid) && (session.LobbyOwnerSteamID == this.SteamIDMember));
	}

	/// <summary>
	/// Json.NET serializes the public readable properties, including computed ones, so reading
	/// Username here can call into Steam or Gui.Localize.
	/// </summary>
	public string GetIndentedJsonForDebugUI()
	{ 
		var formatting = Formatting.Indented;
		var serializedText = JsonConvert.SerializeObject(this, formatting);
		return serializedText;
	}

	#region Pack & Unpack

	/// <summary>
	/// The write order here must match Unpack field for field. Null strings are written as empty,
	/// because BinaryWriter rejects null strings.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.Index);
		writer.Write((int)this.Assignation);
		writer.Write((string)this.FactionName);
		writer.Write(this.FactionDescription ?? string.Empty);
		writer.Write(this.FactionLocalizedDescription ?? string.Empty);
		writer.Write(this.PopulationDescription ?? string.Empty);
		writer.Write(this.ColorIndex);
		writer.Write(this.IsLocked);
		writer.Write(this.TeamIndex);
		writer.Write(this.IsReady);
		writer.Write(this.OvertimeGameTimer);
		writer.Write(this.FactionShipsCustomSkin ?? string.Empty);
		writer.Write(this.HeroShipsCustomSkin ?? string.Empty);
		writer.Write(this.CustomUsername ?? string.Empty);
		writer.Write((ulong)this.SteamIDMember);
		writer.Write((ulong)this.ReservedSteamIDMember);
		writer.Write(this.IsEliminated);
	}

	/// <summary>
	/// Strings come back empty rather than null, and the assignation int is cast without a range
	/// check.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.Index = reader.ReadInt32();
		this.Assignation = (LobbySlot.AssignationType)reader.ReadInt32();
		this.FactionName = (StaticString)reader.ReadString();
		this.FactionDescription = reader.ReadString();
		this.FactionLocalizedDescription = reader.ReadString();
		this.PopulationDescription = reader.ReadString();
		this.ColorIndex = reader.ReadInt32();
		this.IsLocked = reader.ReadBoolean();
		this.TeamIndex = reader.ReadInt32();
		this.IsReady = reader.ReadBoolean();
		this.OvertimeGameTimer = reader.ReadDouble();
		this.FactionShipsCustomSkin = reader.ReadString();
		this.HeroShipsCustomSkin = reader.ReadString();
		this.CustomUsername = reader.ReadString();
		this.SteamIDMember = new SteamID(reader.ReadUInt64());
		this.ReservedSteamIDMember = new SteamID(reader.ReadUInt64());
		this.IsEliminated = reader.ReadBoolean();
	}

	#endregion

	/// <summary>
	/// Copies the same fields as Pack, including Index, through its private setter. IsLocked takes
	/// the source's effective lock, so copying an eliminated slot leaves a stored lock of true.
	/// </summary>
	public void UpdateFrom(LobbySlot slot)
	{
		this.Index = slot.Index;
		this.Assignation = slot.Assignation;
		this.FactionName = slot.FactionName;
		this.FactionDescription = slot.FactionDescription;
		this.FactionLocalizedDescription = slot.FactionLocalizedDescription;
		this.PopulationDescription = slot.PopulationDescription;
		this.ColorIndex = slot.ColorIndex;
		this.IsLocked = slot.IsLocked;
		this.TeamIndex = slot.TeamIndex;
		this.IsReady = slot.IsReady;
		this.OvertimeGameTimer = slot.OvertimeGameTimer;
		this.FactionShipsCustomSkin = slot.FactionShipsCustomSkin;
		this.HeroShipsCustomSkin = slot.HeroShipsCustomSkin;
		this.CustomUsername = slot.CustomUsername;
		this.SteamIDMember = slot.SteamIDMember;
		this.ReservedSteamIDMember = slot.ReservedSteamIDMember;
		this.IsEliminated = slot.IsEliminated;
	}

	#endregion

	#region Descriptor

	/// <summary>
	/// Version 2 adds IsEliminated. Index, Assignation, SteamIDMember and IsReady are not kept, so
	/// ApplyOn leaves those untouched on the target slot.
	/// </summary>
	[SerializationVersion(2)]
	public class Descriptor : Cyrotor.Serialization.ISerializable
	{
		public ulong ReservedSteamID { get; private set; }

		public string CustomUsername { get; private set; }

		public StaticString FactionName { get; private set; }

		public string FactionDescription { get; private set; }

		public string FactionLocalizedDescription { get; private set; }

		public string PopulationDescription { get; private set; }

		public int ColorIndex { get; private set; }

		public bool IsLocked { get; private set; }

		public int TeamIndex { get; private set; }

		public double OvertimeGameTimer { get; private set; }

		public string FactionShipsCustomSkin { get; private set; }

		public string HeroShipsCustomSkin { get; private set; }

		public bool IsEliminated { get; private set; }

		public Descriptor()
		{ }

		public Descriptor(LobbySlot lobbySlot)
		{
			this.InitializeFrom(lobbySlot);
		}

		/// <summary>
		/// Reads the reserved ID through the private ulong property, and IsLocked through its
		/// getter, so the stored value includes elimination.
		/// </summary>
		public void InitializeFrom(LobbySlot lobbySlot)
		{
			this.ReservedSteamID = lobbySlot.SerializableReservedSteamID;
			this.CustomUsername = lobbySlot.CustomUsername;
			this.FactionName = lobbySlot.FactionName;
			this.FactionDescription = lobbySlot.FactionDescription;
			this.FactionLocalizedDescription = lobbySlot.FactionLocalizedDescription;
			this.PopulationDescription = lobbySlot.PopulationDescription;
			this.ColorIndex = lobbySlot.ColorIndex;
			this.IsLocked = lobbySlot.IsLocked;
			this.TeamIndex = lobbySlot.TeamIndex;
			this.OvertimeGameTimer = lobbySlot.OvertimeGameTimer;
			this.FactionShipsCustomSkin = lobbySlot.FactionShipsCustomSkin;
			this.HeroShipsCustomSkin = lobbySlot.HeroShipsCustomSkin;
			this.IsEliminated = lobbySlot.IsEliminated;
		}

		/// <summary>
		/// Sets the reserved ID through its ulong form, which builds a new SteamID; fields the
		/// descriptor does not keep stay as they were.
		/// </summary>
		public void ApplyOn(LobbySlot lobbySlot)
		{
			lobbySlot.SerializableReservedSteamID = this.ReservedSteamID;
			lobbySlot.CustomUsername = this.CustomUsername;
			lobbySlot.FactionName = this.FactionName;
			lobbySlot.FactionDescription = this.FactionDescription;
			lobbySlot.FactionLocalizedDescription = this.FactionLocalizedDescription;
			lobbySlot.PopulationDescription = this.PopulationDescription;
			lobbySlot.ColorIndex = this.ColorIndex;
			lobbySlot.IsLocked = this.IsLocked;
			lobbySlot.TeamIndex = this.TeamIndex;
			lobbySlot.OvertimeGameTimer = this.OvertimeGameTimer;
			lobbySlot.FactionShipsCustomSkin = this.FactionShipsCustomSkin;
			lobbySlot.HeroShipsCustomSkin = this.HeroShipsCustomSkin;
			lobbySlot.IsEliminated = this.IsEliminated;
		}

		/// <summary>
		/// Each call passes the property's current value and stores the serializer's return value
		/// back into it. Null or empty strings are passed as empty.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			this.CustomUsername = serializer.SerializeAttribute<string>("CustomUsername", string.IsNullOrEmpty(this.CustomUsername) ? string.Empty : this.CustomUsername);
			this.FactionDescription = serializer.SerializeAttribute<string>("FactionDescription", string.IsNullOrEmpty(this.FactionDescription) ? string.Empty : this.FactionDescription);
			this.FactionLocalizedDescription = serializer.SerializeAttribute<string>("FactionLocalizedDescription", string.IsNullOrEmpty(this.FactionLocalizedDescription) ? string.Empty : this.FactionLocalizedDescription);
			this.PopulationDescription = serializer.SerializeAttribute<string>("PopulationDescription", string.IsNullOrEmpty(this.PopulationDescription) ? string.Empty : this.PopulationDescription);
			this.FactionName = serializer.SerializeAttribute<StaticString>("FactionName", this.FactionName);
			this.ColorIndex = serializer.SerializeAttribute<int>("ColorIndex", this.ColorIndex);
			this.IsLocked = serializer.SerializeAttribute<bool>("IsLocked", this.IsLocked);
			this.ReservedSteamID = serializer.SerializeAttribute<ulong>("ReservedSteamID", this.ReservedSteamID);
			this.TeamIndex = serializer.SerializeAttribute<int>("TeamIndex", this.TeamIndex);
			this.OvertimeGameTimer = serializer.SerializeAttribute<double>("OvertimeGameTimer", this.OvertimeGameTimer);
			this.FactionShipsCustomSkin = serializer.SerializeAttribute<string>("FactionShipsCustomSkin", string.IsNullOrEmpty(this.FactionShipsCustomSkin) ? string.Empty : this.FactionShipsCustomSkin);
			this.HeroShipsCustomSkin = serializer.SerializeAttribute<string>("HeroShipsCustomSkin", string.IsNullOrEmpty(this.HeroShipsCustomSkin) ? string.Empty : this.HeroShipsCustomSkin);

			var version = versionProvider.GetVersionNumber();
			// IsEliminated is handled only at version 2 or later; below that it keeps its current
			// value, which is false on a new Descriptor.
			if (version >= 2)
			{
				this.IsEliminated = serializer.SerializeAttribute<bool>("IsEliminated", this.IsEliminated);
			}
		}

		/// <summary>
		/// Every field is carried as an attribute, so there are no child elements to handle.
		/// </summary>
		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{ }
	}

	#endregion
}
