using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Prism;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;

/// <summary>
/// Specifies a game quit event.
/// </summary>
public class PrismGameQuitEvent : PrismGameEvent
{
    #region Constant Fields
    /// <summary>
    /// Specifies the id of the prism event related to quitting a game.
    /// </summary>
    public static readonly StaticString Id = (StaticString)"5.16.01";

    /// <summary>
    /// Specifies the name of the prism event related to quitting a game.
    /// </summary>
    public static readonly StaticString Name = (StaticString)"Game Quit";
    #endregion

    #region Fields
    [JsonProperty("turn")]
    public int Turn;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="PrismGameQuitEvent"/> class.
    /// </summary>
    public PrismGameQuitEvent()
    {
        EventID = Id;
        EventName = Name;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Does not call base.FillCoroutine, so Game, Empire and GameID are not looked up and Turn is
    /// not filled here.
    /// </summary>
    public override IEnumerator FillCoroutine()
    {
        yield break;
    }

    #endregion Methods
}
