using System;

namespace Cyrotor.Unity.Session {

    /// <summary>Defines a set of extension methods for the <see cref="SessionMode"/> enumeration.</summary>
    public static class SessionModeExtension {

        /// <summary>Returns the <see cref="Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType"/> that matches the <paramref name="sessionMode"/>.</summary>
        /// <param name="sessionMode">The session mode.</param>
        /// <returns>The <see cref="Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType"/> that matches the <paramref name="sessionMode"/>.</returns>
        public static Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType ToSteamMatchMakingLobbyType(this SessionMode sessionMode) {
            // Protected and Public both map to a public lobby, so the lobby type alone cannot tell
            // them apart.
            switch (sessionMode) {
                case SessionMode.Private: return Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType.k_ELobbyTypePrivate;
                case SessionMode.Protected: return Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType.k_ELobbyTypePublic;
                case SessionMode.Public: return Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyType.k_ELobbyTypePublic;
                // Any mode without a match throws, and the message includes the mode's name.
                default: throw new ArgumentException(string.Format("There is no lobby type match for session mode '{0}'.", sessionMode.ToString()), "sessionMode");
            }
        }

    }
}
