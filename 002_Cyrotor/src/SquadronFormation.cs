/*
 * Tracks which formation definition a squadron uses and which of its patterns applies. The pattern
 * chosen is the first one valid for the squadron's FormationPrerequisiteContext, and each Update
 * checks it again, keeping it while it stays valid. Each change of pattern through the property
 * raises FormationPatternDefinitionChanged with the current definition and the InstantTransition
 * flag from the last SetFormationDefinition call. A default definition can be kept and restored
 * with ResetFormationDefinition.
 */
using System;

using Cyrotor;

using UnityEngine;

public class SquadronFormation : ISquadronFormation, IDisposable
{
    #region Events

    public event EventHandler<SquadronFormationPatternDefinitionChangedEventArgs> FormationPatternDefinitionChanged;

    #endregion

    #region Constructors and Destructor
    public SquadronFormation(ISquadron squadron)
    {
        if (squadron == null)
        {
            throw new ArgumentNullException("squadron");
        }

        this.Squadron = squadron;
    }

    public SquadronFormation(SquadronFormationDefinition defaultFormationDefinition, ISquadron squadron)
        : this(squadron)
    {
        if (defaultFormationDefinition == null)
        {
            throw new ArgumentNullException("defaultFormationDefinition");
        }

        this.defaultFormationDefinition = defaultFormationDefinition;
        // Runs inside the constructor, before any handler can subscribe, so the first pattern is
        // chosen with no listener.
        this.ResetFormationDefinition();
    }
    #endregion

    #region Properties

    /// <summary>Gets the squadron using this formation.</summary>
    public ISquadron Squadron { get; private set; }

    /// <summary>Gets whether the transition between the current formation and a new one is instant.</summary>
    public bool InstantTransition { get; private set; }

    public Vector3 Position { get; set; }

    public Quaternion Rotation { get; set; }

    public SquadronFormationPatternDefinition CurrentFormationPatternDefinition
    { 
        get
        {
            return this.currentFormationPatternDefinition;
        }
        private set
        {
            // Assigning the same pattern raises nothing, while assigning null after a pattern does
            // raise the event.
            if (this.currentFormationPatternDefinition == value)
            {
                return;
            }

            this.currentFormationPatternDefinition = value;
            this.OnFormationPatternDefinitionChanged(this.currentFormationDefinition, this.currentFormationPatternDefinition, this.InstantTransition);
        }
    }
    #endregion

    #region Public Methods

    public void Dispose()
    {
        this.Dispose(true);
    }

    public void ResetFormationDefinition(bool instantTransition = false)
    {
        // Does nothing when no default was given, as with the constructor that takes only a
        // squadron.
        this.SetFormationDefinition(this.defaultFormationDefinition, instantTransition);
    }

    public void SetDefaultFormationDefinition(SquadronFormationDefinition formationDefinition, bool applyDefaultFormation = false)
    {
        this.defaultFormationDefinition = formationDefinition;
        if (applyDefaultFormation == true)
        {
            // Applying through this method always uses an instant transition.
            this.ResetFormationDefinition(true);
        }
    }

    public void SetFormationDefinition(SquadronFormationDefinition formationDefinition, bool instantTransition)
    {
        if (formationDefinition == null)
        {
            return;
        }

        // The flag is stored even when the definition is unchanged, so it applies to the next
        // pattern change that Update detects.
        this.InstantTransition = instantTransition;
        if (this.currentFormationDefinition == formationDefinition)
        {
            return;
        }
        this.currentFormationDefinition = formationDefinition;
        // The field is cleared directly, not through the property, so no event fires for the null
        // in between. UpdateCurrentPattern then picks a pattern and raises the event if it finds
        // one.
        this.currentFormationPatternDefinition = null;

        this.UpdateCurrentPattern();
    }

    public void Update(double currentTime)
    {
        this.UpdateCurrentPattern();
    }
    
    public void UpdateCurrentPattern()
    {
        if (this.currentFormationDefinition == null)
        {
            return;
        }

        // A pattern that still meets its prerequisites is kept, even if an earlier one in the
        // definition has become valid.
        if (this.CurrentFormationPatternDefinition != null &&
            this.CurrentFormationPatternDefinition.IsValid(this.Squadron.FormationPrerequisiteContext) == true)
        {
            return;
        }

        this.CurrentFormationPatternDefinition = this.currentFormationDefinition.GetFirstValidPattern(this.Squadron.FormationPrerequisiteContext);
        if (this.CurrentFormationPatternDefinition == null)
        {
            // When no pattern qualifies, the current one stays null, and each later Update
            // searches and logs this error again.
            Data.LogError("No valid pattern has been found in the formation {0}. The patterns prerequisites may be too restrictive.",
                          this.currentFormationDefinition.Name);
        }
    }
    #endregion

    #region Private Methods

    private void OnFormationPatternDefinitionChanged(SquadronFormationDefinition formationDefinition,
                                                     SquadronFormationPatternDefinition newFormationPatternDefinition,
                                                     bool instantTransition)
    {
        if (this.FormationPatternDefinitionChanged != null)
        {
            this.FormationPatternDefinitionChanged(this, new SquadronFormationPatternDefinitionChangedEventArgs(formationDefinition, 
                                                                                                                newFormationPatternDefinition,
                                                                                                                instantTransition));
        }
    }

    private void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }

        if (disposing == true)
        {
            // References are cleared directly, so no change event is raised during disposal.
            this.defaultFormationDefinition = null;
            this.currentFormationDefinition = null;
            this.currentFormationPatternDefinition = null;
            this.Squadron = null;

            this.disposed = true;
        }

    }
    #endregion

    #region Fields

    bool disposed;

    SquadronFormationDefinition currentFormationDefinition;
    SquadronFormationDefinition defaultFormationDefinition;
    SquadronFormationPatternDefinition currentFormationPatternDefinition;
    #endregion
}
