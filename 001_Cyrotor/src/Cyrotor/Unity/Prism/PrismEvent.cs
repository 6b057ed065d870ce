/*
 * Base for analytics events, holding the identifiers every event shares and exposing them both to
 * Newtonsoft JSON through JsonProperty names and to the framework serializer through
 * SerializeAttributes. Subclasses set EventID and EventName in their constructors and may override
 * FillCoroutine to gather payload before sending, while the JsonIgnore properties act as flags
 * kept out of the JSON output.
 */
namespace Cyrotor.Unity.Prism
{
    using System.Security.Cryptography;
    using System.Collections;
    using System.Collections.Generic;
    
    using UnityEngine;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Serialization;

    using Cyrotor.Unity.Gui;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public abstract class PrismEvent : ISerializable
    {
        #region Variables

        [JsonProperty(PropertyName = "eventID")]
        public string EventID;

        [JsonProperty(PropertyName = "eventName")]
        public string EventName;

        [JsonProperty(PropertyName = "steamID")]
        public string SteamID;

        [JsonProperty(PropertyName = "gamecode")]
        public string Gamecode;

        [JsonProperty(PropertyName = "sessionID")]
        public string SessionID;

        [JsonProperty(PropertyName = "eventTimestampClient")]
        public string EventTimestampClient;

        #endregion

        public PrismEvent()
        {
        }

        /// <summary>
        /// Each field is reassigned from the serializer's return value, so whatever the serializer
        /// hands back replaces the field.
        /// </summary>
        public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.EventID = serializer.SerializeAttribute<string>("EventID", this.EventID);
            this.EventName = serializer.SerializeAttribute<string>("EventName", this.EventName);
            this.SteamID = serializer.SerializeAttribute<string>("SteamID", this.SteamID);
            this.Gamecode = serializer.SerializeAttribute<string>("Gamecode", this.Gamecode);
            this.SessionID = serializer.SerializeAttribute<string>("SessionID", this.SessionID);
            this.EventTimestampClient = serializer.SerializeAttribute<string>("eventID", this.EventTimestampClient);
        }

        /// <summary>
        /// Writes no child elements, so subclass fields reach this serializer only if a subclass
        /// overrides this method.
        /// </summary>
        public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        #region Properties

        /// <summary>
        /// Both flags default to false, subclasses override them to change that, and JsonIgnore
        /// keeps them out of the JSON payload.
        /// </summary>
        [JsonIgnore]
        public virtual bool Serialized { get { return false; } }

        /// <summary>
        /// Gets a value indicating if this instance of <see cref="PrismEvent"/> should be destroyed after being sent to PrismTrackManager.
        /// </summary>
        [JsonIgnore]
        public virtual bool DestroyAfterSending { get { return false; } }

        /// <summary>
        /// Gets the <see cref="PrismManager"/> identifier.
        /// </summary>
        [JsonIgnore]
        public string PrismManagerIdentifier { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// The default fill ends immediately, so events without a payload need no override.
        /// </summary>
        public virtual IEnumerator FillCoroutine()
        {
            yield break;
        }

        #endregion
    }
}
