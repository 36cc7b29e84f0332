using System;
using System.ComponentModel;

namespace CLUtils
{
    public static class Parsing
    {
        /// <summary>
        /// Converts the text to T in the invariant culture. Text that does not convert, null
        /// included, yields default(T) instead of an exception.
        /// </summary>
        public static T GracefulParse<T>(string text)
        {
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
