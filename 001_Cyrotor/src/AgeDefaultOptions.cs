/*
 * Holds serialized rendering toggles on a component that requires AgeRenderManager, plus keyboard
 * shortcuts that flip those toggles at runtime. On Start, reflection scans the instance's bool
 * fields for ShortcutAttribute and builds one Shortcut per attribute. Bool fields named in the
 * field's DirtyAttribute are attached to that Shortcut. Shortcut.Update, called with this options
 * object, toggles the field once all its keys are held, then sets each dirty field to true. A
 * short cooldown after each toggle prevents the field from flipping every frame.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Start, and so the shortcut scan, run in the editor as well as in play
/// mode.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(AgeRenderManager))]
public class AgeDefaultOptions : AgeComponent, IAgeOptions {
    [SerializeField]
    private bool replicatedStretchNoneSizeError;
    public bool ReplicatedStretchNoneSizeError {
        get { return replicatedStretchNoneSizeError; }
        set { replicatedStretchNoneSizeError = value; }
    }

    [SerializeField]
    [Shortcut(KeyCode.AltGr, KeyCode.B)]
#pragma warning disable 0414
    private bool batchGPUQuadComputation = true;
    public virtual bool BatchGPUQuadComputation {
        get { return batchGPUQuadComputation; }
        set { batchGPUQuadComputation = value; }
    }

    [SerializeField]
    private bool useSimplePositionComputation;
    public virtual bool UseSimplePositionComputation {
        get { return useSimplePositionComputation; }
        set { useSimplePositionComputation = value; }
    }
    [SerializeField]
    private bool useOptimizedLabels;
    public virtual bool UseOptimizedLabels {
        get { return useOptimizedLabels; }
        set { useOptimizedLabels = value; }
    }

    [SerializeField]
    [Shortcut(KeyCode.AltGr, KeyCode.Q)]
    private bool useOptiQuadComputation = true;
    public virtual bool UseOptiQuadComputation {
        get { return useOptiQuadComputation; }
        set { useOptiQuadComputation = value; }
    }

    [SerializeField]
    private bool forceUberShader;
    public virtual bool ForceUberShader {
        get { return forceUberShader; }
        set { forceUberShader = value; }
    }

    [SerializeField]
    [Shortcut(KeyCode.AltGr, KeyCode.I)]
    private bool useInlineProcessCommandBuffer;
    public virtual bool UseInlineProcessCommandBuffer {
        get { return useInlineProcessCommandBuffer; }
        set { useInlineProcessCommandBuffer = value; }
    }

    [SerializeField]
    [Shortcut(KeyCode.AltGr, KeyCode.N)]
    private bool useNativeLibrary = true;
    public virtual bool UseNativeLibrary {
        get { return useNativeLibrary; }
        set { useNativeLibrary = value; }
    }

    [SerializeField]
    private AgeProfiler.ConsolePermission consolePermission;
    public virtual AgeProfiler.ConsolePermission ConsolePermission {
        get { return consolePermission; }
        set { consolePermission = value; }
    }

    public virtual bool CanOpenConsole {
        // Every permission except Disabled allows the console to open.
        get { return consolePermission != AgeProfiler.ConsolePermission.Disabled; }
    }

    #region Shortcut
    private Shortcut[] options;
    public Shortcut[] Options { get { return options; } }

    public class Shortcut {
        /// <summary>
        /// Seconds after a toggle during which Update ignores the keys.
        /// </summary>
        public static readonly float CooldownTime = 0.1f;

        public KeyCode[] Keys;
        public FieldInfo OptionField;
        public FieldInfo[] DirtyFields;
        private float cooldown;

        /// <summary>
        /// The object passed in must be the instance that declares OptionField. The cooldown drops
        /// by the frame time on each call and blocks everything while it is positive. All keys must
        /// be down in the same call, and the first key that is up ends the check. Holding AltGr+B,
        /// for example, toggles the field, sets the cooldown to 0.1, and toggles again about every
        /// 0.1 s while the keys stay held.
        /// </summary>
        public void Update(AgeDefaultOptions options) {
            cooldown -= Time.deltaTime;

            if (cooldown > 0.0f) {
                return;
            }

            var boolType = typeof(bool);

            for (int i = 0; i < Keys.Length; i++) {
                if (!Input.GetKey(Keys[i])) {
                    return;
                }
            }

            cooldown = CooldownTime;

            Age.Assert(OptionField.FieldType == boolType);
            var boolTypeValue = (bool)OptionField.GetValue(options);
            OptionField.SetValue(options, !boolTypeValue);

            // DirtyFields is null when the option has no DirtyAttribute. Listed fields are only
            // ever set to true here, never cleared.
            if (DirtyFields != null) {
                for (int i = 0; i < DirtyFields.Length; i++) {
                    Age.Assert(DirtyFields[i].FieldType == boolType);
                    DirtyFields[i].SetValue(options, true);
                }
            }
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class ShortcutAttribute : System.Attribute {
        public KeyCode[] Keys;

        public ShortcutAttribute(params KeyCode[] keys) {
            Keys = keys;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class DirtyAttribute : System.Attribute {
        public string[] DirtyFieldNames;

        public DirtyAttribute(params string[] fieldNames) {
            DirtyFieldNames = fieldNames;
        }
    }

    public bool EnableShortcuts = false;

    protected virtual void Start() {
        BuildShortcutList();
    }

    private void BuildShortcutList() {
        // GetType returns the runtime type, so a subclass's own fields are scanned as well.
        var optionsType             = GetType();
        var boolType                = typeof(bool);
        var shortcutType            = typeof(ShortcutAttribute);
        var dirtyType               = typeof(DirtyAttribute);
        var options                 = optionsType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        var optionList              = new List<Shortcut>();

        for (int i = 0; i < options.Length; i++) {
            // only accept shortcuts on bool fields
            if (options[i].FieldType != boolType) {
                continue;
            }

            // if shortcut has attributes
            var customAttributes = options[i].GetCustomAttributes(shortcutType, false);
            // Fields without a ShortcutAttribute get no Shortcut.
            if (customAttributes.Length == 0) {
                continue;
            }

            // if shortcut has Dirty attributes
            var customAttributesDirty = options[i].GetCustomAttributes(dirtyType, false);

            // build shortcut with attributes
            for (int j = 0; j < customAttributes.Length; j++) {
                var shortcutAttribute = customAttributes[j] as ShortcutAttribute;
                Age.AssertNotNull(shortcutAttribute);

                var newShortcut     = new Shortcut();
                newShortcut.Keys    = shortcutAttribute.Keys;
                newShortcut.OptionField = options[i];

                // add Dirty fields to help know when it is dirty
                if (customAttributesDirty.Length > 0) {
                    // Names are resolved on the runtime type. A name that matches no field, or a
                    // field that is not bool, is skipped silently.
                    var listOfDirty = customAttributesDirty[0] as DirtyAttribute;
                    var dirtyFields = new List<FieldInfo>();

                    for (int k = 0; k < listOfDirty.DirtyFieldNames.Length; k++) {
                        var info = optionsType.GetField(listOfDirty.DirtyFieldNames[k], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        if (info == null || info.FieldType != boolType) {
                            continue;
                        }

                        dirtyFields.Add(info);
                    }

                    newShortcut.DirtyFields = dirtyFields.ToArray();
                }

                optionList.Add(newShortcut);
            }
        }

        // Each call replaces the whole shortcut array rather than appending to it.
        this.options = optionList.ToArray();
    }
    #endregion
}
