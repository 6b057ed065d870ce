using System;

/// <summary>
/// Event raised during a battle simulation. It forwards sub-instructions to its own report
/// instruction when it has one, else to the container it was given.
/// </summary>
public class BattleSimulationEvent : IDisposable, IEncounterReportInstructionsContainer
{
    #region Constructors and Destructor

    /// <Summary>
    /// Initializes a new instance of the <see cref="BattleSimulationEvent"/> class.
    /// </Summary>
    /// <param name="type">The type of the raised event.</param>
    /// <param name="initiator">The initiator of the event.</param>
    /// <param name="target">The target of the event, may be null.</param>
    /// <param name="startTime">The raise time of the event.</param>
    /// <param name="instructionsContainer">The instruction's container, may be null.</param>
    /// <param name="generateEventInstruction">Whether to generate aso the associated report instruction.</param>
    /// <param name="associatedActionId">The id of the action tag associated to the event.</param>
    public BattleSimulationEvent(EncounterEventType type, IBattleSimulationEntity initiator, IBattleSimulationEntity target, double startTime, IEncounterReportInstructionsContainer instructionsContainer, bool generateEventInstruction = true, uint associatedActionId = 0)
    {
        this.Type = type;
        this.Initiator = initiator;
        this.Target = target;
        this.StartTime = startTime;
        this.InstructionsContainer = instructionsContainer;

        if (generateEventInstruction == true)
        {
            this.AssociatedInstruction = new EncounterReportInstruction_Event(this.StartTime, this.Type, this.Initiator, this.Target, associatedActionId);
        }
    }

    #endregion

    #region Properties

    /// <summary>Gets the type of the raised event.</summary>
    public EncounterEventType Type { get; private set; }

    /// <summary>Gets the initiator of the event.</summary>
    public IBattleSimulationEntity Initiator { get; private set; }

    /// <summary>Gets the target of the event.</summary>
    public IBattleSimulationEntity Target { get; private set; }

    /// <summary>Gets the raise time of the event.</summary>
    public double StartTime { get; private set; }

    /// <summary>Gets the instruction associated to the event.</summary>
    public EncounterReportInstruction AssociatedInstruction { get; private set; }

    /// <summary>Gets the report instructions container associated with this event.</summary>
    public IEncounterReportInstructionsContainer InstructionsContainer { get; private set; }

    /// <summary>
    /// Same priority as AddInstruction: the event's own instruction first, then the container.
    /// Gives 0.0 when the event has neither.
    /// </summary>
    public double LastInstructionStartTime
    {
        get
        {
            if (this.AssociatedInstruction != null)
            {
                 return this.AssociatedInstruction.LastInstructionStartTime;
            }
            else if (this.InstructionsContainer != null)
            {
                return this.InstructionsContainer.LastInstructionStartTime;
            }
            return 0.0;
        }
    }
    #endregion

    #region Public Methods

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <Summary>
    /// Adds an instruction to the container
    /// </Summary>
    /// <param name="instruction">The instruction to be added.</param>
    public void AddInstruction(EncounterReportInstruction instruction)
    {
        // With neither an associated instruction nor a container, the instruction is dropped and
        // only a warning is logged.
        if (this.AssociatedInstruction != null)
        {
            this.AssociatedInstruction.AddInstruction(instruction);
        }
        else if (this.InstructionsContainer != null)
        {
            this.InstructionsContainer.AddInstruction(instruction);
        }
        else
        {
			Encounter.LogWarning("The event {0} cannot support sub instructions", this.Type);
        }
    }

    /// <summary>
    /// The time is padded to three integer digits and two decimals, e.g. 5.5 gives "005.50".
    /// </summary>
    public override string ToString()
    {
        if (this.Initiator != null)
        {
            if (this.Target != null)
            {
                return string.Format("{0:000.00}: {1} raised by {2} on {3}", this.StartTime, this.Type, this.Initiator.Name, this.Target.Name);
            }

            return string.Format("{0:000.00}: {1} raised by {2}", this.StartTime, this.Type, this.Initiator.Name);
        }

        if (this.Target != null)
        {
            return string.Format("{0:000.00}: {1} raised on {2}", this.StartTime, this.Type, this.Target.Name);
        }
        return string.Format("{0:000.00}: {1}", this.StartTime, this.Type);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only the entity and instruction references are released. InstructionsContainer is kept, so
    /// LastInstructionStartTime and AddInstruction still reach it after disposal.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }

        if (disposing == true)
        {
            this.Initiator = null;
            this.Target = null;
            this.AssociatedInstruction = null;

            this.disposed = true;
        }
    }
    #endregion

    #region Fields

    bool disposed;
    #endregion
}
