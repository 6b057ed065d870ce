/*
 * Runs the client side of joining and starting a game as a chain of state objects. Each state's
 * Begin does setup and reports the state type to the server, and its Run reads
 * GameClient.GameClientConnectionState or service data and calls PostStateChange with the next
 * state type. The normal path is ConnectingToServer, then ConnectedToServer, then Authentication
 * (skipped for single and local sessions), then DownloadGame or LaunchGame, and finally
 * GameLaunched and GameLaunchedAndReady. Connection, authentication and download failures lead to
 * DisconnectedFromServer, which hands a GUI redirection to GameClientState_Release. Several states
 * add the "Loading" mouse cursor key in Begin and remove it in End, so Begin and End must stay
 * paired for the cursor to reset.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Session;

/// <summary>
/// Base for every client state: it holds the owning GameClient, which subclasses use to read the
/// connection state and post the next state, and it gives helpers for the shared mouse cursor
/// service.
/// </summary>
public class GameClientState : GameState { 
   public GameClientState(GameClient gameClient) { 
      this.GameClient = gameClient; 
   } 
   /// <summary>
   /// The finalizer only drops the GameClient reference; it detaches no events, so subclasses must
   /// unhook their handlers in End.
   /// </summary>
   ~GameClientState() { 
      this.GameClient = null; 
   } 
   protected GameClient GameClient { 
      get; 
      private set; 
   } 
   /// <summary>
   /// Overrides must call this first: it logs the runtime state name, sends a
   /// GameClientStateMessage carrying the concrete subclass type to the server, and tells the
   /// end-turn service about the change if that service also implements IEndTurnControl.
   /// </summary>
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      global::GameClient.Log             (base.GetType().Name); 
      Cyrotor.Unity.Messaging.Message message =    new GameClientStateMessage
         (base.GetType());          this.GameClient.SendMessageToServer(ref message)           ; 
      IEndTurnService endTurnService  = Cyrotor.Unity.Framework.Services.GetService 
         <IEndTurnService>
         (); 
      // The service is reached through IEndTurnService and cast through object, so a service that
      // does not implement IEndTurnControl gives null and no notification is sent.
      global::IEndTurnControl endTurnControl =  (object)endTurnService as IEndTurnControl           ; 
      if (endTurnControl != null) { 
         endTurnControl.NotifyOnGameClientStateChange(this); 
      } 
   } 
   /// <summary>
   /// Does nothing when no mouse cursor service is registered, so states can add keys even before
   /// that service exists.
   /// </summary>
   protected void AddMouseCursorKey ( Cyrotor.StaticString key) { 
      IMouseCursorService mouseCursorService          =  Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>
         (); 
      if (mouseCursorService != null) { 
         mouseCursorService.AddKey(key); 
      } 
   } 
   /// <summary>
   /// Counterpart of AddMouseCursorKey; each state that adds "Loading" in Begin calls this with the
   /// same key in its End.
   /// </summary>
   protected void RemoveMouseCursorKey ( Cyrotor.StaticString key) { 
      IMouseCursorService mouseCursorService          =  Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>
         (); 
      if (mouseCursorService != null) { 
         mouseCursorService.RemoveKey(key); 
      } 
   } 
} 
/// <summary>
/// The type parameter must be the deriving class itself, because Run casts this through object to
/// T; a subclass that names a different T gets an InvalidCastException on its first Run.
/// </summary>
public class GameClientState<T> : GameClientState where T : GameClientState<T> { 
   public GameClientState(GameClient gameClient) : base (gameClient){ 
   } 
   public override void Run() { 
      base.Run(); 
      // Every empire in the game is updated once per Run, in array order, with this state passed
      // as its concrete type.
      for (int index = 0; index < this.GameClient.Game.Empires.Length; index++) { 
         Empire empire =  this.GameClient.        Game         .Empires     [index]; 
         empire.Update<T>(this.GameClient, (T)(object)this); 
      } 
   } 
} 
/// <summary>
/// Stores only the runtime type of the state, not the instance, so handlers can compare types
/// without keeping the state alive.
/// </summary>
public class GameClientStateChangeEventArgs : EventArgs { 
   public GameClientStateChangeEventArgs(GameClientState gameClientState) { 
      GameClientStateType = gameClientState.GetType();    } 
   public Type GameClientStateType { 
      get; 
      private set; 
   } 
} 
public class GameClientState_Authentication : GameClientState { 
   public GameClientState_Authentication(GameClient gameClient) : base (gameClient){ 
   } 
   /// <summary>
   /// Formats the first length bytes as two-digit lowercase hex with a dash after every fourth
   /// byte. For example, the bytes 0A 1B 2C 3D 4E give "0a1b2c3d-4e", and exactly four bytes give
   /// "0a1b2c3d-" with a trailing dash. Zero length gives an empty string, and a length larger than
   /// the array throws IndexOutOfRangeException.
   /// </summary>
   public static string TicketToString (    byte[] ticket,          uint length) { 
      System.Text.StringBuilder builder =          new System.Text.StringBuilder();          for (int index = 0; index < length; index++) { 
         builder.Append(string.Format(             "{0}{1}",             ticket[index].ToString(               "x2"),             (index + 1) % 4 == 0 ? "-" : string.Empty)); 
      } 
      return builder.ToString(); 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      // The "Loading" key added here is removed in End.
      this.AddMouseCursorKey("Loading"); 
      Cyrotor.Diagnostics.Progress.SetProgress             (0.4f, "%GameClientStateAuthenticating",              "NETWORKING"); 
      // Authentify is only started from ConnectedToServer. In any other state the error is logged,
      // and Run then reacts to whatever state the client is in.
      if (this.GameClient.GameClientConnectionState == GameClientConnectionState.ConnectedToServer) { 
         this.GameClient.Authentify(); 
      } else { 
         global::GameClient.LogError             ( "Not connected."); 
      } 
   } 
   public override void End(bool abort) { 
      base.End(abort); 
      this.RemoveMouseCursorKey("Loading"); 
   } 
   public override void Run() { 
      base.Run(); 
      // Run polls the connection state on every pass. It waits while authentication is pending,
      // and any state not listed here throws.
      switch (this.GameClient.GameClientConnectionState) {          case GameClientConnectionState.AuthenticatingToServer: 
         case GameClientConnectionState.ConnectedToServer:             break; 
         case GameClientConnectionState.AuthenticatedToServer: 
            global::GameClient.Log                ( "Successfully authenticated to server."); 
            // A client that is hosting goes straight to launching. Other clients must first
            // download the game data from the server.
            if (this.GameClient.Session.IsHosting) { 
               this.GameClient.PostStateChange(typeof(global::GameClientState_LaunchGame)); 
            } else { 
               this.GameClient.PostStateChange(typeof(global::GameClientState_DownloadGame)); 
            } 
            break; 
         case GameClientConnectionState.AuthenticationHasFailed: 
            global::GameClient.LogError                ( "Authentication to server has failed."); 
            // Authentication failure has its own state, separate from the disconnection path.
            this.GameClient.PostStateChange(typeof(global::GameClientState_AuthenticationFailed)); 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(this.GameClient            .GameClientConnectionState             .ToString()); 
      } 
   } 
} 
public class GameClientState_AuthenticationFailed : GameClientState { 
   public GameClientState_AuthenticationFailed(GameClient gameClient) : base (gameClient){ 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      global::GameClient.LogWarning             ( "GameClientState_AuthenticationFailed is not implemented."); 
   } 
} 
public class GameClientState_ConnectedToServer : GameClientState { 
   public GameClientState_ConnectedToServer(GameClient gameClient) : base (gameClient){ 
   } 
   public override void Begin(params object[] parameters) { 
      // A single-player or local session has no remote server to authenticate with, so it goes
      // straight to launch.
      base.Begin(parameters);       switch (this.GameClient.Session.SessionMode) {          case SessionMode.Single: 
         case SessionMode.Local: 
            this.GameClient.PostStateChange(typeof(global::GameClientState_LaunchGame)); 
            break; 
         // These session modes all go through authentication before the game is downloaded or
         // launched.
         case SessionMode.Private: 
         case SessionMode.Protected: 
         case SessionMode.Public: 
         case SessionMode.Friend: 
            this.GameClient.PostStateChange(typeof(global::GameClientState_Authentication)); 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(); 
      } 
   } 
} 
public class GameClientState_ConnectingToServer : GameClientState { 
   /// <summary>
   /// Number of connection attempts allowed before the P2P failure handler gives up and
   /// disconnects.
   /// </summary>
   private const int MaxConnectionAttemps = 5; 
   /// <summary>
   /// Counts Connect calls made for this state; it is reset in Begin and raised by the P2P failure
   /// handler.
   /// </summary>
   private int numberOfConnectionAttempts; 
   /// <summary>
   /// Held weakly so this state does not keep the Steam client service alive. It is set in Begin
   /// and cleared in End once the failure handler is detached.
   /// </summary>
   private Cyrotor.WeakReference<Cyrotor.Unity.Steam.ISteamClientService>       steamClientService;       public GameClientState_ConnectingToServer(    GameClient gameClient) : base (gameClient){ 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      this.AddMouseCursorKey("Loading"); 
      Cyrotor.Diagnostics.Progress.SetProgress             (0.2f, "%GameClientStateConnectingToServer",              "NETWORKING"); 
      // The service must exist, because the handler is attached on the next lines with no null
      // check beyond the assert.
      steamClientService       =          Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.Steam.ISteamClientService>(); 
      global::GameClient.Assert(this.steamClientService.IsAlive && this.steamClientService.Target != null); 
      // The handler is attached before Connect is called, so a P2P failure raised during the first
      // attempt is still counted.
      this.steamClientService.Target.ClientP2PSessionConnectFail += this.      ISteamClientService_P2PSessionConnectFail; 
      this.numberOfConnectionAttempts = 0; 
      // From ConnectedToServer, Begin returns with the counter at zero and lets Run move on. From
      // DisconnectedFromServer, the first Connect counts as attempt 1. A failed or timed-out state
      // disconnects right away instead of retrying.
      switch (this.GameClient.GameClientConnectionState) {          case GameClientConnectionState.ConnectedToServer: 
            return; 
         case GameClientConnectionState.ConnectionToServerHasFailed: 
         case GameClientConnectionState.ConnectionToServerHasTimedOut: 
            global::GameClient.LogError             ( "Connection to SteamGameServer has failed."); 
            this.GameClient.Disconnect(GameDisconnectionReason.Default, 0, null, null); 
            break; 
         case GameClientConnectionState.DisconnectedFromServer: 
            this.numberOfConnectionAttempts = 1; 
            this.GameClient.Connect(); 
            Cyrotor.Diagnostics.Progress.SetProgress(0.3f,                "%GameClientStateConnectingToServer",                "NETWORKING"); 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(this.GameClient            .GameClientConnectionState             .ToString()); 
      } 
   } 
   public override void End(bool abort) { 
      base.End(abort); 
      this.RemoveMouseCursorKey("Loading"); 
      // The handler is detached only while the weak reference is alive; if the service is already
      // gone, the reference is left as it is.
      if (this.steamClientService       .IsAlive) { 
         this.steamClientService       .Target             .ClientP2PSessionConnectFail -= this.ISteamClientService_P2PSessionConnectFail; 
         this.steamClientService = null; 
      } 
   } 
   public override void Run() { 
      // Run moves on once the client is connected, keeps waiting while it is connecting, calls
      // Connect again on a retry request, and goes to DisconnectedFromServer on failure or
      // timeout.
      base.Run();       switch (this.GameClient.GameClientConnectionState) {          case GameClientConnectionState.ConnectedToServer: 
            global::GameClient.Log             ( "Successfully connected to SteamGameServer."); 
            this.GameClient.PostStateChange(typeof(global::GameClientState_ConnectedToServer)); 
            break; 
         case GameClientConnectionState.ConnectingToServer: 
            break; 
         case GameClientConnectionState.ConnectingToServerRetry: 
            this.GameClient.Connect(); 
            break; 
         case GameClientConnectionState.ConnectionToServerHasFailed: 
         case GameClientConnectionState.ConnectionToServerHasTimedOut: 
            global::GameClient.LogError             ( "Failed to connect to SteamGameServer."); 
            this.GameClient.PostStateChange(typeof(global::GameClientState_DisconnectedFromServer)); 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(this.GameClient            .GameClientConnectionState             .ToString()); 
      } 
   } 
   /// <summary>
   /// Retries only while connecting or disconnected. Starting from attempt 1 in Begin, failures
   /// raise the count to 2, 3, 4 and 5, each followed by Connect, so at most 5 connects are made.
   /// The next failure disconnects with P2PFailure and the session error from the Steam message. In
   /// any other connection state the handler throws.
   /// </summary>
   private void ISteamClientService_P2PSessionConnectFail(       object sender,       Cyrotor.Unity.Steam.P2PSessionConnectFailEventArgs e) {       switch (this.GameClient.GameClientConnectionState) {          case GameClientConnectionState.ConnectingToServer: 
         case GameClientConnectionState.DisconnectedFromServer:             if (this.numberOfConnectionAttempts < 5) { 
               this.numberOfConnectionAttempts++; 
               global::GameClient.Log                ( "Reattempting to connect to SteamGameServer ({0}/{1}).", this.numberOfConnectionAttempts, 5); 
               this.GameClient.Connect(); 
            } else { 
               this.GameClient.Disconnect(       GameDisconnectionReason.P2PFailure,       ( e.Message).m_eP2PSessionError, null, null); 
            } 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(this.GameClient            .GameClientConnectionState             .ToString()); 
      } 
   } 
} 
/// <summary>
/// Begin posts GameClientState_DealtWithGameEndingConditions at once. The coroutine and event
/// members are only acted on when they have been set.
/// </summary>
public class GameClientState_DealWithGameEndingConditions : GameClientState { 
   /// <summary>
   /// Holds the running NotifyAsync coroutine, which Run steps until it is finished and then drops.
   /// </summary>
   private Cyrotor.Coroutine coroutine;       public GameClientState_DealWithGameEndingConditions(    GameClient gameClient) : base (gameClient){ 
   } 
   private Cyrotor.Unity.Event.IEventService EventService{ 
      get; 
      set; 
   } 
   private Cyrotor.Unity.Session.ISessionService SessionService{ 
      get; 
      set; 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      this.GameClient.PostStateChange             (typeof(global::GameClientState_DealtWithGameEndingConditions)); 
   } 
   /// <summary>
   /// Each handler is detached only if its service was stored. SessionService is cleared only when
   /// its Session is present, so with no session the reference is kept.
   /// </summary>
   public override void End(bool abort) { 
      if (this.EventService != null) { 
         this.EventService.EventRaised -= this.EventService_EventRaised; 
         this.EventService = null; 
      } 
      if (this.SessionService != null) { 
         if (this.SessionService.Session != null) { 
            this.SessionService.Session.LobbyDataChange -= this.Session_LobbyDataChange; 
            this.SessionService = null; 
         } 
      } 
      base.End(abort); 
   } 
   public override void Run() { 
      // Run advances the coroutine by one step per pass and clears the field once it reports
      // IsFinished, so a finished coroutine is not run again.
      base.Run();       if (this.coroutine != null) { 
         this.coroutine.Run(); 
         if (this.coroutine.IsFinished) { 
            this.coroutine = null; 
         } 
      } 
   } 
   /// <summary>
   /// Replaces any coroutine already pending, so repeated notifications do not stack.
   /// </summary>
   private void Notify() { 
      this.coroutine           = 
         new Cyrotor.Unity.UnityCoroutine(this.NotifyAsync(), null)          ; 
   } 
   /// <summary>
   /// Reads the read-only victory lobby value for the log, then subscribes to the event service. It
   /// yields nothing, so it finishes on its first step.
   /// </summary>
   private IEnumerator NotifyAsync() { 
      string victoryLobbyValue =  this.GameClient.Session.GetLobbyData<string>             (VictoryConditionDefinition.ReadOnlyVictory, null)          ;       Cyrotor.Diagnostics.Log         ( "Reading lobby data (key: '{0}', value: '{1}')", 
         VictoryConditionDefinition.ReadOnlyVictory.ToString(), victoryLobbyValue); 
      this.EventService =         Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>          ();       this.EventService.EventRaised += this.EventService_EventRaised;       yield break; 
   } 
   /// <summary>
   /// Only EventDealtWithGameEndingConditions events lead to the next state; any other raised event
   /// is ignored.
   /// </summary>
   private void EventService_EventRaised(       object sender,       Cyrotor.Unity.Event.EventRaisedEventArgs e) {       if (e.RaisedEvent is EventDealtWithGameEndingConditions) { 
         this.GameClient.PostStateChange(typeof(global::GameClientState_DealtWithGameEndingConditions));       }    } 
   /// <summary>
   /// Reacts only to a change of the read-only victory lobby key and starts a new notification for
   /// it.
   /// </summary>
   private void Session_LobbyDataChange(       object sender,       Cyrotor.Unity.Session.LobbyDataChangeEventArgs e) {       if (e.Key  == VictoryConditionDefinition.ReadOnlyVictory) { 
         this.Notify(); 
      } 
   } 
} 
public class GameClientState_DealtWithGameEndingConditions : GameClientState { 
   public GameClientState_DealtWithGameEndingConditions(    GameClient gameClient) : base (gameClient){ 
   } 
} 
public class GameClientState_DisconnectedFromServer : GameClientState { 
   /// <summary>
   /// Tells GameClientState_Release where the GUI should go after the disconnection. Stay posts no
   /// state change at all.
   /// </summary>
   public enum GuiRedirection {    Stay,    MainMenu,    EndGameMenu,    Lobby,    LoadSave,    JoinGame 
   } 
   private GameClientState_DisconnectedFromServer.GuiRedirection guiRedirection; 
   /// <summary>
   /// Gates Run: the redirection is posted only once this is true, and Run clears it again so the
   /// redirection is posted once per acknowledgment.
   /// </summary>
   private bool acknowledged; 
   /// <summary>
   /// Save to load when the reason is ClientLoadSave. Begin does not reset it, so without a
   /// descriptor in the parameters it keeps any earlier value.
   /// </summary>
   private GameSaveDescriptor gameSaveDescriptor; 
   /// <summary>
   /// Lobby to join when the reason is ClientJoinGame. Like the save descriptor, it is not reset
   /// between entries to this state.
   /// </summary>
   private SteamID steamIDToJoin; 
   public GameClientState_DisconnectedFromServer(       GameClient gameClient) : base (gameClient){ 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      this.acknowledged = false; 
      int errorCode = 0; 
      string disconnectionDetails = string.Empty; 
      GameDisconnectionReason gameDisconnectionReason = GameDisconnectionReason.Default; 
      // With at least three parameters, index 0 must be a GameClientConnectionState, index 1 a
      // GameDisconnectionReason and index 2 an int, or the casts throw. For example,
      // ConnectionToServerHasFailed, P2PFailure and 2 log
      // "state=ConnectionToServerHasFailed,reason=P2PFailure,errcode=2". With fewer parameters the
      // reason stays Default and the code stays 0.
      if (parameters.Length >= 3) { 
         GameClientConnectionState gameClientConnectionState =  (GameClientConnectionState)parameters[0];          disconnectionDetails = "state=" + gameClientConnectionState; 
         gameDisconnectionReason  = (GameDisconnectionReason)parameters[1]; 
         disconnectionDetails = disconnectionDetails + ",reason=" + gameDisconnectionReason; 
         errorCode = (int)parameters[2]; 
         disconnectionDetails = disconnectionDetails + ",errcode=" + errorCode; 
      } 
      global::GameClient.Log          ( "GameClientState_DisconnectedFromServer {0}", disconnectionDetails); 
      // The message key is built from the reason name, for example
      // "%DisconnectedFromServerTimedOut", with the reason's numeric value and the error code
      // passed as hex text of at least two digits; error code 2 becomes "0x02".
      string localizedMessage = Gui.Localize(string.Format("%DisconnectedFromServer{0}", gameDisconnectionReason), string.Format("0x{0:x2}", (int)gameDisconnectionReason), string.Format("0x{0:x2}", errorCode));       switch (gameDisconnectionReason) {          case GameDisconnectionReason.Default: 
         case GameDisconnectionReason.ClientLeft: 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           MainMenu; 
            this.acknowledged = true; 
            break; 
         case GameDisconnectionReason._Debug: 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           Lobby; 
            this.acknowledged = true; 
            break; 
         case GameDisconnectionReason.HostLeft: 
         case GameDisconnectionReason.Desync: 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           Lobby; 
            // Every handled reason sets acknowledged right away, so Run redirects on its next pass
            // whether or not a message box was closed; DisconnectionNotified sets the same flag
            // again when the box is closed.
            this.acknowledged = true;             Cyrotor.Unity.Session.ISessionService      sessionService = Cyrotor.Unity.Framework.Services.GetService          <Cyrotor.Unity.Session.ISessionService>();             if (sessionService != null) { 
               if (sessionService.Session != null) { 
                  // HostLeft always shows the box. Desync shows it only to non-host clients. Both
                  // need a session service with a live session.
                  if ((gameDisconnectionReason == GameDisconnectionReason.Desync && !sessionService.Session.IsHosting) ||                   gameDisconnectionReason == GameDisconnectionReason.HostLeft) { 
                     Gui.GuiService.ShowMessageNonBlocking                   (localizedMessage, MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.        DisconnectionNotified), 
                        "%SessionMessageBoxWarningTitle", "%MessageBoxOkTitle", 
                        string.Empty 
                     );                  } 
               } 
            } 
            break; 
         case GameDisconnectionReason.SteamFailure: 
         case GameDisconnectionReason.P2PFailure: 
         case GameDisconnectionReason.SteamServerFailure: 
         case GameDisconnectionReason.AuthFailure: 
         case GameDisconnectionReason.TimedOut: 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           MainMenu; 
            this.acknowledged = true; 
            Gui.GuiService.ShowMessageNonBlocking          (localizedMessage, MessageBoxType.WARNING, new MessageBoxResultEventArgs.EventHandler(this.        DisconnectionNotified), 
               "%SessionMessageBoxErrorTitle", "%MessageBoxOkTitle", 
               string.Empty 
            ); 
            break; 
         case GameDisconnectionReason.GameHasEnded: 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           EndGameMenu; 
            this.acknowledged = true; 
            break; 
         case GameDisconnectionReason.ClientLoadSave: 
            // Scans every parameter, not only those after index 2; if several are descriptors, the
            // last one wins.
            for (int i = 0; i < parameters.Length; i++) { 
               if (parameters[i] is GameSaveDescriptor) { 
                  this.gameSaveDescriptor =  (GameSaveDescriptor)parameters[i];                } 
            } 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           LoadSave; 
            this.acknowledged = true; 
            break; 
         case GameDisconnectionReason.ClientJoinGame: 
            for (int j = 0; j < parameters.Length; j++) { 
               if (parameters[j] is SteamID) { 
                  this.steamIDToJoin =  (SteamID)parameters[j];                } 
            } 
            this.guiRedirection = GameClientState_DisconnectedFromServer.GuiRedirection.           JoinGame; 
            this.acknowledged = true; 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(); 
      } 
   } 
   public override void Run() { 
      // Clearing the flag before the switch means one acknowledgment posts exactly one
      // redirection.
      base.Run();       if (!this.acknowledged) { 
         return; 
      }       this.acknowledged = false;       switch (this.guiRedirection) {          case GameClientState_DisconnectedFromServer.GuiRedirection.MainMenu: 
         case GameClientState_DisconnectedFromServer.GuiRedirection.EndGameMenu: 
         case GameClientState_DisconnectedFromServer.GuiRedirection.Lobby: 
            // Only LoadSave and JoinGame pass an extra argument to Release, taken from the fields
            // set in Begin.
            this.GameClient.PostStateChange(typeof(global::GameClientState_Release),             this.guiRedirection);             break; 
         case GameClientState_DisconnectedFromServer.GuiRedirection.LoadSave: 
            this.GameClient.PostStateChange(typeof(global::GameClientState_Release),             this.guiRedirection, this.gameSaveDescriptor); 
            break; 
         case GameClientState_DisconnectedFromServer.GuiRedirection.JoinGame: 
            this.GameClient.PostStateChange(typeof(global::GameClientState_Release),             this.guiRedirection, this.steamIDToJoin); 
            break; 
         case GameClientState_DisconnectedFromServer.GuiRedirection.Stay: 
            break; 
         default: 
            throw new ArgumentOutOfRangeException(); 
      } 
   } 
   private void DisconnectionNotified(       object sender,       MessageBoxResultEventArgs e) {       this.acknowledged = true; 
   } 
} 
public class GameClientState_DownloadGame : GameClientState { 
   private const double DownloadRequestIntervalSeconds = 1.0; 
   public GameClientState_DownloadGame(       GameClient gameClient) : base (gameClient){ 
   } 
   /// <summary>
   /// Set by message 1301 from the server. Until then, Run keeps sending the download request.
   /// </summary>
   public bool DownloadGameMessageAcknowledgedByServer {    get; 
      private set; 
   } 
   /// <summary>
   /// Set by message 1302 from the server. Run then leaves to the main menu with a warning.
   /// </summary>
   public bool GameDownloadFailed { 
      get; 
      private set; 
   } 
   /// <summary>
   /// Session.Time of the last request sent, which Run uses to space out resends.
   /// </summary>
   public double TimeWhenLastMessageWasSentToServer { 
      get; 
      private set; 
   } 
   private Cyrotor.WeakReference<IGameSerializationService>       GameSerializationService{ 
      get; 
      set; 
   } 
   private Cyrotor.WeakReference<Cyrotor.Unity.Steam.ISteamNetworkingService>       SteamNetworkingService{ 
      get; 
      set; 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      this.AddMouseCursorKey("Loading"); 
      Cyrotor.Diagnostics.Progress.SetProgress             (0.5f, "%GameClientStateDownloadGame", "NETWORKING"); 
      this.GameSerializationService =  Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IGameSerializationService>(); 
      global::GameClient.Assert(this.GameSerializationService != null && this.GameSerializationService.Target != null); 
      // The descriptor is cleared first, so Run only reacts to a save delivered after this state
      // began.
      this.GameSerializationService.Target.GameSaveDescriptor = null; 
      this.SteamNetworkingService =          Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.Steam.ISteamNetworkingService>(); 
      global::GameClient.Assert(this.SteamNetworkingService != null && this.SteamNetworkingService.Target != null); 
      // The handler is attached before the first request is sent, so the server's reply cannot
      // arrive unobserved.
      this.SteamNetworkingService                    .Target                   .MessageReceived += 
                this.ISteamNetworkingService_MessageReceived;

      // Both flags are reset before the first request, which also stamps the send time. The
      // progress text only differs by whether the lobby marks the game as already in progress.
      this.DownloadGameMessageAcknowledgedByServer = false;       this.GameDownloadFailed = false;       this.SendDownloadGameMessageToServer();       if (this.GameClient.Session.GetLobbyData<bool>
         (Cyrotor.Unity.Session.LobbyData.GameInProgress, false)) { 
         Cyrotor.Diagnostics.Progress.SetProgress             (0.4f, "%GameClientStateWaitingForPlayersEndTurn",              "NETWORKING"); 
      } else { 
         Cyrotor.Diagnostics.Progress.SetProgress             (0.4f, "%GameClientStateWaitingForGameData",              "NETWORKING"); 
      } 
   } 
   public override void End(bool abort) { 
      base.End(abort); 
      // The message handler is detached only if the service is still alive; the reference is
      // cleared in the same branch.
      if (this.SteamNetworkingService != null) { 
         if (this.SteamNetworkingService          .IsAlive) { 
            this.SteamNetworkingService          .Target                .MessageReceived -= 
               this.ISteamNetworkingService_MessageReceived;
            this.SteamNetworkingService = null; 
         } 
      } 
      this.RemoveMouseCursorKey("Loading"); 
   } 
   /// <summary>
   /// On failure, the main menu gets a two-part warning to show and the client disconnects as
   /// ClientLeft; that client is found through the session service rather than this state's
   /// GameClient. Run returns there and skips the resend and launch checks.
   /// </summary>
   public override void Run() {       base.Run();       if (this.GameDownloadFailed) {          MainMenuScreen mainMenuScreen =  Gui.GuiService.GetWindow<MainMenuScreen>(true);          Gui.AssertNotNull(mainMenuScreen); 
         mainMenuScreen.ExceptionShownAtEndShow             =             AgeLocalizer.Instance             .LocalizeString(                      "%WarningSaveTestFailedDescription",                 null) + "\n\n\n" 
                                      +          AgeLocalizer.Instance             .LocalizeString(                      "%WarningSaveServerFailedToSendSaveDescription",                 null)             ; 
         Cyrotor.Unity.Session.ISessionService      sessionService =  Cyrotor.Unity.Framework.Services.GetService          <Cyrotor.Unity.Session.ISessionService>()       ; 
         GameClient gameClient =           (GameClient)(object)((Session)(object)sessionService.Session)           .GameClient       ;         gameClient.Disconnect( 
            GameDisconnectionReason.ClientLeft, 0, null, null); 
         return; 
      }       if (!this.DownloadGameMessageAcknowledgedByServer) { 
         // Resends at most once per second until acknowledged. If the last request went out at
         // Session.Time 10.0, a Run at 10.6 sees 0.6 and waits, while a Run at 11.0 resends and
         // stamps 11.0.
         double elapsedSinceLastSend =  Session.Time - this.TimeWhenLastMessageWasSentToServer;          if (elapsedSinceLastSend >= 1.0) { 
            this.SendDownloadGameMessageToServer(); 
         } 
      } 
      // As soon as the serialization service holds a save descriptor, the client moves on to
      // launching.
      if (this.GameSerializationService       .IsAlive) { 
         if (this.GameSerializationService       .Target             .GameSaveDescriptor          != null) { 
            global::GameClient.Log             ( "Game save received. Ready to launch the game."); 
            this.GameClient.PostStateChange(typeof(global::GameClientState_LaunchGame)); 
         } 
      } 
   } 
   private void SendDownloadGameMessageToServer() {       Cyrotor.Unity.Messaging.Message message =  new GameClientDownloadGameMessage          ();       this.GameClient.SendMessageToServer(ref message); 
      this.TimeWhenLastMessageWasSentToServer =  Session.Time;  
   } 
   /// <summary>
   /// Only IDs 1301 and 1302 change state; any other message is ignored here.
   /// </summary>
   private void ISteamNetworkingService_MessageReceived(       object sender,       Cyrotor.Unity.Steam.SteamNetworkingMessageReceivedEventArgs e) {       switch ( e.Message.ID) { 
         case 1301:             Cyrotor.Diagnostics.Log("Download game message has been acknowledged by server.");             this.DownloadGameMessageAcknowledgedByServer = true; 
            break; 
         case 1302:             Cyrotor.Diagnostics.LogError("Download game has failed. Quitting to menu.");             this.GameDownloadFailed = true; 
            break; 
      } 
   } 
} 
public class GameClientState_GameLaunched : GameClientState { 
   public GameClientState_GameLaunched(GameClient gameClient) : base (gameClient){ 
   } 
   private Cyrotor.WeakReference<IPlayerControllerRepositoryService>       PlayerControllerRepositoryService{ 
      get; 
      set; 
   } 
   private Cyrotor.WeakReference<Cyrotor.Unity.Session.ISessionService>       SessionService{ 
      get; 
      set; 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      this.AddMouseCursorKey("Loading"); 
      Cyrotor.Diagnostics.Progress.SetProgress             (0.7f, "%GameClientStateGameLaunched", "NETWORKING"); 
      this.SessionService =          Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.Session.ISessionService>(); 
      global::GameClient.Assert(this.SessionService.IsAlive && this.SessionService.Target != null); 
      this.PlayerControllerRepositoryService = Cyrotor.Unity.Framework.Services.          GetServiceWeakRef<IPlayerControllerRepositoryService>(); 
      global::GameClient.Assert(this.PlayerControllerRepositoryService.IsAlive && 
          this.PlayerControllerRepositoryService.Target != null); 
      // The session's Steam user must match the application's user ID, and the local player's slot
      // is looked up by that Steam ID.
      SteamID steamIDUser = this.SessionService.Target.Session.SteamIDUser; 
      global::GameClient.Assert(steamIDUser.AccountID          == Cyrotor.Unity.Framework.Application.UserUniqueID); 
      LobbySlot lobbySlot = null; 
      // With Steam running, the slot is found by Steam ID. Without it, the first slot assigned to
      // a human is used, and the assert below requires that such a slot exists.
      global::ILobbySlotProvider lobbySlotProvider =  (global::ILobbySlotProvider)this.SessionService.Target.Session;       if (Cyrotor.Interop.Steamworks.SteamAPI.IsSteamRunning) { 
         lobbySlot = lobbySlotProvider.GetBySteamID(steamIDUser); 
      } else { 
         foreach (LobbySlot candidateSlot in lobbySlotProvider) { 
            if (candidateSlot.Assignation == LobbySlot.AssignationType.Human) { 
               lobbySlot = candidateSlot; 
               break; 
            } 
         } 
      } 
      global::GameClient.AssertNotNull(lobbySlot); 
      global::PlayerController playerController; 
      // The local controller's ID is built from the account ID, so account 1234 gives
      // "player#1234". It controls the empire whose index equals the lobby slot index, and it is
      // registered and made active before any players are bound.
      global::PlayerController createdController = new global::PlayerController             (this.GameClient);       createdController.PlayerID = string.Format("player#{0}", this.SessionService.Target.Session.SteamIDUser.AccountID);       createdController.Empire = this.GameClient.Game.Empires[
         lobbySlot.Index];  
      // Every empire is first marked AI-controlled. Each major empire at index i then takes its
      // player from lobby slot i, so the provider must have a slot for each major empire index.
      playerController = createdController;       this.PlayerControllerRepositoryService.Target.Register(playerController);       this.PlayerControllerRepositoryService.Target.SetActivePlayerController(             playerController);       for (int i = 0; i < this.GameClient.Game.Empires.Length; i++) { 
         this.GameClient.Game.Empires[i].IsControlledByAI = true;          global::MajorEmpire majorEmpire =  this.GameClient.Game.Empires[i] as MajorEmpire;          if (majorEmpire != null) { 
            LobbySlot empireSlot =  lobbySlotProvider[i];             if (empireSlot.Assignation == LobbySlot.AssignationType.Human) { 
               // A human slot gets a graphical player if it is ready or the session is
               // single-player; the player is local only for this client's own Steam ID. An
               // unready human gets a headless player with SteamID.Zero, local only when this
               // client runs the game server.
               if (empireSlot.IsReady || this.GameClient.Session.SessionMode ==                   SessionMode.Single) { 
                  majorEmpire.BindPlayer(new Player             (majorEmpire) {                   Type = PlayerType.Graphical, 
                     Location = ((this.GameClient.Session.SteamIDUser == empireSlot.                  SteamIDMember) ? PlayerLocation.Local : PlayerLocation.Remote), 
                     LocalizedName = empireSlot.Username, 
                     SteamID = empireSlot.SteamIDMember, 
                     TeamIndex = empireSlot.TeamIndex 
                  });               } else { 
                  majorEmpire.BindPlayer(new Player             (majorEmpire) {                   Type = PlayerType.Headless, 
                     Location = ((this.GameClient.Session.GameServer != null) ? PlayerLocation.Local : PlayerLocation.Remote),                   LocalizedName = empireSlot.Username, 
                     SteamID = SteamID.Zero, 
                     TeamIndex = empireSlot.TeamIndex 
                  });               } 
            } else { 
               // AI slots get the same headless player as an unready human. Slots with any other
               // assignation bind no player.
               if (empireSlot.Assignation == LobbySlot.AssignationType.AI) { 
                  majorEmpire.BindPlayer(new Player             (majorEmpire) {                   Type = PlayerType.Headless, 
                     Location = ((this.GameClient.Session.GameServer != null) ? PlayerLocation.Local : PlayerLocation.Remote),                   LocalizedName = empireSlot.Username, 
                     SteamID = SteamID.Zero, 
                     TeamIndex = empireSlot.TeamIndex 
                  });               } 
            } 
         } 
      } 
      // A second controller is created for every empire with the empire's own PlayerID,
      // registered, and stored as the empire's client controller, separate from the active local
      // controller created above.
      for (int j = 0; j < this.GameClient.Game.Empires.Length; j++) { 
         // The ticket counter is reset to zero before the galaxy view loads.
         Empire empire =  this.GameClient.Game.Empires[j];          createdController = new PlayerController(this.GameClient);          createdController.PlayerID = empire.PlayerID;          createdController.Empire = empire;          playerController = createdController;          this.PlayerControllerRepositoryService.Target.Register(playerController);         empire.PlayerControllers.Client = playerController; 
      }       global::Ticket.ResetCounter(0uL);       Cyrotor.Unity.View.IViewService      viewService =  Cyrotor.Unity.Framework.Services.GetService          <Cyrotor.Unity.View.IViewService>();       GalaxyView galaxyView =          (GalaxyView)viewService.FindByType(typeof(GalaxyView));       if (galaxyView != null) { 
         // The handler is attached before PostViewChange so the view's Loaded is not missed. If
         // no GalaxyView is found, this state is never left through Loaded.
         galaxyView.GalaxyViewTechniqueChange += new EventHandler<             GalaxyViewTechniqueChangeEventArgs>(this.GalaxyView_GalaxyViewTechniqueChange);       } 
      // The view change is only posted here; the move to GameLaunchedAndReady waits for the view's
      // Loaded technique change.
      viewService.PostViewChange(typeof(GalaxyView)); 
   } 
   /// <summary>
   /// End also detaches the handler, for the case where Loaded never arrived.
   /// </summary>
   public override void End(bool abort) { 
      base.End(abort); 
      // A snapshot is taken on every exit, even when abort is true, before the view handler is
      // detached and the services released.
      this.GameClient.TakeSnapshot();       Cyrotor.Unity.View.IViewService viewService =          Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.IViewService>      ();       if (viewService != null) { 
         GalaxyView galaxyView =             (GalaxyView)viewService.FindByType(typeof(GalaxyView));          if (galaxyView != null) { 
            galaxyView.GalaxyViewTechniqueChange -= new EventHandler            <GalaxyViewTechniqueChangeEventArgs>(this.GalaxyView_GalaxyViewTechniqueChange);         } 
      } 
      this.PlayerControllerRepositoryService = null; 
      this.SessionService = null;       this.RemoveMouseCursorKey("Loading");  
   } 
   /// <summary>
   /// Only Loaded matters. The handler detaches itself first, so the ready state is posted once.
   /// </summary>
   private void GalaxyView_GalaxyViewTechniqueChange(       object sender,       GalaxyViewTechniqueChangeEventArgs e) {       GalaxyViewTechniqueChangeAction action =  e.Action; 
      if (action != GalaxyViewTechniqueChangeAction.Loaded) { 
         return; 
      }       ((GalaxyView)sender).GalaxyViewTechniqueChange -= new EventHandler<          GalaxyViewTechniqueChangeEventArgs>(this.       GalaxyView_GalaxyViewTechniqueChange); 
      this.GameClient.PostStateChange(typeof(global::GameClientState_GameLaunchedAndReady)); 
   } 
} 
public class GameClientState_GameLaunchedAndReady : GameClientState {    private Cyrotor.WeakReference<Cyrotor.Unity.Steam.ISteamService>       steamService;       public GameClientState_GameLaunchedAndReady(    GameClient gameClient) : base (gameClient){ 
   } 
   public override void Begin(params object[] parameters) { 
      base.Begin(parameters); 
      // The Steam service is taken as a weak reference and used at once to set rich presence. If
      // it is missing, RefreshRichPresence only logs a warning.
      this.steamService          = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.Steam.ISteamService>();       this.RefreshRichPresence();       this.AddMouseCursorKey("Loading"); 
      Cyrotor.Diagnostics.Progress.SetProgress(1f,          "%GameClientStateGameLaunchedAndReady", "NETWORKING"); 
   } 
   /// <summary>
   /// Only the Steam service reference is dropped here.
   /// </summary>
   public override void End(bool abort) { 
      base.End(abort); 
      this.steamService       = null; 
   } 
   private void RefreshRichPresence() { 
      if (this.steamService == null || this.steamService.Target == null || this.steamService.Target.SteamFriends == null) { 
         Runtime.LogWarning("SteamService is null. Cannot set rich presence."); 
         return; 
      } 
      // The presence text shows the session name and a turn number one above the lobby's Turn
      // value, so turn 0 is shown as 1; with no Turn data it also shows 1.
      string str =          Gui.Localize(             "%RichPresenceInGame",             this.GameClient.Session.GetLobbyData(                  Cyrotor.Unity.Session.LobbyData.SessionName),             this.GameClient.Session.GetLobbyData<int>             (LobbyData.Turn, 0) + 1); 
      // The text is set under the rich presence key "status".
      this.steamService       .Target             .SteamFriends.SetRichPresence("status", str);    } 
} 
