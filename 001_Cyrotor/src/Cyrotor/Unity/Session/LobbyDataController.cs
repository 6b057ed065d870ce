/*
 * Keeps a local dictionary of lobby key/value strings and raises LobbyDataChange whenever an entry
 * is added, changed or removed. On the hosting side, each local write is also sent to the other
 * members as a lobby chat message of the form l:/key/value, and keys in the forward list are
 * pushed to the API controller. Incoming chat messages in that form are parsed and stored but not
 * re-sent or forwarded. SetKeysToForwardToAPI must be called before any write while hosting and
 * before TryFixApiLobbyData, since both read the forward list.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    public class LobbyDataController : IDisposable, IEnumerable<KeyValuePair<StaticString, string>>
    {
        public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

        /// <summary>
        /// Local copy of all lobby data; reads, enumeration, Reprocess and TryFixApiLobbyData all
        /// work from it.
        /// </summary>
        private readonly Dictionary<StaticString, string> lobbyData = new Dictionary<StaticString, string>();

        /// <summary>
        /// The list is kept by reference, so any later change the caller makes to it takes effect
        /// here.
        /// </summary>
        private List<StaticString> forwardToApiKeyList = null;

        private bool disposed = false;

        private IApiLobbyDataController apiLobbyDataController = null;

        private Session session = null;

        public LobbyDataController(Session session)
        {
            this.Session = session;
            this.apiLobbyDataController = new SteamLobbyDataController() { Session = session };
        }

        public int Count => this.lobbyData.Count;

        private Session Session
        {
            get
            {
                return this.session;
            }
            set
            {
                // The LobbyChatMessage subscription follows the session, so only the current
                // session's messages reach the handler; setting null in Dispose detaches it.
                if (!ReferenceEquals(this.session, value))
                {
                    if (this.session != null)
                    {
                        this.session.LobbyChatMessage -= Session_LobbyChatMessage;
                    }

                    this.session = value;

                    if (this.session != null)
                    {
                        this.session.LobbyChatMessage += Session_LobbyChatMessage;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public bool HasLobbyData(StaticString key)
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            return this.lobbyData.ContainsKey(key);
        }

        public void SetKeysToForwardToAPI(List<StaticString> keyList)
        {
            this.forwardToApiKeyList = keyList;
        }

        public void SetLobbyData(StaticString key, object value)
        {
            // Every value is stored as its ToString text, and readers turn it back with the typed
            // GetLobbyData overloads; this path replicates and forwards when hosting.
            this.SetLobbyDataInternal(key, value.ToString(), true, true);
        }

        public string GetLobbyData(StaticString key)
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            string value;
            if (this.lobbyData.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        public object GetLobbyData(StaticString key, Type dataType)
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            string value;
            if (this.lobbyData.TryGetValue(key, out value))
            {
                try
                {
                    // Enums are parsed from the stored text, which may be a member name or a
                    // number; other types go through Convert.ChangeType, so "42" read as int gives
                    // 42. Any failure returns null instead of throwing.
                    if (dataType.IsEnum)
                    {
                        return Enum.Parse(dataType, value);
                    }
                    else
                    {
                        object converted = Convert.ChangeType(value, dataType);
                        return converted;
                    }
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        public TValue GetLobbyData<TValue>(StaticString key, TValue defaultValue = default(TValue))
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            string value;
            if (this.lobbyData.TryGetValue(key, out value))
            {
                try
                {
                    if (typeof(TValue).IsEnum)
                    {
                        return (TValue)Enum.Parse(typeof(TValue), value);
                    }
                    else
                    {
                        TValue converted = (TValue)Convert.ChangeType(value, typeof(TValue));
                        return converted;
                    }
                }
                catch
                {
                    // A failed conversion returns defaultValue, as a missing key does; for example
                    // "abc" read as int gives the default.
                    return defaultValue;
                }
            }

            return defaultValue;
        }

        public IEnumerable<StaticString> GetLobbyDataKeys()
        {
            return this.lobbyData.Keys.AsEnumerable();
        }

        public void Reprocess()
        {
            if (!this.Session.IsHosting)
            {
                return;
            }

            Diagnostics.Log(Diagnostics.Flags.Session, "[LobbyDataController] Reprocessing lobby data on lobby 0x{0:x16} ...", session.SteamIDLobby); 

            // Each stored value equals what SetLobbyData would write, so the dictionary is not
            // modified during this loop and no change event fires. The host still re-sends every
            // entry as a chat message and forwards the listed keys to the API.
            foreach (KeyValuePair<StaticString, string> item in this.lobbyData)
            {
                this.SetLobbyData(item.Key, item.Value);
            }
        }

        public void TryFixApiLobbyData()
        { 
            // Pushes each stored entry whose key is in the forward list to the API again. It sends
            // no chat messages, raises no events and does not check whether this side is hosting.
            foreach (KeyValuePair<StaticString, string> item in this.lobbyData)
            {
                if (forwardToApiKeyList.Contains(item.Key))
                {
                    if (item.Value != null)
                    {                      
                        apiLobbyDataController.SetLobbyData(item.Key, item.Value);
                    }
                    else
                    {
                        apiLobbyDataController.RemoveLobbyData(item.Key);
                    }
                }
            }
        }

        public IEnumerator<KeyValuePair<StaticString, string>> GetEnumerator()
        {
            return this.lobbyData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.lobbyData.GetEnumerator();
        }

        private void SetLobbyDataInternal(StaticString key, string value, bool replicate, bool forwardToApi)
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            bool notify = true;
            string valueInLobby;
            // For an existing key, null removes it, an identical value (ordinal compare) is left
            // alone with no notification, and anything else overwrites it; a new key is always
            // added.
            if (this.lobbyData.TryGetValue(key, out valueInLobby))
            {
                if (value == null)
                {
                    this.lobbyData.Remove(key);
                }
                else if (valueInLobby != null && string.CompareOrdinal(valueInLobby, value) == 0)
                {
                    notify = false;
                }
                else
                {
                    this.lobbyData[key] = value;
                }
            }
            else
            {
                this.lobbyData.Add(key, value);
            }

            if (notify)
            {
                this.NotifyLobbyDataChange(key, value);
            }

            // Non-hosts keep the change local: only the host replicates it to the members and
            // forwards it to the API.
            if (!this.Session.IsHosting)
            {
                return;
            }

            // We replicate only if this method if called from our client
            if (replicate)
            {
                // For example, key "sessionname" and value "Game" give "l:/sessionname/Game"; a
                // null value formats as empty text after the last slash.
                string protocol = string.Format("l:/{0}/{1}", key, value);
                this.Session.SendLobbyChatMessage(protocol);
            }

            // Forward to API  
            if (forwardToApi && forwardToApiKeyList.Contains(key))
            {
                // A null value removes the key on the API side instead of setting it.
                if(value == null)
                { 
                    apiLobbyDataController.RemoveLobbyData(key); 
                }
                else
                { 
                    apiLobbyDataController.SetLobbyData(key, value); 
                }
            }
        }

        /// <summary>
        /// Notify lobby data changes
        /// </summary>
        private void NotifyLobbyDataChange(StaticString key, string value)
        {
            if (StaticString.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            if (this.LobbyDataChange != null)
            {
                this.LobbyDataChange(this, new LobbyDataChangeEventArgs(key, value));
            }
        }

        /// <summary>
        /// The cleanup runs once and later calls do nothing; clearing the session also removes the
        /// chat subscription.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.lobbyData.Clear();
                    this.apiLobbyDataController = null;
                    this.Session = null;
                }

                this.disposed = true;
            }
        }

        private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
        {
            string message = e.Message;
            // Only messages with the l:/ prefix carry lobby data; all others are ignored here.
            if (message.StartsWith("l:/"))
            {
                string protocol = message.Substring(3);
                // The first slash after the prefix ends the key, so keys cannot contain '/' but
                // values can: "l:/sessionname/A/B" gives key "sessionname" and value "A/B". A
                // message with no slash is dropped.
                int indexOfSlash = protocol.IndexOf('/');
                if (indexOfSlash < 0)
                {
                    return;
                }

                StaticString key = protocol.Substring(0, indexOfSlash);
                string value = protocol.Substring(indexOfSlash + 1);
                // Received values are stored and announced but never re-sent or forwarded to the
                // API, so a replicated change is not sent back out through chat.
                this.SetLobbyDataInternal(key, value, false, false);
            }
        }
    }
}
