/*
 * Abstract base for prerequisites evaluated against a PrerequisiteContext. It carries an Inverted
 * switch and a set of flags; for XML the flags are exposed as a single attribute string, joined
 * and split with the String.Separators characters, while subclasses supply the text body and the
 * Check logic.
 */
using System;
using System.Text;
using System.Xml.Serialization;

using Cyrotor.Unity.AI.Decision;

namespace Cyrotor.Unity.Framework
{
    public abstract class Prerequisite : IAIPrerequisite<PrerequisiteContext>
    {
        #region ctor

        public Prerequisite()
        {
            this.Inverted = false;
        }

        public Prerequisite(bool inverted, params string[] flags)
        {
            this.Inverted = inverted;
            // Flags stays null only when null is passed explicitly; a call with no flags passes an
            // empty array.
            this.Flags = null;

            if (flags != null)
            {
                this.Flags = new StaticString[flags.Length];
                for (int i = 0; i < flags.Length; i++)
                {
                    // Each string is converted to a StaticString on assignment.
                    this.Flags[i] = flags[i];
                }
            }
        }

        #endregion

        #region properties

        [XmlIgnore]
        public StaticString[] Flags { get; set; }

        /// <summary>
        /// DefaultValue(false) lets XmlSerializer omit the attribute when Inverted is false.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool Inverted { get; set; }

        /// <summary>
        /// Property for Xml serialization.
        /// </summary>
        [XmlAttribute("Flags")]
        public string XmlSerializableFlags
        {
            get
            {
                // Example: flags "A" and "B" serialize to "A", the first separator, then "B"; with
                // no flags the attribute is an empty string.
                if (Flags == null || Flags.Length == 0)
                {
                    return string.Empty;
                }
                else if (Flags.Length == 1)
                {
                    return Flags[0];
                }

                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < Flags.Length; ++i)
                {
                    stringBuilder.Append(Flags[i]);
                    if (i < Flags.Length - 1)
                    {
                        stringBuilder.Append(String.Separators[0]);
                    }
                }

                return stringBuilder.ToString();
            }

            set
            {
                // Null or empty text gives an empty array rather than null; otherwise the text is
                // split on every separator character in String.Separators.
                string[] tableFlag = string.IsNullOrEmpty(value) ? new string[0] : value.Split(String.Separators);
                this.Flags = new StaticString[tableFlag.Length];
                for (int i = 0; i < tableFlag.Length; ++i)
                {
                    this.Flags[i] = tableFlag[i];
                }
            }
        }

        #endregion

        #region Checkers

        public abstract bool Check(PrerequisiteContext context);

        #endregion

        public bool HasFlag(StaticString flag)
        {
            if (this.Flags != null)
            {
                for (int i = 0; i < this.Flags.Length; i++)
                {
                    // Linear search using the StaticString equality operator.
                    if (flag == this.Flags[i])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [XmlIgnore]
        public abstract string PrerequisiteContent { get; set; }
    }
}
