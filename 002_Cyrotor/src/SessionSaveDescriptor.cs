/*
 * Keeps a saved game's session mode, its lobby data as parallel key and value lists, and one
 * descriptor per lobby slot. InitializeFrom copies these from a live Session, the two serializer
 * methods write or read them, and the getters hand them back when a loaded game rebuilds its
 * lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// The session of a saved game: its mode, its lobby data and its lobby slots, from which the lobby
/// of a loaded game is rebuilt.
/// </summary>
public class SessionSaveDescriptor : ISerializable
{
	private List<string> lobbyDataKeys = new List<string>();

	private List<string> lobbyDataValues = new List<string>();

	private LobbySlot.Descriptor[] lobbySlotDescriptors = new LobbySlot.Descriptor[0];

	public SessionMode SessionMode { get; set; }

	/// <summary>
	/// Takes the session's mode, lobby data and lobby slots, as a save keeps them.
	/// </summary>
	public void InitializeFrom(Session session)
	{
		this.SessionMode = session.SessionMode;
		this.lobbyDataKeys = session.GetLobbyDataKeys().Select(key => (string)key).ToList();
		// Values are looked up key by key, so value i belongs to key i.
		this.lobbyDataValues = this.lobbyDataKeys.Select(key => session.GetLobbyData(key)).ToList();
		// Holds one descriptor for each slot index from 0 to session.Count - 1.
		this.lobbySlotDescriptors = Enumerable.Range(0, session.Count).Select(index => new LobbySlot.Descriptor(session[index])).ToArray();
	}

	public IEnumerable<string> GetLobbyDataKeys()
	{
		return this.lobbyDataKeys;
	}

	public TValue GetLobbyData<TValue>(StaticString key, TValue defaultValue = default(TValue))
	{
		int index = this.lobbyDataKeys.IndexOf(key);
		// Returns the default when the key is missing or its stored value is null.
		if (index < 0 || this.lobbyDataValues[index] == null)
		{
			return defaultValue;
		}

		try
		{
			// Enums are parsed from their names, and other types go through Convert.ChangeType, so
			// "3" read as int gives 3. A value that fails to convert lands in the catch and also
			// returns the default.
			return typeof(TValue).IsEnum ? (TValue)Enum.Parse(typeof(TValue), this.lobbyDataValues[index]) : (TValue)Convert.ChangeType(this.lobbyDataValues[index], typeof(TValue));
		}
		catch
		{
			return defaultValue;
		}
	}

	public int GetLobbySlotCount()
	{
		return this.lobbySlotDescriptors.Length;
	}

	public LobbySlot.Descriptor GetLobbySlotDescriptor(int index)
	{
		return this.lobbySlotDescriptors[index];
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.SessionMode = serializer.SerializeAttribute<SessionMode>("SessionMode", this.SessionMode);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Keys and values are stored as separate lists, so their order alone keeps each value
		// paired with its key.
		this.lobbyDataKeys = serializer.SerializeElement<string>("LobbyDataKeys", this.lobbyDataKeys);
		this.lobbyDataValues = serializer.SerializeElement<string>("LobbyDataValues", this.lobbyDataValues);
		this.lobbySlotDescriptors = serializer.SerializeElement<LobbySlot.Descriptor>("LobbySlots", this.lobbySlotDescriptors);
	}
}
