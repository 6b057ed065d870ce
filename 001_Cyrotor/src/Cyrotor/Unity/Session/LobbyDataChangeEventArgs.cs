/*
 * Event data for one lobby data change: the StaticString key and its new string value, which is
 * null when the key was removed.
 */
namespace Cyrotor.Unity.Session
{
    using System;

    public class LobbyDataChangeEventArgs : EventArgs
    {
        public LobbyDataChangeEventArgs()
        {
        }

        public LobbyDataChangeEventArgs(StaticString key, string data)
        {
            this.Key = key;
            this.Data = data;
        }

        public string Data { get; private set; }

        public StaticString Key { get; private set; }
    }
}
