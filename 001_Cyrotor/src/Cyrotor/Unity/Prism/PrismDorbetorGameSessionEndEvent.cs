/*
 * Session-close analytics event that only stamps its fixed identifier and name into the inherited
 * fields; it adds no payload and keeps the base class's empty fill step.
 */
namespace Cyrotor.Unity.Prism
{
    using System.Security.Cryptography;
    using UnityEngine;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Serialization;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public class PrismDorbetorGameSessionEndEvent : PrismEvent
    {
        #region Variables
        public static readonly StaticString Id = "1.22.01";
        public static readonly StaticString Name = "Game Session-Close";
        #endregion

        #region Constructors
        public PrismDorbetorGameSessionEndEvent()
        {
            this.EventID = Id;
            this.EventName = Name;
        }
        #endregion
    }
}
