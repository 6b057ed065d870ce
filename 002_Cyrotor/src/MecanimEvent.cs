/*
 * Describes timed animation events and fires them. Each MecanimEvent sits at a normalized time
 * inside an animator state. Its flag bits choose what it does: post audio on emitters, start or
 * stop particle effects, invoke a reflected method, or toggle a GameObject. MecanimEventData holds
 * serialized event lists keyed by controller, layer and state hash. Its Awake builds a nested
 * lookup and calls Load on every event so that method entries can bind to a component in the
 * hierarchy. AddMecanimEvents then collects the events in a time window whose Condition passes,
 * and the caller calls Execute on each one.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;
using UnityEngine.Serialization;

#endregion

[Serializable]
public class MecanimEvent : ICloneable
{
    /// <summary>
    /// Bit flags, so one event can do several kinds of work and each check below tests a single
    /// bit. For example, TypeFlags 5 (SFX|Method) runs the SFX entries and the method but skips VFX
    /// and activation.
    /// </summary>
    [Flags]
    public enum EventFlags
    {
        SFX = 1,
        VFX = 2,
        Method = 4,
        GameObjectActivation = 8
    }

    /// <summary>
    /// Position within one loop of the state, checked against in-loop windows in AddMecanimEvents.
    /// The interpreter passes windows from 0 up to 1.00001, so values from 0 through 1 can fire.
    /// </summary>
    public float NormalizedTime;

    /// <summary>
    /// Tested before the event is collected. The constructor creates an empty one, which always
    /// passes.
    /// </summary>
    public EventCondition Condition;

    public bool Critical;

    public EventFlags TypeFlags;

    // Sound

    public AudioMaterial SFXAudioMaterial;
    /// <summary>
    /// Flat material and emitter list that RepairSFX folds into a single SFXEntry. Execute and
    /// IsValid read only SFXEntries.
    /// </summary>
    public List<AudioEmitter> SFXAudioEmitters;
    public List<SFXEntry> SFXEntries;

    // Visual Effects
    public List<VFXEntry> VFXEntries;

    // Method
    public MethodEntry Method;

    public GameObjectActivationEntry GameObjectActivation;

    /// <summary>
    /// True when at least one SFX or VFX entry under a set flag reports valid. Method and
    /// GameObjectActivation parts never affect the result, so an event with only those flags
    /// reports false.
    /// </summary>
    public bool IsValid

    {
        get
        {
            bool result = false;
            if ((this.TypeFlags & EventFlags.SFX) == EventFlags.SFX && this.SFXEntries != null)
            {
                for (int i = 0; i < this.SFXEntries.Count; i++)
                {
                    if (this.SFXEntries[i].IsValid)
                    {
                        result = true;
                        break;
                    }
                }
            }
            if ((this.TypeFlags & EventFlags.VFX) == EventFlags.VFX && this.VFXEntries != null)
            {
                for (int i = 0; i < this.VFXEntries.Count; i++)
                {
                    if (this.VFXEntries[i].IsValid)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Condition is created here so that AddMecanimEvents can call Condition.Test on a new event
    /// without a null check.
    /// </summary>
    public MecanimEvent()
    {
        Condition = new EventCondition();
    }

    /// <summary>
    /// Creates the list on first use, because a new or deserialized event may have none.
    /// </summary>
    public void AddVFXEntry(VFXEntry vfxEntry)
    {
        if (VFXEntries == null)
        {
            VFXEntries = new List<VFXEntry>();
        }
        VFXEntries.Add(vfxEntry);
    }

    public void AddSFXEntry(SFXEntry sfxEntry)
    {
        if (SFXEntries == null)
        {
            SFXEntries = new List<SFXEntry>();
        }
        SFXEntries.Add(sfxEntry);
    }

    /// <summary>
    /// Builds one SFXEntry from SFXAudioMaterial and every item of SFXAudioEmitters. It does so
    /// only when the SFX bit is set and SFXEntries is null or empty, so once any entry exists
    /// further calls do nothing. The flat fields are left in place.
    /// </summary>
    public void RepairSFX()
    {
        if ((this.TypeFlags & EventFlags.SFX) == EventFlags.SFX)
        {
            if (this.SFXEntries != null && this.SFXEntries.Count > 0)
                return;
            // A null SFXAudioMaterial is copied as is, which gives an entry whose IsValid is
            // false.
            var sfxEntry = new SFXEntry();
            sfxEntry.AudioMaterial = this.SFXAudioMaterial;

            if (this.SFXAudioEmitters != null)
            {
                for (int i = 0; i < this.SFXAudioEmitters.Count; i++)
                {
                    sfxEntry.AddAudioEmitter(this.SFXAudioEmitters[i]);
                }
            }

            this.AddSFXEntry(sfxEntry);
        }
    }

    /// <summary>
    /// Called from MecanimEventData.Awake for every stored event. Only the method entry needs
    /// binding, and it is bound even when the Method flag is clear.
    /// </summary>
    public void Load(MecanimEventData owner)
    {
        if (this.Method != null)
        {
            this.Method.Load(owner);
        }
    }

    /// <summary>
    /// Runs the parts in a fixed order: SFX, VFX, method, then activation. Each part runs only when
    /// its bit is set and its data is non-null, and each entry's own Execute skips it when invalid.
    /// </summary>
    public void Execute()
    {
        if ((this.TypeFlags & EventFlags.SFX) == EventFlags.SFX && this.SFXEntries != null)
        {
            for (int i = 0; i < this.SFXEntries.Count; i++)
                this.SFXEntries[i].Execute();
        }
        
        if ((this.TypeFlags & EventFlags.VFX) == EventFlags.VFX && this.VFXEntries != null)
        {
            for (int i = 0; i < this.VFXEntries.Count; i++)
                this.VFXEntries[i].Execute();
        }
        
        if ((this.TypeFlags & EventFlags.Method) == EventFlags.Method && this.Method != null)
        {
            this.Method.Execute();
        }

        if ((this.TypeFlags & EventFlags.GameObjectActivation) == EventFlags.GameObjectActivation && this.GameObjectActivation != null)
        {
            this.GameObjectActivation.Execute();
        }
    }

    /// <summary>
    /// Compares time, Critical and flags, then only the parts whose flag is set, so data under a
    /// cleared flag is ignored and Condition is never compared. Times within 1e-5 count as equal,
    /// for example 0.5 and 0.500004.
    /// </summary>
    public bool Equals(MecanimEvent other)
    {
        if (other == null)
        {
            return false;
        }

        if (Mathf.Abs(this.NormalizedTime - other.NormalizedTime) > 1e-5f)
        {
            return false;
        }

        if (this.Critical != other.Critical)
        {
            return false;
        }

        if (this.TypeFlags != other.TypeFlags)
        {
            return false;
        }

        if ((this.TypeFlags & EventFlags.SFX) == EventFlags.SFX)
        {
            if (this.SFXEntries == null)
            {
                if (other.SFXEntries != null)
                {
                    return false;
                }
            }
            else
            {
                // Lists must match in length and in order, so the same entries in a different
                // order compare unequal.
                if (other.SFXEntries == null || this.SFXEntries.Count != other.SFXEntries.Count)
                { 
                    return false;
                }

                for (int i = 0; i < this.SFXEntries.Count; i++)
                {
                    if (!this.SFXEntries[i].Equals(other.SFXEntries[i]))
                    {
                        return false;
                    }
                }
            }
        }

        if ((this.TypeFlags & EventFlags.VFX) == EventFlags.VFX)
        {
            if (this.VFXEntries == null)
            {
                if (other.VFXEntries != null)
                {
                    return false;
                }
            }
            else
            {
                if (other.VFXEntries == null || this.VFXEntries.Count != other.VFXEntries.Count)
                {
                    return false;
                }

                for (int i = 0; i < this.VFXEntries.Count; i++)
                {
                    if (!this.VFXEntries[i].Equals(other.VFXEntries[i]))
                    {
                        return false;
                    }
                }
            }
        }

        // Method parts go through StrictlyEquals, so the parameter values must match as well as
        // the type name and method name.
        if ((this.TypeFlags & EventFlags.Method) == EventFlags.Method)
        {
            if (this.Method == null)
            {
                if (other.Method != null)
                {
                    return false;
                }
            }
            else if (other.Method == null || !this.Method.StrictlyEquals(other.Method))
            {
                return false;
            }
        }

        // Delegates to GameObjectActivationEntry.Equals, which compares the action and then the
        // target object.
        if ((this.TypeFlags & EventFlags.GameObjectActivation) == EventFlags.GameObjectActivation)
        {
            if (this.GameObjectActivation == null)
            {
                if (other.GameObjectActivation != null)
                {
                    return false;
                }
            }
            else if (!this.GameObjectActivation.Equals(other.GameObjectActivation))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Copies the entry lists, the method entry, the activation entry and the condition, so edits
    /// to the clone leave the source intact. The Unity objects these entries point at (emitters,
    /// particle components, GameObjects) are shared. SFXAudioEmitters stays the same list instance
    /// as in the source, because only MemberwiseClone touches it.
    /// </summary>
    public object Clone()
    {
        var mecanimEvent = (MecanimEvent)MemberwiseClone();

        if (this.VFXEntries != null)
        {
            mecanimEvent.VFXEntries = new List<VFXEntry>(this.VFXEntries.Count);
            for (int i = 0; i < this.VFXEntries.Count; i++)
            {
                mecanimEvent.VFXEntries.Add((VFXEntry)this.VFXEntries[i].Clone());
            }
        }

        if (this.SFXEntries != null)
        {
            mecanimEvent.SFXEntries = new List<SFXEntry>(this.SFXEntries.Count);
            for (int i = 0; i < this.SFXEntries.Count; i++)
            {
                mecanimEvent.SFXEntries.Add((SFXEntry)this.SFXEntries[i].Clone());
            }
        }

        if (this.Method != null)
        {
            mecanimEvent.Method = (MethodEntry)this.Method.Clone();
        }

        if (this.GameObjectActivation != null)
        {
            mecanimEvent.GameObjectActivation = (GameObjectActivationEntry)this.GameObjectActivation.Clone();
        }

        if (this.Condition != null)
        {
            mecanimEvent.Condition = (EventCondition)this.Condition.Clone();
        }

        return mecanimEvent;
    }

    public override string ToString()
    {
        string result = string.Empty;

        if ((this.TypeFlags & EventFlags.VFX) == EventFlags.VFX)
        {
            if (this.VFXEntries == null || this.VFXEntries.Count == 0)
            {
                result += "[VFX: Undefined] - ";
            }
            else
            {
                for (int i = 0; i < this.VFXEntries.Count; i++)
                {
                    result += this.VFXEntries[i].ToString();
                }
                // Each entry's own label already ends in a space, so several entries run together
                // before this single separator.
                result += "- ";
            }
        }

        if ((this.TypeFlags & EventFlags.SFX) == EventFlags.SFX)
        {
            if (this.SFXEntries == null || this.SFXEntries.Count == 0)
            {
                result += "[SFX: Undefined] - ";
            }
            else
            {
                for (int i = 0; i < this.SFXEntries.Count; i++)
                {
                    result += this.SFXEntries[i].ToString();
                }
                result += "- ";
            }
        }

        if ((this.TypeFlags & EventFlags.Method) == EventFlags.Method)
        {
            if (this.Method != null)
            {
                result += this.Method.ToString();
            }
            else
            {
                result += "[Method: Undefined] - ";
            }
        }

        if ((this.TypeFlags & EventFlags.GameObjectActivation) == EventFlags.GameObjectActivation)
        {
            if (this.GameObjectActivation != null)
            {
                result += this.GameObjectActivation.ToString();
            }
            else
            {
                result += "[GameObject: Undefined] - ";
            }
        }

        return result + string.Format("@{0}", this.NormalizedTime.ToString("0.0000"));
    }

    /// <summary>
    /// Comparison between the animator parameter and the entry's stored value. Int parameters use
    /// all six modes, Float only GreaterThan and LessThan, and Boolean none.
    /// </summary>
    public enum EventConditionModes
    {
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterEqualThan,
        LessEqualThan
    }

    /// <summary>
    /// List of parameter checks joined by AND: the first failing entry makes Test return false.
    /// </summary>
    [Serializable]
    public class EventCondition : ICloneable
    {
        public List<EventConditionEntry> Conditions = new List<EventConditionEntry>();

        public object Clone()
        {
            var eventCondition = (EventCondition)this.MemberwiseClone();
            // Each entry is copied so that the clone's list can be edited on its own. Conditions
            // is read without a null check here; the field initializer creates it.
            eventCondition.Conditions = new List<EventConditionEntry>(this.Conditions.Count);
            for (int i = 0; i < this.Conditions.Count; i++)
            {
                eventCondition.Conditions.Add((EventConditionEntry)this.Conditions[i].Clone());
            }

            return eventCondition;
        }

        /// <summary>
        /// Returns true for an empty list. Otherwise it reads each named parameter from the
        /// animator and returns false at the first mismatch. Entries with a null or empty
        /// ConditionParam are skipped, so a list holding only such entries passes.
        /// </summary>
        public bool Test(Animator animator)
        {
            if (this.Conditions.Count == 0)
            {
                return true;
            }

            foreach (EventConditionEntry coditionEntry in this.Conditions)
            {
                if (string.IsNullOrEmpty(coditionEntry.ConditionParam))
                {
                    // Don't test invalid params, continue to the next entry
                    continue;
                }

                switch (coditionEntry.ConditionParamType)
                {
                    case EventConditionParamTypes.Int:
                        {
                            int value = animator.GetInteger(coditionEntry.ConditionParam);
                            switch (coditionEntry.ConditionMode)
                            {
                                case EventConditionModes.Equal:
                                    if (value != coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.NotEqual:
                                    if (value == coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.GreaterThan:
                                    // GreaterThan fails when value <= target. With IntValue 3, a
                                    // parameter of 3 fails and 4 passes.
                                    if (value <= coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.LessThan:
                                    if (value >= coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.GreaterEqualThan:
                                    if (value < coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.LessEqualThan:
                                    if (value > coditionEntry.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                            }
                        }
                        break;

                    case EventConditionParamTypes.Float:
                        {
                            float val = animator.GetFloat(coditionEntry.ConditionParam);
                            // Only the two strict comparisons are checked for floats; any other
                            // mode leaves the entry passing.
                            switch (coditionEntry.ConditionMode)
                            {
                                case EventConditionModes.GreaterThan:
                                    if (val <= coditionEntry.FloatValue)
                                    {
                                        return false;
                                    }
                                    break;

                                case EventConditionModes.LessThan:
                                    if (val >= coditionEntry.FloatValue)
                                    {
                                        return false;
                                    }
                                    break;
                            }
                        }
                        break;

                    case EventConditionParamTypes.Boolean:
                        {
                            // ConditionMode is ignored for booleans; the parameter must equal
                            // BoolValue.
                            bool val = animator.GetBool(coditionEntry.ConditionParam);
                            if (val != coditionEntry.BoolValue)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }

            return true;
        }
    }

    public enum EventConditionParamTypes
    {
        Int,
        Float,
        Boolean
    }

    /// <summary>
    /// One parameter check. ConditionParamType picks which of FloatValue, IntValue or BoolValue is
    /// used, and the other two are ignored.
    /// </summary>
    [Serializable]
    public class EventConditionEntry : ICloneable
    {
        public string ConditionParam;
        public EventConditionParamTypes ConditionParamType;
        public EventConditionModes ConditionMode;
        public float FloatValue;
        public int IntValue;
        public bool BoolValue;

        public object Clone()
        {
            // All fields are value types or strings, so a memberwise copy is a complete copy.
            var eventConditionEntry = (EventConditionEntry)this.MemberwiseClone();
            return eventConditionEntry;
        }
    }

    /// <summary>
    /// Posts one audio material on each emitter in a list.
    /// </summary>
    [Serializable]
    public class SFXEntry : ICloneable
    {
        public AudioMaterial AudioMaterial;
        public List<AudioEmitter> AudioEmitters;

        public bool IsValid
        {
            get
            {
                return this.AudioMaterial != null && this.AudioEmitters != null && this.AudioEmitters.Count > 0;
            }
        }

        public void Execute()
        {
            // IsValid already covers the material and list checks. A null slot inside the list is
            // logged with its index and skipped, and the remaining emitters still post.
            if (this.IsValid && this.AudioMaterial != null && this.AudioEmitters != null)
            {
                for (int i = 0; i < this.AudioEmitters.Count; i++)
                {
                    if (this.AudioEmitters[i] != null)
                    {
                        this.AudioEmitters[i].PostEvent(this.AudioMaterial);
                    }
                    else
                    {
                        Audio.LogWarning("In [{0}] the AudioEmitters[{1}] is null", ToString(), i);
                    }
                }
            }
        }

        public void AddAudioEmitter(AudioEmitter audioEmitter)
        {
            if (this.AudioEmitters == null)
            {
                this.AudioEmitters = new List<AudioEmitter>();
            }

            this.AudioEmitters.Add(audioEmitter);
        }

        /// <summary>
        /// Compares the material and the emitter lists by reference, element by element in order.
        /// other must not be null.
        /// </summary>
        public bool Equals(SFXEntry other)
        {
            if (this.AudioMaterial != other.AudioMaterial)
            {
                return false;
            }

            if (this.AudioEmitters == null)
            {
                if (other.AudioEmitters != null)
                {
                    return false;
                }
            }
            else
            {
                if (other.AudioEmitters == null || this.AudioEmitters.Count != other.AudioEmitters.Count)
                {
                    return false;
                }

                for (int i = 0; i < this.AudioEmitters.Count; i++)
                {
                    if (this.AudioEmitters[i] != other.AudioEmitters[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the emitter list so the clone can add or remove emitters; the emitters themselves
        /// are shared.
        /// </summary>
        public object Clone()
        {
            var sfxEntry = (SFXEntry)this.MemberwiseClone();

            if (this.AudioEmitters != null)
            {
                sfxEntry.AudioEmitters = new List<AudioEmitter>(this.AudioEmitters.Count);
                for (int i = 0; i < this.AudioEmitters.Count; i++)
                {
                    sfxEntry.AudioEmitters.Add(this.AudioEmitters[i]);
                }
            }

            return sfxEntry;
        }

        public override string ToString()
        {
            if (this.AudioMaterial != null)
            {
                return string.Format("[SFX: {0}] ", this.AudioMaterial.EventName);
            }

            return "[SFX: Undefined] ";
        }
    }

    /// <summary>
    /// Starts or stops a set of particle shooters and Unity particle systems together, as chosen by
    /// Action.
    /// </summary>
    [Serializable]
    public class VFXEntry : ICloneable
    {
        public VFXEntry()
        {
            // Defaults to Start, so a new entry plays its effects.
            this.Action = ActionType.Start;
        }

        public enum ActionType
        {
            Start, Stop
        }

        public ActionType Action;
        public List<HxFxParticleShooter> Particles;
        public List<ParticleSystem> ParticleSystems;

        public bool IsValid
        {
            get
            {
                // Valid when either list has an item; the other list may be null.
                return (this.Particles != null && this.Particles.Count > 0) || (this.ParticleSystems != null && this.ParticleSystems.Count > 0);
            }
        }

        /// <summary>
        /// Start enables each HxFxParticleShooter component and plays each ParticleSystem along
        /// with its children. Stop disables them and stops them the same way. List items are
        /// dereferenced without null checks.
        /// </summary>
        public void Execute()
        {
            if (this.IsValid)
            {
                if (this.Particles != null)
                {
                    for (int i = 0; i < this.Particles.Count; i++)
                    {
                        if (this.Action == ActionType.Start)
                        {
                            this.Particles[i].enabled = true;
                        }
                        else
                        {
                            this.Particles[i].enabled = false;
                        }
                    }
                }

                if (this.ParticleSystems != null)
                {
                    for (int i = 0; i < this.ParticleSystems.Count; i++)
                    {
                        if (this.Action == ActionType.Start)
                        {
                            this.ParticleSystems[i].Play(true);
                        }
                        else
                        {
                            this.ParticleSystems[i].Stop(true);
                        }
                    }
                }
            }
        }

        public void AddParticle(HxFxParticleShooter particle)
        {
            if (this.Particles == null)
            {
                this.Particles = new List<HxFxParticleShooter>();
            }

            this.Particles.Add(particle);
        }

        public void AddParticleSystem(ParticleSystem particleSystem)
        {
            if (this.ParticleSystems == null)
            {
                this.ParticleSystems = new List<ParticleSystem>();
            }

            this.ParticleSystems.Add(particleSystem);
        }

        /// <summary>
        /// Compares Action and both lists by reference, in order. When this side's list is
        /// non-null, other's matching list is read directly, so it must be non-null too.
        /// </summary>
        public bool Equals(VFXEntry other)
        {
            if (this.Action != other.Action)
            {
                return false;
            }

            if (this.Particles == null)
            {
                if (other.Particles != null)
                {
                    return false;
                }
            }
            else
            {
                if (this.Particles.Count != other.Particles.Count)
                {
                    return false;
                }

                for (int i = 0; i < this.Particles.Count; i++)
                {
                    if (this.Particles[i] != other.Particles[i])
                    {
                        return false;
                    }
                }
            }

            if (this.ParticleSystems == null)
            {
                if (other.ParticleSystems != null)
                {
                    return false;
                }
            }
            else
            {
                if (this.ParticleSystems.Count != other.ParticleSystems.Count)
                {
                    return false;
                }

                for (int i = 0; i < this.ParticleSystems.Count; i++)
                {
                    if (this.ParticleSystems[i] != other.ParticleSystems[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies both lists so the clone's membership is independent; the effect components
        /// themselves are shared.
        /// </summary>
        public object Clone()
        {
            var vfxEntry = (VFXEntry)this.MemberwiseClone();
            if (this.Particles != null)
            {
                vfxEntry.Particles = new List<HxFxParticleShooter>(this.Particles.Count);
                for (int i = 0; i < this.Particles.Count; i++)
                {
                    vfxEntry.Particles.Add(this.Particles[i]);
                }
            }

            if (this.ParticleSystems != null)
            {
                vfxEntry.ParticleSystems = new List<ParticleSystem>(this.ParticleSystems.Count);
                for (int i = 0; i < this.ParticleSystems.Count; i++)
                {
                    vfxEntry.ParticleSystems.Add(this.ParticleSystems[i]);
                }
            }
            return vfxEntry;
        }

        /// <summary>
        /// Empty or null lists give "Undefined". Exactly one shooter shows its name, and this is
        /// checked before particle systems. Otherwise exactly one particle system shows its name,
        /// and anything else shows "[...]". For example, two shooters and one system show the
        /// system's name, while two shooters and no systems give "[VFX: Start [...]] ".
        /// </summary>
        public override string ToString()
        {
            if ((this.Particles == null || this.Particles.Count == 0) &&
                (this.ParticleSystems == null || this.ParticleSystems.Count == 0))
            {
                return string.Format("[VFX: {0} Undefined] ", this.Action);
            }
            else if ((this.Particles != null && this.Particles.Count == 1))
            {
                return string.Format("[VFX: {0} {1}] ", this.Action, this.Particles[0] != null ? this.Particles[0].name : "Undefined");
            }
            else if (this.ParticleSystems != null && this.ParticleSystems.Count == 1)
            {
                return string.Format("[VFX: {0} {1}] ", this.Action, this.ParticleSystems[0] != null ? this.ParticleSystems[0].name : "Undefined");
            }

            return string.Format("[VFX: {0} [...]] ", this.Action);
        }
    }

    /// <summary>
    /// Names a method on a component type and stores one parameter struct. After Load finds the
    /// component under the owning MecanimEventData, it invokes the method by reflection.
    /// </summary>
    [Serializable]
    public class MethodEntry : ICloneable, IEquatable<MethodEntry>
    {
        /// <summary>
        /// Passed as the single argument of the invoked method, which therefore has to take one
        /// MethodParameters parameter.
        /// </summary>
        [Serializable]
        public struct MethodParameters : IEquatable<MethodParameters>
        {
            public int IntValue;
            public float FloatValue;
            public string StringValue;
            public MethodParameters(int intValue, float floatValue, string stringValue)
            {
                this.IntValue = intValue;
                this.FloatValue = floatValue;
                this.StringValue = stringValue;
            }

            /// <summary>
            /// Floats within 1e-5 count as equal; strings must match exactly, and two nulls are
            /// equal.
            /// </summary>
            public bool Equals(MethodParameters other)
            {
                return this.IntValue == other.IntValue && Mathf.Abs(this.FloatValue - other.FloatValue) <= 1e-5f && this.StringValue == other.StringValue;
            }
        }

        /// <summary>
        /// Load passes this name to Type.GetType. If that returns null, the entry stays unbound and
        /// Execute does nothing.
        /// </summary>
        [SerializeField]
        private string invokerTypeFullName;

        [SerializeField]
        private string methodName;

        [SerializeField]
        private object invoker;

        [SerializeField]
        private MethodParameters parameters;

        /// <summary>
        /// Set by the constructor or found by Load, and null until one of them runs.
        /// </summary>
        public System.Reflection.MethodInfo MethodInfo { get; private set; }

        /// <summary>
        /// Returns methodName alone, without the type name.
        /// </summary>
        public string FullName
        {
            get
            {
                return this.methodName;
            }
        }

        public MethodParameters Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        /// <summary>
        /// Built by Load as a one-element array holding the parameters struct; Execute hands it to
        /// MethodInfo.Invoke.
        /// </summary>
        public object[] InvokeParameters { get; private set; }

        /// <summary>
        /// Binds at once: MethodInfo and invoker are set here, so Load skips its lookup while both
        /// stay non-null.
        /// </summary>
        public MethodEntry(Type invokerType, System.Reflection.MethodInfo methodInfo, object invoker)
        {
            this.invokerTypeFullName = invokerType.FullName;
            this.methodName = methodInfo.Name;
            this.MethodInfo = methodInfo;
            this.invoker = invoker;
        }

        /// <summary>
        /// Changes only the stored struct. InvokeParameters keeps the value boxed by the last Load
        /// until Load runs again.
        /// </summary>
        public void SetParameters(MethodParameters parameters)
        {
            this.parameters = parameters;
        }

        public object Clone()
        {
            // The memberwise copy shares MethodInfo, invoker and the InvokeParameters array with
            // the source, while the parameters struct is copied.
            var methodEntry = (MethodEntry)MemberwiseClone();
            return methodEntry;
        }

        /// <summary>
        /// Looks up the invoker and method only when either is missing. It takes the first
        /// component of the named type in owner's hierarchy and a non-public instance method by
        /// name. It then always rebuilds InvokeParameters from the current parameters, so it has to
        /// run before Execute.
        /// </summary>
        public void Load(MecanimEventData owner)
        {
            if (this.MethodInfo == null || this.invoker == null)
            {
                var invokerType = Type.GetType(this.invokerTypeFullName);
                if (invokerType != null)
                {
                    this.invoker = owner.GetComponentInChildren(invokerType);
                    // Instance|NonPublic finds only private, protected or internal instance
                    // methods; a public method of that name is not returned.
                    this.MethodInfo = invokerType.GetMethod(this.methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                }
            }

            this.InvokeParameters = new object[] { this.parameters };
        }

        /// <summary>
        /// Does nothing until both a method and an invoker are bound.
        /// </summary>
        public void Execute()
        {
            if (this.MethodInfo != null && this.invoker != null)
            {
                this.MethodInfo.Invoke(this.invoker, this.InvokeParameters);
            }
        }

        /// <summary>
        /// Compares identity only, meaning the type name and method name; parameters are compared
        /// by StrictlyEquals. other must not be null.
        /// </summary>
        public bool Equals(MethodEntry other)
        {
            return this.invokerTypeFullName == other.invokerTypeFullName && this.methodName == other.methodName;
        }

        public bool StrictlyEquals(MethodEntry other)
        {
            return this.Equals(other) && this.Parameters.Equals(other.Parameters);
        }

        /// <summary>
        /// Gives "[Method: Type.Method] " when both names are set. An empty type name drops the
        /// prefix, and an empty method name gives Undefined whatever the type name is.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;

            if (!string.IsNullOrEmpty(this.methodName))
            {
                if (!string.IsNullOrEmpty(this.invokerTypeFullName))
                {
                    text += string.Format("[Method: {0}.{1}] ", this.invokerTypeFullName, this.methodName);
                }
                else
                {
                    text += string.Format("[Method: {0}] ", this.methodName);
                }
            }
            else
            {
                text += "[Method: Undefined] ";
            }

            return text;
        }
    }

    /// <summary>
    /// Switches a GameObject on or off through SetActive.
    /// </summary>
    [Serializable]
    public class GameObjectActivationEntry : ICloneable
    {
        public enum ActionType
        {
            Activate,
            Deactivate
        }

        public ActionType Action;
        public GameObject GameObject;

        public GameObjectActivationEntry()
        {
            this.Action = ActionType.Activate;
        }

        public bool IsValid
        {
            get
            {
                return this.GameObject != null;
            }
        }

        /// <summary>
        /// Does nothing when GameObject is null; Unity's null comparison also treats destroyed
        /// objects as null.
        /// </summary>
        public void Execute()
        {
            if (this.IsValid)
            {
                if (this.Action == ActionType.Activate)
                {
                    this.GameObject.SetActive(true);
                }
                else
                {
                    this.GameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Compares Action, then the target object. GameObject must be non-null on this side
        /// because Equals is called on it.
        /// </summary>
        public bool Equals(GameObjectActivationEntry other)
        {
            if (this.Action != other.Action)
            {
                return false;
            }

            return this.GameObject.Equals(other.GameObject);
        }

        public object Clone()
        {
            // The memberwise copy shares the target GameObject.
            var gameObjectActivationEntry = (GameObjectActivationEntry)this.MemberwiseClone();
            return gameObjectActivationEntry;
        }

        public override string ToString()
        {
            if (this.GameObject == null)
            {
                return string.Format("[GameObject: {0} Undefined] ", this.Action);
            }
            else
            {
                return string.Format("[GameObject: {0} {1}] ", this.Action, this.GameObject.name);
            }
        }
    }
}

/// <summary>
/// Component holding the serialized event lists per controller, layer and state. Awake turns them
/// into the lookup that AddMecanimEvents reads.
/// </summary>
[Serializable]
public class MecanimEventData : MonoBehaviour
{
    /// <summary>
    /// Events for one state: the controller asset, layer index and state hash identify the state,
    /// and Events lists what fires in it.
    /// </summary>
    [Serializable]
    public class MecanimEventDataEntry
    {
        public UnityEngine.Object AnimatorController;
        public int Layer;
        /// <summary>
        /// Lets Unity read values saved under the field name nameHash into NameHash.
        /// </summary>
        [FormerlySerializedAs("nameHash")]
        public int NameHash;
        public MecanimEvent[] Events;

        public MecanimEventDataEntry()
        {
            // Empty array rather than null, so that Awake's loop over Events works for a new
            // entry.
            this.Events = new MecanimEvent[0];
        }

        /// <summary>
        /// Copy constructor. A null Events array becomes empty, and otherwise each event is cloned;
        /// the controller reference is shared.
        /// </summary>
        public MecanimEventDataEntry(MecanimEventDataEntry other)
        {
            this.AnimatorController = other.AnimatorController;
            this.Layer = other.Layer;
            this.NameHash = other.NameHash;
            if (other.Events == null)
            {
                this.Events = new MecanimEvent[0];
            }
            else
            {
                this.Events = new MecanimEvent[other.Events.Length];
                for (int i = 0; i < this.Events.Length; i++)
                {
                    this.Events[i] = (MecanimEvent)other.Events[i].Clone();
                }
            }
        }
    }

    /// <summary>
    /// Authored entries. Awake reads every one, so each needs a non-null AnimatorController and
    /// Events array.
    /// </summary>
    public MecanimEventDataEntry[] Data;
    public UnityEngine.Object LastEdit;

    /// <summary>
    /// Controller instance ID, then layer index, then state hash, leading to an array of events. It
    /// is filled once in Awake and only read afterwards. The arrays are the same instances as in
    /// Data, not copies.
    /// </summary>
    private Dictionary<int, Dictionary<int, Dictionary<int, MecanimEvent[]>>> loadedEvents = new Dictionary<int, Dictionary<int, Dictionary<int, MecanimEvent[]>>>();

    /// <summary>
    /// Appends to toFill every event of the given state whose NormalizedTime lies in the half-open
    /// window [lastNormalizedTime, currentNormalizedTime) and whose Condition passes on animator. A
    /// window from 0.2 to 0.5 takes an event at 0.2 but not one at 0.5, which falls in the next
    /// window. Any missing key returns with toFill unchanged.
    /// </summary>
    public void AddMecanimEvents(Animator animator, int animatorControllerId, int layerIndex, int stateHash, float lastNormalizedTime, float currentNormalizedTime, List<MecanimEvent> toFill)
    {
        // Early test to avoid double dictionary access in most cases
        if (this.loadedEvents.Count == 0)
        {
            return;
        }

        if (!this.loadedEvents.ContainsKey(animatorControllerId))
        {
            return;
        }

        if (!this.loadedEvents[animatorControllerId].ContainsKey(layerIndex))
        {
            return;
        }

        if (!this.loadedEvents[animatorControllerId][layerIndex].ContainsKey(stateHash))
        {
            return;
        }

        // Events are checked in stored order, so toFill receives them in that order.
        var events = this.loadedEvents[animatorControllerId][layerIndex][stateHash];
        if (events != null)
        {
            for (int i = 0; i < events.Length; i++)
            {
                var ev = events[i];
                if (lastNormalizedTime <= ev.NormalizedTime && ev.NormalizedTime < currentNormalizedTime)
                {
                    if (ev.Condition.Test(animator))
                    {
                        toFill.Add(ev);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds loadedEvents from Data and binds every event's method entry. When two entries share
    /// controller, layer and hash, only the first array goes into the lookup, although the events
    /// of both still get Load.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < this.Data.Length; i++)
        {
            // Keyed by the instance ID of the stored controller asset. It has to equal the runtime
            // controller ID that the interpreter passes, or lookups miss.
            int animatorId = this.Data[i].AnimatorController.GetInstanceID();
            if (!this.loadedEvents.ContainsKey(animatorId))
            {
                this.loadedEvents.Add(animatorId, new Dictionary<int, Dictionary<int, MecanimEvent[]>>());
            }

            int layer = this.Data[i].Layer;
            if (!this.loadedEvents[animatorId].ContainsKey(layer))
            {
                this.loadedEvents[animatorId].Add(layer, new Dictionary<int, MecanimEvent[]>());
            }

            int nameHash = this.Data[i].NameHash;
            if (!this.loadedEvents[animatorId][layer].ContainsKey(nameHash))
            {
                this.loadedEvents[animatorId][layer].Add(nameHash, this.Data[i].Events);
            }

            for (int j = 0; j < this.Data[i].Events.Length; j++)
            {
                this.Data[i].Events[j].Load(this);
            }
        }
    }
}
