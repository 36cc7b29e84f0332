namespace CLUtils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keeps the first maxLength characters and appends the suffix when anything was cut. A
        /// null string stays null.
        /// </summary>
        public static string Truncate(this string value, int maxLength, string suffix = null)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength) + suffix;
        }

        public static bool IsNullOrEmtpy(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
