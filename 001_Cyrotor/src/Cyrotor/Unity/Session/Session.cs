namespace Cyrotor.Unity.Session
{
    using System;
    using System.Collections.Generic;

    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Networking;

    /// <summary>
    /// A session: its members, its lobby data and its state machine. A Single or Local session is
    /// held on this machine alone, with the local user as its host and only member; the other
    /// modes live in a Steam lobby.
    /// </summary>
    public class Session : IDisposable
    {
        private readonly Dictionary<SteamID, Dictionary<StaticString, string>> lobbyMemberData = new Dictionary<SteamID, Dictionary<StaticString, string>>();

        private bool disposed;

        public Session()
        {
            // Stays Zero when Steam is not running.
            this.SteamIDUser = SteamID.Zero;
            if (SteamAPI.IsSteamRunning)
            {
                this.SteamIDUser = SteamAPI.SteamUser.SteamID;
            }

            this.LobbyOwnerSteamID = SteamID.Zero;
            this.FiniteStateMachine = new FiniteStateMachine();
            this.LobbyDataController = new LobbyDataController(this);
            this.LobbyDataController.SetKeysToForwardToAPI(new List<StaticString>());
            this.LobbyDataController.LobbyDataChange += this.LobbyDataController_LobbyDataChange;
        }

        public event EventHandler<SessionChangeEventArgs> SessionChange;

        public event EventHandler<LobbyChatMessageEventArgs> LobbyChatMessage;

        public event EventHandler<LobbyChatUpdateEventArgs> LobbyChatUpdate;

        public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

        public event EventHandler<LobbyEnterEventArgs> LobbyEnter;

        public event EventHandler<LobbyMemberDataChangeEventArgs> LobbyMemberDataChange;

        public event EventHandler<LobbyOwnerChangeEventArgs> LobbyOwnerChange;

        /// <summary>
        /// Gets the network time of the session in seconds, shifted by TimeOffset; -1 while no time
        /// service runs.
        /// </summary>
        public static double Time
        {
            get
            {
                ITimeSynchronizationService timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
                return (timeSynchronizationService != null) ? timeSynchronizationService.Time + Session.TimeOffset : -1.0;
            }
        }

        public static double TimeOffset { get; set; }

        /// <summary>
        /// Gets or sets the member whose failure to connect is expected: the server a client has
        /// just left.
        /// </summary>
        public static SteamID IgnoreP2PSessionConnectFail { get; set; }

        public FiniteState CurrentState
        {
            get { return this.FiniteStateMachine.CurrentState; }
        }

        public bool IsHosting { get; private set; }

        public bool IsOpened { get; private set; }

        public LobbyDataController LobbyDataController { get; private set; }

        public SteamID LobbyOwnerSteamID { get; private set; }

        public SessionMode SessionMode { get; private set; }

        public SteamID SteamIDLobby { get; private set; }

        public SteamID SteamIDServer { get; set; }

        public SteamID SteamIDUser { get; private set; }

        protected FiniteStateMachine FiniteStateMachine { get; private set; }

        public static void Assert(bool condition)
        {
            Diagnostics.Assert(condition);
        }

        public static void Assert(bool condition, string format, params object[] args)
        {
            Diagnostics.Assert(condition, format, args);
        }

        public static void AssertNotNull(object objectReference)
        {
            Diagnostics.AssertNotNull(objectReference);
        }

        public static void Log(string format, params object[] args)
        {
            Diagnostics.Log(Diagnostics.Flags.Session, format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Session, format, args);
        }

        /// <summary>
        /// Opens a session of this machine as its host. A mode that needs a Steam lobby fails while
        /// Steam is not running, and the session stays closed.
        /// </summary>
        public void Open(SessionMode sessionMode, int maximumNumberOfLobbyMembers)
        {
            if (this.IsOpened)
            {
                throw new InvalidOperationException("The session is already opened.");
            }

            if (!Session.CanBeHeldHere(sessionMode))
            {
                return;
            }

            this.SessionMode = sessionMode;
            this.IsHosting = true;
            this.IsOpened = true;
            this.LobbyOwnerSteamID = this.SteamIDUser;
            this.SetLobbyData(LobbyData.SessionMode, sessionMode);
            this.OnSessionChange(SessionChangeAction.Opened);
        }

        /// <summary>
        /// Joins the session of a Steam lobby, which needs Steam.
        /// </summary>
        public void Open(SteamID steamIDLobby)
        {
            Session.LogError("The lobby 0x{0:x16} cannot be joined: Steam is not running.", (ulong)steamIDLobby);
        }

        public void Close()
        {
            if (this.IsOpened)
            {
                this.IsOpened = false;
                this.OnSessionChange(SessionChangeAction.Closed);
            }
        }

        /// <summary>
        /// A Single or Local session is held on this machine; any other mode needs a Steam lobby, which
        /// fails (logged) while Steam is not running.
        /// </summary>
        private static bool CanBeHeldHere(SessionMode sessionMode)
        {
            if (sessionMode != SessionMode.Single && sessionMode != SessionMode.Local)
            {
                Session.LogError("A '{0}' session needs a Steam lobby, and Steam is not running.", sessionMode);
                return false;
            }

            return true;
        }

        public void Reopen()
        {
            this.OnSessionChange(SessionChangeAction.Reopened);
        }

        /// <summary>
        /// Reopens the hosted session under the mode its lobby now holds; as with Open, a mode that
        /// needs a Steam lobby fails while Steam is not running, and the session keeps its mode.
        /// </summary>
        public void Reopen(SessionMode sessionMode, int maximumNumberOfLobbyMembers)
        {
            if (!Session.CanBeHeldHere(sessionMode))
            {
                return;
            }

            this.SessionMode = sessionMode;
            this.Reopen();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public string GetLobbyData(StaticString key)
        {
            return this.LobbyDataController.GetLobbyData(key);
        }

        public TValue GetLobbyData<TValue>(StaticString key, TValue defaultValue = default(TValue))
        {
            return this.LobbyDataController.GetLobbyData<TValue>(key, defaultValue);
        }

        public IEnumerable<StaticString> GetLobbyDataKeys()
        {
            return this.LobbyDataController.GetLobbyDataKeys();
        }

        public bool HasLobbyData(StaticString key)
        {
            return this.LobbyDataController.HasLobbyData(key);
        }

        public void SetLobbyData(StaticString key, object value)
        {
            this.LobbyDataController.SetLobbyData(key, value);
        }

        /// <summary>
        /// Without a Steam lobby the local user is the only member.
        /// </summary>
        public SteamID[] GetLobbyMembers()
        {
            return new SteamID[] { this.SteamIDUser };
        }

        public TValue GetLobbyMemberData<TValue>(SteamID steamIDMember, StaticString key, TValue defaultValue = default(TValue))
        {
            Dictionary<StaticString, string> memberData;
            string value;
            if (steamIDMember == null || !this.lobbyMemberData.TryGetValue(steamIDMember, out memberData) || !memberData.TryGetValue(key, out value))
            {
                return defaultValue;
            }

            try
            {
                return typeof(TValue).IsEnum ? (TValue)Enum.Parse(typeof(TValue), value) : (TValue)Convert.ChangeType(value, typeof(TValue));
            }
            catch
            {
                return defaultValue;
            }
        }

        public void SetLobbyMemberData(StaticString key, object value)
        {
            Dictionary<StaticString, string> memberData;
            if (!this.lobbyMemberData.TryGetValue(this.SteamIDUser, out memberData))
            {
                memberData = new Dictionary<StaticString, string>();
                this.lobbyMemberData.Add(this.SteamIDUser, memberData);
            }

            memberData[key] = (value != null) ? value.ToString() : null;
            if (this.LobbyMemberDataChange != null)
            {
                this.LobbyMemberDataChange(this, new LobbyMemberDataChangeEventArgs(this.SteamIDUser));
            }
        }

        /// <summary>
        /// A lobby hands its chat messages back to their sender too; without a Steam lobby the
        /// sender is the only one to hear it.
        /// </summary>
        public void SendLobbyChatMessage(string message)
        {
            if (this.LobbyChatMessage != null)
            {
                this.LobbyChatMessage(this, new LobbyChatMessageEventArgs(message, this.SteamIDUser));
            }
        }

        public void PostStateChange(Type type, params object[] parameters)
        {
            this.FiniteStateMachine.PostStateChange(type, parameters);
        }

        public virtual void Update()
        {
            this.FiniteStateMachine.Update();
        }

        protected internal virtual void OnSessionChange(SessionChangeAction action)
        {
            if (this.SessionChange != null)
            {
                this.SessionChange(this, new SessionChangeEventArgs(action, this));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.OnSessionChange(SessionChangeAction.Releasing);
                this.Close();
                this.FiniteStateMachine.Abort();
                this.LobbyDataController.LobbyDataChange -= this.LobbyDataController_LobbyDataChange;
                this.LobbyDataController.Dispose();
                this.lobbyMemberData.Clear();
                this.disposed = true;
                this.OnSessionChange(SessionChangeAction.Released);
            }
        }

        private void LobbyDataController_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
        {
            if (this.LobbyDataChange != null)
            {
                this.LobbyDataChange(this, e);
            }
        }
    }
}
