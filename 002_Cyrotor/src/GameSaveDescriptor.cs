/*
 * Holds the metadata describing one game save and exposes display strings derived from it.
 * Attributes and elements are written through the ISerializable pair of methods. Each call passes
 * the current value and assigns back what the serializer returns. The XmlIgnore properties are
 * computed on demand from Title, Turn, EnableModdingTools and the session descriptor, using the
 * localizer, the GUI faction provider and the Steam service. Source and SourceFileName are
 * XmlIgnore and absent from both serializer methods, so they are never persisted by this class.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Steam;

public class GameSaveDescriptor : ISerializable
{
    public enum SaveType
    {
        Default,
        AutoSave,
        QuickSave
    }

    public bool Closed { get; set; }

    public SaveType Type { get; set; }

    public DateTime DateTime { get; set; }

    public uint Content
    {
        get
        {
            // Reads the "sbs" lobby entry as a uint, yielding 0 when the session descriptor has no
            // such entry.
            return this.GameSaveSessionDescriptor.GetLobbyData<uint>("sbs", 0u);
        }
    }

    public bool IsOnCloud { get; set; }

    public bool EnableModdingTools { get; set; }

    public SessionSaveDescriptor GameSaveSessionDescriptor { get; set; }

    public Guid GUID { get; set; }

    public int Reloads { get; set; }

    [XmlElement("RuntimeModule")]
    public string[] RuntimeModules { get; set; }

    [XmlIgnore]
    public byte[] Source { get; set; }

    [XmlIgnore]
    public string SourceFileName { get; set; }

    public string Title { get; set; }

    public int Turn { get; set; }

    public Cyrotor.Unity.Framework.Version Version { get; set; }

    [XmlIgnore]
    public int TurnPlusOne
    {
        get
        {
            // Turn offset by one, e.g. a stored Turn of 0 reads as 1.
            return Turn + 1;
        }
    }

    [XmlIgnore]
    public string TitleWithTurn
    {
        get
        {
            // Only the two placeholder titles get the formatted form, e.g. Title
            // "%AutoSaveFileName" with Turn 11 fills "%SaveFileFormat" with the localized name and
            // 12. Any other title is returned unchanged.
            if (this.Title == "%AutoSaveFileName" || this.Title == "%QuickSaveFileName")
            {
                return string.Format(AgeLocalizer.Instance.LocalizeString("%SaveFileFormat"), AgeLocalizer.Instance.LocalizeString(this.Title), this.Turn + 1);
            }
            return this.Title;
        }
    }

    [XmlIgnore]
    public string LocalizedTitle
    {
        get
        {
            string text;
            if (this.Title == "%AutoSaveFileName" || this.Title == "%QuickSaveFileName")
            {
                text = Gui.Localize(this.Title);
            }
            else
            {
                text = this.Title;
            }
            // A save made with modding tools gets a coloured tag appended. It is red when the
            // current preferences have modding tools switched off and gray when they are on.
            if (this.EnableModdingTools)
            {
                if (!global::Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
                {
                    text += " [red]";
                }
                else
                {
                    text += " [gray]";
                }
                text += "[MODDING TOOLS]#REVERT#";
            }
            return text;
        }
    }

    [XmlIgnore]
    public string SessionMode
    {
        get
        {
            // The localization key is built from the enum name, e.g. Single gives
            // "%SessionModeSingle".
            if (this.GameSaveSessionDescriptor != null)
            {
                return Gui.Localize("%SessionMode" + this.GameSaveSessionDescriptor.SessionMode.ToString());
            }
            return Gui.Localize("%SessionModeUnknown");
        }
    }

    [XmlIgnore]
    public string FactionName
    {
        get
        {
            LobbySlot.Descriptor descriptor = null;
            // In Single mode the faction comes from slot 0. Otherwise it comes from the slot
            // reserved for the local Steam ID.
            if (this.GameSaveSessionDescriptor.SessionMode == global::SessionMode.Single)
            {
                descriptor = this.GameSaveSessionDescriptor.GetLobbySlotDescriptor(0);
            }
            else
            {
                int lobbySlotCount = this.GameSaveSessionDescriptor.GetLobbySlotCount();
                // Stays 0 when Steam is not running, which skips the slot search. Descriptor then
                // stays null and the property returns an empty string.
                ulong localSteamId = 0UL;
                ISteamService steamService = Cyrotor.Unity.Framework.Services.GetService<ISteamService>();
                if (steamService.IsSteamRunning)
                {
                    localSteamId = (ulong)steamService.SteamUser.SteamID;
                }
                if (localSteamId > 0UL)
                {
                    // The first slot reserved for the local Steam ID wins.
                    for (int i = 0; i < lobbySlotCount; i++)
                    {
                        LobbySlot.Descriptor lobbySlotDescriptor = this.GameSaveSessionDescriptor.GetLobbySlotDescriptor(i);
                        if (lobbySlotDescriptor.ReservedSteamID == localSteamId)
                        {
                            descriptor = lobbySlotDescriptor;
                            break;
                        }
                    }
                }
            }
            // Fallback chain: the GUI faction title, then the name extracted from the faction
            // description, then the localized title of the faction name, then the unknown-empire
            // text.
            if (descriptor != null)
            {
                GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(descriptor.FactionName, true);
                if (guiFaction != null)
                {
                    return guiFaction.Title;
                }
                if (!string.IsNullOrEmpty(descriptor.FactionDescription))
                {
                    return Faction.ExtractLocalizedName(descriptor.FactionDescription);
                }
                string result = string.Empty;
                if (Gui.TryLocalize(Gui.GetTitle(descriptor.FactionName), out result))
                {
                    return result;
                }
                return Gui.Localize("%EmpireUnknownTitle");
            }
            return string.Empty;
        }
    }

    public GameSaveDescriptor()
    {
        // Created up front so Content, SessionMode and FactionName have a descriptor to read on a
        // fresh instance.
        this.GameSaveSessionDescriptor = new SessionSaveDescriptor();
        this.Source = null;
        this.SourceFileName = string.Empty;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Only the flags travel as attributes; every other persisted value is an element.
        this.Closed = serializer.SerializeAttribute<bool>("Closed", this.Closed);
        this.Type = serializer.SerializeAttribute<SaveType>("SaveType", this.Type);
        this.IsOnCloud = serializer.SerializeAttribute<bool>("IsOnCloud", this.IsOnCloud);
        this.EnableModdingTools = serializer.SerializeAttribute<bool>("EnableModdingTools", this.EnableModdingTools);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.DateTime = serializer.SerializeElement<DateTime>("DateTime", this.DateTime);
        this.GameSaveSessionDescriptor = serializer.SerializeElement<SessionSaveDescriptor>("GameSaveSessionDescriptor", this.GameSaveSessionDescriptor);
        this.GUID = serializer.SerializeElement<Guid>("GUID", this.GUID);
        this.Reloads = serializer.SerializeElement<int>("Reloads", this.Reloads);
        // The string overload here takes and returns the whole RuntimeModules array.
        this.RuntimeModules = serializer.SerializeElement<string>("RuntimeModules", this.RuntimeModules);
        this.Title = serializer.SerializeElement<string>("Title", this.Title);
        this.Turn = serializer.SerializeElement<int>("Turn", this.Turn);
        this.Version = serializer.SerializeElement<Cyrotor.Unity.Framework.Version>("Version", this.Version);
    }
}
