// Stand-in for the AI module's JSON helper (namespace Cyrotor.AI.Common.Json): the answer and error bodies
// of the REST requests, written with the game's JSON serializer (Newtonsoft.Json).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Cyrotor.AI.Common.Json
{
    public static class Helper
    {
        /// <summary>
        /// Writes { "Content": [ objects ] } and flushes, so a reader on the same stream sees it.
        /// </summary>
        public static void SerializeResponseToStream(JsonSerializer serializer, TextWriter writer, List<object> content)
        {
            serializer.Serialize(writer, new Dictionary<string, object> { { "Content", content } });
            writer.Flush();
        }

        /// <summary>
        /// Writes { "Error": { "Message", "Code", "Details" } } and flushes.
        /// </summary>
        public static void SerializeErrorResponseToStream(JsonSerializer serializer, TextWriter writer, string message, int code, IEnumerable<object> details)
        {
            Dictionary<string, object> error = new Dictionary<string, object> { { "Message", message }, { "Code", code } };
            if (details != null)
            {
                error.Add("Details", new List<object>(details).ConvertAll(detail => (object)detail.ToString()));
            }

            serializer.Serialize(writer, new Dictionary<string, object> { { "Error", error } });
            writer.Flush();
        }
    }
}
