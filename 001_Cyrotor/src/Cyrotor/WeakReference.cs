/*
 * Wraps the framework WeakReference with a typed Target and casts to and from T, so callers do not
 * have to cast. A collected target reads back as null.
 */
using System;

namespace Cyrotor
{
    /// <summary>
    /// Represent a weak reference to an object or variable.
    /// Weak reference can keep an object alive, but does not prevent it from beeing collected by GC.
    /// </summary>
    public class WeakReference<T> : WeakReference where T : class
    {
        public WeakReference(T target)
            : base(target)
        {
        }

        public WeakReference(T target, bool trackResurrection)
            : base(target, trackResurrection)
        {
        }

        protected WeakReference(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #region Properties

        public new T Target
        {
            get
            {
                // base.Target is null once the object has been collected, and the cast then gives
                // a null T.
                return (T)base.Target;
            }

            set
            {
                base.Target = value;
            }
        }

        #endregion

        #region Cast Operators

        public static implicit operator WeakReference<T>(T target)
        {
            if (target == null)
            {
                // Wrapping null is refused here, so a reference made by this cast starts with a
                // live target.
                throw new ArgumentNullException("target");
            }
            return new WeakReference<T>(target);
        }

        public static implicit operator T(WeakReference<T> reference)
        {
            // A null wrapper and a collected target both give null, so callers must check the
            // result before using it.
            if (reference != null)
            {
                return reference.Target;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
