/*
 * Session-open analytics event that, beyond the inherited identifiers, carries hardware and
 * application details serialized under the JSON names on its fields. The constructor sets the
 * fixed identifier and name, and FillCoroutine must then run to populate the payload from Unity's
 * SystemInfo and from a hash of application properties.
 */
namespace Cyrotor.Unity.Prism
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;
    using Cyrotor.Unity.Framework;
    using Application = UnityEngine.Application;
    using Cyrotor.Serialization;

    using Cyrotor.Unity.Gui;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public class PrismDorbetorGameSessionStartEvent : PrismEvent
    {
        #region Variables
        public static readonly StaticString Id = "1.21.01";
        public static readonly StaticString Name = "Game Session-Open";

        [JsonProperty(PropertyName = "crc")]
        public string Crc;

        [JsonProperty(PropertyName = "hwid")]
        public string Hwid;

        [JsonProperty(PropertyName = "system_os")]
        public string SystemOs;

        [JsonProperty(PropertyName = "system_processor")]
        public string SystemProcessor;

        [JsonProperty(PropertyName = "system_memory")]
        public string SystemMemory;

        [JsonProperty(PropertyName = "system_display")]
        public string SystemDisplay;

        [JsonProperty(PropertyName = "system_display_memory")]
        public string SystemDisplayMemory;

        #endregion

        #region Constructors
        public PrismDorbetorGameSessionStartEvent()
        {
            this.EventID = Id;
            this.EventName = Name;
        }
        #endregion

        /// <summary>
        /// Concatenates the genuine flags, product name, framework version and Unity version into
        /// one string, takes its MD5 over ASCII bytes, and renders the digest as 32 uppercase hex
        /// characters with the dashes removed; the initial placeholder is always overwritten.
        /// </summary>
        private string AppHash
        {
            get
            {
                string Hash = "Unknown App Hash";
                MD5CryptoServiceProvider CSP = new MD5CryptoServiceProvider();
                string HashString =
                    Application.genuine.ToString() +
                    Application.productName +
                    Cyrotor.Unity.Framework.Application.Version +
                    Application.unityVersion +
                    Application.genuineCheckAvailable.ToString();

                ASCIIEncoding enc = new ASCIIEncoding();

                byte[] bytes = enc.GetBytes(HashString);

                Hash = BitConverter.ToString(CSP.ComputeHash(bytes)).Replace("-", string.Empty);
                return Hash;
            }
        }

        private string SystemFingerPrint
        {
            get
            {
                return SystemInfo.deviceUniqueIdentifier;
            }
        }

        public override IEnumerator FillCoroutine()
        {
            this.SystemProcessor = SystemInfo.processorType;
            // SystemInfo reports megabytes, so multiplying by 1048576 as a long gives bytes
            // without int overflow; for example, 8192 becomes 8589934592.
            this.SystemMemory = (SystemInfo.systemMemorySize * 1048576L).ToString();//(long) in bytes
            this.SystemOs = SystemInfo.operatingSystem;
            this.SystemDisplay = SystemInfo.graphicsDeviceName;
            this.SystemDisplayMemory = (SystemInfo.graphicsMemorySize * 1048576L).ToString();;//MB in bytes;
            this.Hwid = this.SystemFingerPrint;

            // File Size
            long fileSize = 0;
            // The relative path resolves against the process's current directory, and a missing
            // file leaves the size at 0.
            var steam_api64FileInfo = new FileInfo("steam_api64.dll");
            if (steam_api64FileInfo.Exists)
            {
                fileSize = steam_api64FileInfo.Length;
            }

            // Crc joins the hash, the version and that file size with commas, giving
            // "<hash>,<version>,0" when the file is absent.
            this.Crc = this.AppHash + "," + Cyrotor.Unity.Framework.Application.Version + "," + fileSize;

            // Filling completes within a single frame; this one yield only satisfies the iterator
            // signature.
            yield return null;
        }
    }
}
