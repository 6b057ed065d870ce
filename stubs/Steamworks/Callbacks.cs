// Stand-in for the Steamworks interop's callback handles: Callback holds one registration and ends it when
// disposed, Callbacks holds several. With Steam not running, none of them is ever called.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
    public sealed class Callback : IDisposable
    {
        private IntPtr handle;

        public Callback(IntPtr handle)
        {
            this.handle = handle;
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                SteamAPI.UnregisterCallback(this.handle);
                this.handle = IntPtr.Zero;
            }
        }
    }

    public sealed class Callbacks
    {
        private readonly List<IntPtr> handles = new List<IntPtr>();

        public void Bind(IntPtr handle)
        {
            this.handles.Add(handle);
        }

        public void UnbindAll()
        {
            foreach (IntPtr handle in this.handles)
            {
                SteamAPI.UnregisterCallback(handle);
            }

            this.handles.Clear();
        }
    }
}
