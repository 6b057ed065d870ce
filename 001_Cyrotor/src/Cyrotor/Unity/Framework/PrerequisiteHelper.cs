/*
 * Evaluates arrays of Prerequisite objects against a context, can limit which ones are checked by
 * flag, and can collect the flags of the prerequisites that fail. The SimulationObject overloads
 * fetch or create one PrerequisiteContext per thread id from a static array under a lock. They
 * reset it for the given object and hand it to the matching PrerequisiteContext overload, which
 * does the checking. Flag filtering goes through the NeedToJumpBasedOnFlags helpers, where true
 * means the prerequisite is skipped and counts as passed. AddPrerequisites merges prerequisites
 * into a list while dropping equivalent ones, and PrerequisitesDefinition is an XML-serializable
 * provider holding a prerequisite array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor.Threading;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
    public static class PrerequisiteHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns true when every non-null prerequisite of the provider passes for the given
        /// object. The context passed on is the one cached for the calling thread, so it is reused
        /// and overwritten by the next call on that same thread.
        /// </summary>
        public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider)
        {
            PrerequisiteContext ctx = null;

            // Lookup, resize and slot creation happen under the lock because Array.Resize builds a
            // new array and swaps the static reference. Two threads growing it at once could each
            // copy the old array, and one thread's new slot would be lost.
            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                // Thread ids index the array directly. Example: with a length-1 array and id 5,
                // the array is resized to 6 slots, existing slots are copied over and slot 5
                // starts null.
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                // The first call on a thread creates its context; every later call on that thread
                // reuses it.
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                // Clearing before registering drops values left by an earlier check on this
                // thread, so the interpreter sees only the current object under
                // InterpreterContext.ContextName.
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            // The check itself runs outside the lock; the context used here belongs to this thread
            // id's slot.
            return CheckPrerequisites(ctx, prerequisiteProvider);
        }

        /// <summary>
        /// Same per-thread setup as above. A null or empty flag disables filtering; otherwise only
        /// prerequisites whose Flags contain flag are checked.
        /// </summary>
        public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, StaticString flag)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            return CheckPrerequisites(ctx, prerequisiteProvider, flag);
        }

        /// <summary>
        /// Same per-thread setup. With a null or empty flags array every prerequisite is checked;
        /// otherwise only those sharing at least one flag with the array are checked.
        /// </summary>
        public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, params string[] flags)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            return CheckPrerequisites(ctx, prerequisiteProvider, flags);
        }

        /// <summary>
        /// Walks the provider's array in order and stops at the first failing prerequisite, so
        /// later ones are not evaluated. A null or empty array passes, and null entries are
        /// skipped. Example: entries {P1 passes, null, P3 fails, P4} return false after evaluating
        /// only P1 and P3.
        /// </summary>
        public static bool CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return true;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];
                if (prerequisite == null)
                    continue;

                if (!prerequisite.Check(context))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same walk as above, but prerequisites filtered out by flag are skipped before Check is
        /// called.
        /// </summary>
        public static bool CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, StaticString flag)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return true;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];
                if (prerequisite == null)
                    continue;

                // A skipped prerequisite counts as passed. Example: with flag "A", a prerequisite
                // whose Flags are {B} is skipped, so it cannot make the result false.
                if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flag, prerequisite))
                    continue;
                
                if (!prerequisite.Check(context))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same walk, filtered by an array of flag strings, each converted to StaticString for
        /// comparison.
        /// </summary>
        public static bool CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, params string[] flags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return true;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];
                if (prerequisite == null)
                    continue;

                // Skipped unless the prerequisite shares at least one flag with the array.
                if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flags, prerequisite))
                    continue;
                
                if (!prerequisite.Check(context))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Like the string-array overload above, except that a prerequisite is checked only when
        /// its Flags contain every requested flag. There is no SimulationObject variant, so the
        /// caller supplies a prepared context.
        /// </summary>
        public static bool CheckPrerequisites_AllFlagsOnly(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, string[] flags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return true;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];
                if (prerequisite == null)
                    continue;

                if (PrerequisiteHelper.NeedToJumpBasedOnFlags_AllFlagsOnly(flags, prerequisite))
                    continue;

                if (!prerequisite.Check(context))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// The single-prerequisite variants reuse the same per-thread context setup; the argument
        /// named rerequisite is passed through unchanged and null-checked by the callee.
        /// </summary>
        public static bool CheckPrerequisite(SimulationObject context, Prerequisite rerequisite)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            return CheckPrerequisite(ctx, rerequisite);
        }

        public static bool CheckPrerequisite(SimulationObject context, Prerequisite rerequisite, StaticString flag)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            return CheckPrerequisite(ctx, rerequisite, flag);
        }

        /// <summary>
        /// Same setup as above, forwarding the flag strings for filtering.
        /// </summary>
        public static bool CheckPrerequisite(SimulationObject context, Prerequisite rerequisite, params string[] flags)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            return CheckPrerequisite(ctx, rerequisite, flags);
        }

        /// <summary>
        /// After the null checks, the result is the same as prerequisite.Check(context).
        /// </summary>
        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            if (!prerequisite.Check(context))
                return false;

            return true;
        }

        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, StaticString flag)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            // A prerequisite filtered out by the flag returns true, the same result as passing, so
            // callers cannot tell skipped from satisfied.
            if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flag, prerequisite))
                return true;

            if (!prerequisite.Check(context))
                return false;

            return true;
        }

        /// <summary>
        /// Filtering uses any-overlap matching: the prerequisite is evaluated if one of its Flags
        /// equals one of the requested strings.
        /// </summary>
        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, params string[] flags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flags, prerequisite))
                return true;

            if (!prerequisite.Check(context))
                return false;

            return true;
        }

        /// <summary>
        /// On failure, each flag of the prerequisite is added to failureFlags through AddOnce
        /// before returning false. The list is only added to, never replaced despite ref, and it
        /// must be non-null whenever a failing prerequisite has flags.
        /// </summary>
        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, ref List<StaticString> failureFlags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            if (!prerequisite.Check(context))
            {
                if (prerequisite.Flags != null)
                {
                    for (int i = 0; i < prerequisite.Flags.Length; i++)
                        failureFlags.AddOnce(prerequisite.Flags[i]);
                }
                else
                {
                    // A failing prerequisite without flags adds nothing to the list, so its
                    // failure shows only in the return value and this warning.
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }
                return false;
            }

            return true;
        }

        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, ref List<StaticString> failureFlags, StaticString flag)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            // Filtering comes before Check, so a skipped prerequisite is neither evaluated nor
            // able to add flags.
            if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flag, prerequisite))
                return true;

            if (!prerequisite.Check(context))
            {
                if (prerequisite.Flags != null)
                {
                    for (int i = 0; i < prerequisite.Flags.Length; i++)
                        failureFlags.AddOnce(prerequisite.Flags[i]);
                }
                else
                {
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as above with any-overlap filtering by flag strings.
        /// </summary>
        public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, ref List<StaticString> failureFlags, params string[] flags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisite == null)
                throw new ArgumentNullException("prerequisite");

            if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flags, prerequisite))
                return true;

            if (!prerequisite.Check(context))
            {
                if (prerequisite.Flags != null)
                {
                    for (int i = 0; i < prerequisite.Flags.Length; i++)
                        failureFlags.AddOnce(prerequisite.Flags[i]);
                }
                else
                {
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the bool overloads, the failureFlags overloads evaluate every prerequisite
        /// instead of stopping at the first failure, so the list gathers the flags of all failing
        /// ones. There is no overall result; callers inspect the list.
        /// </summary>
        public static void CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            CheckPrerequisites(ctx, prerequisiteProvider, ref failureFlags);
        }

        /// <summary>
        /// Same per-thread setup, then flag-filtered collection of failure flags.
        /// </summary>
        public static void CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags, StaticString flag)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            CheckPrerequisites(ctx, prerequisiteProvider, ref failureFlags, flag);
        }

        /// <summary>
        /// Same per-thread setup, then collection filtered by flag strings.
        /// </summary>
        public static void CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags, params string[] flags)
        {
            PrerequisiteContext ctx = null;

            lock (prerequisiteContextLock)
            {
                int id = Thread.CurrentThreadId;
                if (id >= PrerequisiteHelper.prerequisiteContextByThreadId.Length)
                    Array.Resize<PrerequisiteContext>(ref PrerequisiteHelper.prerequisiteContextByThreadId, id + 1);

                ctx = PrerequisiteHelper.prerequisiteContextByThreadId[id];
                if (ctx == null)
                {
                    ctx = new PrerequisiteContext();
                    PrerequisiteHelper.prerequisiteContextByThreadId[id] = ctx;
                }

                ctx.SimulationObject = context;
                ctx.InterpreterContext.Clear();
                ctx.InterpreterContext.Register(InterpreterContext.ContextName, context);
            }

            CheckPrerequisites(ctx, prerequisiteProvider, ref failureFlags, flags);
        }

        /// <summary>
        /// Each entry is called directly, so the array must hold no null entries. Example: P1 fails
        /// with Flags {A, B}, P2 passes, P3 fails with Flags {B, C}; AddOnce is called with A and
        /// B, then with B and C.
        /// </summary>
        public static void CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];
                if (prerequisite.Check(context))
                    continue;
                
                if (prerequisite.Flags != null)
                {
                    for (int j = 0; j < prerequisite.Flags.Length; j++)
                        failureFlags.AddOnce(prerequisite.Flags[j]);
                }
                else
                {
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }
            }
        }

        /// <summary>
        /// Entries must be non-null here as well, since NeedToJumpBasedOnFlags reads Flags whenever
        /// flag is not null or empty, and Check is called on every entry that is not skipped.
        /// </summary>
        public static void CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags, StaticString flag)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];

                if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flag, prerequisite))
                    continue;

                if (prerequisite.Check(context))
                    continue;

                if (prerequisite.Flags != null)
                {
                    for (int j = 0; j < prerequisite.Flags.Length; j++)
                        failureFlags.AddOnce(prerequisite.Flags[j]);
                }
                else
                {
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }
            }
        }

        /// <summary>
        /// Same collection loop with any-overlap filtering; a null or empty flags array checks
        /// every entry.
        /// </summary>
        public static void CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, ref List<StaticString> failureFlags, params string[] flags)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (prerequisiteProvider == null)
                throw new ArgumentNullException("prerequisiteProvider");

            if (prerequisiteProvider.Prerequisites == null)
                return;

            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];

                if (PrerequisiteHelper.NeedToJumpBasedOnFlags(flags, prerequisite))
                    continue;

                if (prerequisite.Check(context))
                    continue;

                if (prerequisite.Flags != null)
                {
                    for (int j = 0; j < prerequisite.Flags.Length; j++)
                        failureFlags.AddOnce(prerequisite.Flags[j]);
                }
                else
                {
                    Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
                }
            }
        }

        /// <summary>
        /// Merges each incoming prerequisite into finalPrerequisites in order, keeping the list's
        /// existing entries and appending only those not equivalent to one already present. A null
        /// array throws, and an empty one leaves the list unchanged.
        /// </summary>
        public static void AddPrerequisites(Prerequisite[] prerequisites, ref List<Prerequisite> finalPrerequisites)
        {
            if (prerequisites == null)
                throw new NullReferenceException("prerequisites");

            if (prerequisites.Length == 0)
                return;

            // Duplicates within prerequisites itself are also dropped, because each appended entry
            // is compared against the ones that come after it.
            for (int i = 0; i < prerequisites.Length; i++)
                AddPrerequisite(prerequisites[i], ref finalPrerequisites);
        }
        
        /// <summary>
        /// Returns true when the prerequisite should be skipped. Example with flag "A": Flags {A,
        /// B} give false, so it is checked; Flags {B} or null Flags give true; a null or empty flag
        /// gives false for every prerequisite.
        /// </summary>
        public static bool NeedToJumpBasedOnFlags(StaticString flag, Prerequisite prerequisite)
        {
            if (StaticString.IsNullOrEmpty(flag))
                return false;

            if (prerequisite.Flags == null)
                return true;

            if (prerequisite.Flags.Contains<StaticString>(flag))
                return false;

            return true;
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// Two prerequisites are equivalent when PrerequisiteContent, XmlSerializableFlags and
        /// Inverted all compare equal. The first equivalent entry already in the list is kept and
        /// the new one is dropped. The scan is linear, so merging n items costs up to n times the
        /// list length comparisons.
        /// </summary>
        private static void AddPrerequisite(Prerequisite prerequisite, ref List<Prerequisite> finalPrerequisites)
        {
            for (int i = 0; i < finalPrerequisites.Count; i++)
            {
                Prerequisite registeredPrerequisite = finalPrerequisites[i];
                if (registeredPrerequisite.PrerequisiteContent != prerequisite.PrerequisiteContent)
                    continue;

                if (registeredPrerequisite.XmlSerializableFlags != prerequisite.XmlSerializableFlags)
                    continue;
                    
                // Because Inverted is compared, a prerequisite and its inverted form with the same
                // content and flags are both kept.
                if (registeredPrerequisite.Inverted != prerequisite.Inverted)
                    continue;

                return;
            }

            finalPrerequisites.Add(prerequisite);
        }

        /// <summary>
        /// Returns false, meaning checked, as soon as any prerequisite flag equals any requested
        /// flag after the string is converted to StaticString. Example: requested {"A", "C"} with
        /// Flags {B, C} give false; with Flags {B} the result is true, meaning skipped.
        /// </summary>
        private static bool NeedToJumpBasedOnFlags(string[] flags, Prerequisite prerequisite)
        {
            if (((flags == null) || (flags.Length <= 0)))
            {
                return false;
            }
            if ((prerequisite.Flags == null))
            {
                return true;
            }
            for (int i = 0; (i < prerequisite.Flags.Length); i++)
            {
                StaticString flag = prerequisite.Flags[i];
                for (int j = 0; (j < flags.Length); j++)
                {
                    if ((((StaticString)(flags[j])) == flag))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps a prerequisite only when the requested flags are a subset of its Flags. Example:
        /// requested {"A", "C"} with Flags {A, B, C} give false, so it is checked; with Flags {A,
        /// B} the missing C gives true. Null or empty requested flags still check everything.
        /// </summary>
        private static bool NeedToJumpBasedOnFlags_AllFlagsOnly(string[] flags, Prerequisite prerequisite)
        {
            if (flags == null || flags.Length <= 0)
            {
                return false;
            }
            if (prerequisite.Flags == null)
            {
                return true;
            }
            //Every flag of the flags array must also be one of the prerequisite flags, otherwise the prerequisite is skipped.
            for (int i = 0; (i < flags.Length); i++)
            {
                string flag = flags[i];
                bool bIs_flag_In_PrerequisiteFlags = false;
                for (int j = 0; (j < prerequisite.Flags.Length); j++)
                {
                    if (( prerequisite.Flags[j] == ((StaticString)flag)))
                    {
                        bIs_flag_In_PrerequisiteFlags = true;
                        break;
                    }
                }
                if (!bIs_flag_In_PrerequisiteFlags)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Indexed by thread id and grown on demand to the highest id seen plus one. It only ever
        /// grows, so each thread's context stays cached afterwards. It is read and resized only
        /// under prerequisiteContextLock.
        /// </summary>
        private static PrerequisiteContext[] prerequisiteContextByThreadId = new PrerequisiteContext[1];

        /// <summary>
        /// Guards the array reference and slot creation only; the contexts themselves are used
        /// outside it.
        /// </summary>
        private static readonly object prerequisiteContextLock = new object();

        #endregion
    }
}

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Provider whose Prerequisites array is filled by XmlSerializer, with PathPrerequisite and
    /// InterpreterPrerequisite elements deserialized as those types. If the array element is
    /// absent, the property stays null, which the helper checks treat as having no prerequisites.
    /// </summary>
    public class PrerequisitesDefinition : IPrerequisiteProvider
    {
        [System.Xml.Serialization.XmlArrayItem(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
        public Prerequisite[] Prerequisites { get; set; }
    }
}
