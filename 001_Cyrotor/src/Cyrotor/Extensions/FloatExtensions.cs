namespace Cyrotor.Extensions
{
    public static class FloatExtensions
    {
        #region Public Methods

        /// <summary>
        /// Convert a float to a string with the given number of decimals, as a percentage (the value
        /// times 100, followed by '%') when asked, with a '+' before positive numbers when signed.
        /// </summary>
        public static string ToString(this float f, int decimals = 0, bool percent = false, bool signed = false)
        {
            if (percent)
            {
                f *= 100f;
            }

            string format = "F" + decimals;
            string text = signed && f >= 0f ? "+" + f.ToString(format) : f.ToString(format);
            return percent ? text + "%" : text;
        }

        /// <summary>
        /// Rounds to the nearest integer value, as Mathf.Round does (a half goes to the even one).
        /// </summary>
        public static float Round(this float f)
        {
            return (float)System.Math.Round(f);
        }

        /// <summary>
        /// Rounds toward zero: 2.7 gives 2, -2.7 gives -2.
        /// </summary>
        public static float FloorTowardZero(this float f)
        {
            return (float)System.Math.Truncate(f);
        }

        /// <summary>
        /// Rounds away from zero: 2.2 gives 3, -2.2 gives -3.
        /// </summary>
        public static float CeilAwayFromZero(this float f)
        {
            return f >= 0f ? (float)System.Math.Ceiling(f) : (float)System.Math.Floor(f);
        }

        public static int ToInt(this float f)
        {
            return (int)f;
        }

        #endregion Public Methods
    }
}
