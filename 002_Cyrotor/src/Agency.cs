/*
 * Agency base for the game layer; it keeps the owning Empire in a typed field for subclasses.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

public class Agency : global::Cyrotor.Unity.Game.Agency
{
    /// <summary>
    /// Same object that was passed to the base constructor, kept as Empire so that subclasses can
    /// use it without a cast.
    /// </summary>
    protected Empire empire;

    public Agency(Empire owner) : base(owner)
    {
        this.empire = owner;
    }
}
