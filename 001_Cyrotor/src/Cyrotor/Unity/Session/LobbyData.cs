/*
 * Holds the StaticString keys used for lobby data entries, so that code writing the data and code
 * reading it, such as LobbyDataController, use the same spelling. The class is abstract and has
 * only static readonly members, so it is not instantiated directly and serves only as a holder for
 * these constants.
 */
namespace Cyrotor.Unity.Session
{
    using System;

    public abstract class LobbyData
    {
        public static readonly StaticString CompetitorCount = "competitorcount";

        public static readonly StaticString GameHasEnded = "_gamehasended";

        public static readonly StaticString GameInProgress = "_gameinprogress";

        public static readonly StaticString GameIsMigrating = "_gameismigrating";

        public static readonly StaticString IsSavedGame = "_issavedgame";

        public static readonly StaticString Launching = "_launching";

        public static readonly StaticString Owner = "owner";

        public static readonly StaticString RuntimeConfiguration = "runtimeconfiguration";

        public static readonly StaticString RuntimeHash = "runtimehash";

        public static readonly StaticString SessionMode = "sessionmode";

        public static readonly StaticString SessionName = "sessionname";

        public static readonly StaticString Version = "version";

        public static readonly StaticString VersionLabel = "versionlabel";
    }
}
