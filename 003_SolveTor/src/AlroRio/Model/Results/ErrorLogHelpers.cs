using System;

namespace AlroRio.Model.Results
{
    /// <summary>
    /// Helpers for turning TryGetValue-style lookups into plain getters.
    /// </summary>
    public static class ErrorLogHelpers
    {
        /// <summary>
        /// Delegate for TryGetValue.
        /// </summary>
        public delegate bool TryGet<Tin, Tout>(Tin key, out Tout ret);

        /// <summary>
        /// Delegate for Get.
        /// </summary>
        public delegate Tout Get<Tin, Tout>(Tin key);

        /// <summary>
        /// Get Delegate. If TryGetValue returns false for some key, rather then return some bogus value, we just throw (TryGetValue returns default(Tout), which might be seen as a valid value).
        /// </summary>
        public static Get<Tin, Tout> TryGetConvert<Tin, Tout>(TryGet<Tin, Tout> input)
        {
            return (Tin x) =>
            {
                // A missing key throws instead of returning default(Tout), so a lookup failure
                // cannot pass as a real value.
                if (input(x, out Tout value))
                {
                    return value;
                }
                throw new IndexOutOfRangeException();
            };
        }
    }
}
