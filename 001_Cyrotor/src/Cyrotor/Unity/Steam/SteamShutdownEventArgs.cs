/*
 * Event data with no payload; raising it passes only the sender.
 */
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamShutdownEventArgs : EventArgs
    {
    }
}
