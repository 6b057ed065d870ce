using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session {
    /// <summary>Defines a lobby data controller to manage the data of <see cref="Session">session</see> thru the <see cref="ISteamMatchMakingService"/>.</summary>
    public class SteamLobbyDataController : IApiLobbyDataController {
        private ISteamMatchMakingService steamMatchMakingService;

        /// <summary>Sets the lobby data.</summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The data.</param>
        public void SetLobbyData(StaticString key, string value) {
            // The matchmaking service is looked up on first use and kept in the field for later
            // calls.
            if (this.steamMatchMakingService == null) {
                this.steamMatchMakingService = Services.GetService<ISteamMatchMakingService>();
            }

            // Session must be set before calling. While it has no lobby id, nothing is written and
            // the call returns silently.
            if (this.Session.SteamIDLobby != null) {
                this.steamMatchMakingService.SteamMatchMaking.SetLobbyData(this.Session.SteamIDLobby, (string)key, value);
            }
        }

        /// <summary>Removes the lobby data.</summary>
        /// <param name="key">The key.</param>
        public void RemoveLobbyData(StaticString key) {
            // The service lookup is the same as in SetLobbyData; either method may be the first to
            // run.
            if (this.steamMatchMakingService == null) {
                this.steamMatchMakingService = Services.GetService<ISteamMatchMakingService>();
            }

            if (this.Session.SteamIDLobby != null) {
                this.steamMatchMakingService.SteamMatchMaking.DeleteLobbyData(this.Session.SteamIDLobby, (string)key);
            }
        }

        /// <summary>Gets/sets the session.</summary>
        public Session Session { get; set; }

    }
}
