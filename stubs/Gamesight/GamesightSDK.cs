// Stand-in for the Gamesight tracking SDK that GamesightTrack drives. Gamesight is an advertising service
// and is not rebuilt: the SDK keeps the key and user it is given, and its conversion and event requests
// end at once without sending anything.
using System.Collections;

namespace Gamesight.Track
{
    public static class GamesightSDK
    {
        private static string apiKey;

        private static string userId;

        private static bool verboseLogs;

        public static void SetApiKey(string apiKey)
        {
            GamesightSDK.apiKey = apiKey;
        }

        public static void SetUserId(string userId)
        {
            GamesightSDK.userId = userId;
        }

        public static void SetVerboseLogs(bool verboseLogs)
        {
            GamesightSDK.verboseLogs = verboseLogs;
        }

        public static IEnumerator MarkConversion()
        {
            yield break;
        }

        public static IEnumerator LogEvent(string type)
        {
            yield break;
        }
    }
}
