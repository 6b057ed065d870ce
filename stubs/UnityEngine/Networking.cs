// Stand-in for the Unity engine: WWW, for files on this machine only (a file:// address is read; any other answers with an error).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) bytes = File.ReadAllBytes(uri.LocalPath);
                else error = "Network is not available: " + url;
            }
            catch (Exception e) { error = e.Message; }
        }
        /// <summary>
        /// The post data and headers are ignored in this stub, which only reads the address;
        /// Unity's WWW sends a POST request with them.
        /// </summary>
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }
        public string url { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public string error { get; }
        public bool isDone => true;
        public float progress => 1f;
        public int bytesDownloaded => bytes.Length;
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public MovieTexture movie => new MovieTexture();
        public AudioClip audioClip => null;
        public AssetBundle assetBundle => AssetBundle.LoadFromMemory(bytes);
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}
