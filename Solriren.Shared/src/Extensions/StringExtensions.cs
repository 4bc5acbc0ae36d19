namespace Solriren.Shared.Extensions
{
    using System;
    using System.Linq;
    using Attributes;

    /// <summary>
    /// Provides helpers for use on a standard C# string.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Convenience method to parse a string to a designated type.
        /// </summary>
        /// <typeparam name="T">Object to convert string to.</typeparam>
        /// <param name="value">string value of provided type.</param>
        /// <returns>intended object T.</returns>
        public static T Parse<T>(this string value)
        {
            Type conversionType = typeof(T);

            // Check for Nullable Value Types - return underlying type
            conversionType = Nullable.GetUnderlyingType(conversionType) ?? conversionType;

            T returnValue = default;

            try
            {
                returnValue = (T)(value != null && !string.IsNullOrEmpty(value.ToString())
                    ? Convert.ChangeType(value, conversionType)
                    : default(T));
            }
            catch (FormatException fe)
            {
                Console.WriteLine("Cannot convert a {0} to {1}", value, conversionType);
                Console.WriteLine(fe);
            }
            catch (OverflowException oe)
            {
                Console.WriteLine(oe);
            }

            return returnValue;
        }

        /// <summary>
        /// Takes an input string and returns the same string with the first character
        /// converted to it's uppercase representation if it exists.
        /// </summary>
        /// <param name="input">String to spin.</param>
        /// <returns>The spun string.</returns>
        [UnitTestCoverageExclude("Issue with missing coverage for 6th branch due to switch generated code")]
        public static string FirstCharToUpper(this string input) =>
            input switch
            {
                null => throw new ArgumentNullException(nameof(input)),
                "" => throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input)),
                _ => input.First().ToString().ToUpper() + input.Substring(1),
            };
    }
}
