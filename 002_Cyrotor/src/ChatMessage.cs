/*
 * Holds one chat line together with its JSON form for the lobby. Only the text, the option flags
 * and the sender and recipient ids (as numbers) are serialized. Name, colour and time are filled
 * in on reception. Serialize and Populate are inverses: each slash is swapped for a marker on the
 * way out and restored on the way in.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Newtonsoft.Json;

public class ChatMessage
{
	public ChatMessage()
	{
	}

	public ChatMessage(string message)
		: this(null, null, message, ChatMessageOption.None)
	{
	}

	public ChatMessage(string message, ChatMessageOption option)
		: this(null, null, message, option)
	{
	}

	public ChatMessage(SteamID from, SteamID to, string text, ChatMessageOption option = ChatMessageOption.None)
	{
		this.From = from;
		this.To = to;
		this.Text = text;
		this.Option = option;
	}

	[JsonIgnore]
	public SteamID From { get; set; }
	[JsonIgnore]
	public SteamID To { get; set; }

	[JsonIgnore]
	public string PlayerName { get; set; }
	[JsonIgnore]
	public int PlayerColorIndex { get; set; }
	[JsonIgnore]
	public float Time { get; set; }

	[JsonProperty("Message")]
	public string Text { get; set; }

	[JsonProperty("Option")]
	public ChatMessageOption Option { get; set; }

	[JsonProperty("From")]
	private ulong JsonSerializableFrom
	{
		get
		{
			// A null id is written as 0. The setter always builds a new SteamID, so a populated
			// message never has a null From or To.
			return this.From != null ? (ulong)this.From : 0;
		}
		set
		{
			this.From = new SteamID(value);
		}
	}
	[JsonProperty("To")]
	private ulong JsonSerializableTo
	{
		get
		{
			return this.To != null ? (ulong)this.To : 0;
		}
		set
		{
			this.To = new SteamID(value);
		}
	}

	public string Serialize()
	{
		var str = JsonConvert.SerializeObject(this);

		// Every slash in the JSON, including those in the text, becomes "#SLASH#"; Populate turns
		// the marker back into a slash before parsing.
		return str.Replace("/", "#SLASH#");
	}
	public void Populate(string json)
	{
		JsonConvert.PopulateObject(json.Replace("#SLASH#", "/"), this);
	}
}
