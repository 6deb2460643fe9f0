using System;
using System.Text.RegularExpressions;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// RPC request timeout.
    /// </summary>
    public sealed class Timeout
    {
        #region Fields

        /// <summary>
        /// Number of milliseconds in one second.
        /// </summary>
        private const int MsMultiplier = 1000;

        private int _valueInMilliseconds;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="valueInMilliseconds">Timeout value in milliseconds</param>
        public Timeout(int valueInMilliseconds)
        {
            // Zero and negative values fail here, so a Timeout never holds a non-positive value.
            if (!IsValidTimeoutValueInMilliseconds(valueInMilliseconds, out var outputString)) throw new ArgumentOutOfRangeException("interDNS" + "  Milliseconds", SR.Exceptions.TimeoutSuppliedValueIsInvalid(outputString));

            _valueInMilliseconds = valueInMilliseconds;
        }
        #endregion

        #region Methods

        #region Parse methods

        /// <summary>
        /// Parses a string that contains timeout value in seconds and returns an instance of the <b>Timeout</b> class
        ///  </summary>
        /// <param name="timeoutInSecondsString">A string that contains a timeout value in seconds</param>
        /// <returns>An instance of the <b>Timeout</b> class</returns>
        public static Timeout ParseStringInSeconds(string timeoutInSecondsString)
        {
            if (timeoutInSecondsString == null)
            {
                throw new ArgumentNullException("interDNS" + "  Seconds", SR.Exceptions.TimeoutInputStringIsNull());
            }

            // Validation runs first so the conversion and multiplication below cannot fail. The
            // string is known to be all digits, to fit in Int32, and to stay under Int32.MaxValue
            // once multiplied by 1000.
            if (!IsValidTimeoutInSecondsString(timeoutInSecondsString, out var errorString))
            {
                throw new StringParseException(SR.Exceptions.TimeoutSuppliedValueIsInvalid(errorString));
            }

            // For example, "30" becomes 30000 ms. The checked multiply throws OverflowException
            // instead of wrapping if the product ever leaves the Int32 range.
            return new Timeout(checked(Convert.ToInt32(timeoutInSecondsString) * MsMultiplier));
        }
        #endregion

        #region Validation methods

        /// <summary>
        /// Checks that the <code>testTimeoutValueInMilliseconds</code> is a valid time out value.
        /// </summary>
        /// <param name="testTimeoutValueInMilliseconds">Value that needs to be checked for validity</param>
        /// <param name="errorMessage">
        /// Output error message if validation fails. If validation passes - it's gey set to <b>null</b>
        /// </param>
        /// <returns><b>True</b> if validation passes; otherwise - <b>false</b></returns>
        public static bool IsValidTimeoutValueInMilliseconds(int testTimeoutValueInMilliseconds, out string errorMessage)
        {
            if (testTimeoutValueInMilliseconds <= 0)
            {
                errorMessage = SR.Exceptions.TimeoutInputValueIsNotPositiveInteger();
                return (false);
            }

            errorMessage = null;
            return (true);
        }

        /// <summary>
        /// Checks that the <code>testTimeoutInSecondsString</code> is a valid timeout value.
        /// </summary>
        /// <param name="testTimeoutInSecondsString">Value that needs to be checked for validity</param>
        /// <param name="errorMessage">
        /// Output error message if validation fails. If validation passes - it's gey set to <b>null</b>
        /// </param>
        /// <returns><b>True</b> if validation passes; otherwise - <b>false</b></returns>
        public static bool IsValidTimeoutInSecondsString(string testTimeoutInSecondsString, out string errorMessage)
        {
            if (!CanBeConvertedToNaturalNumber(testTimeoutInSecondsString, out errorMessage))
            {
                return (false);
            }

            int n;

            // The regex admits digit strings of any length. Values past Int32.MaxValue therefore
            // surface here as OverflowException and are turned into an error message.
            try
            {
                n = Convert.ToInt32(testTimeoutInSecondsString);
            }
            catch (OverflowException)
            {
                errorMessage = SR.Exceptions.TimeoutValueInInputStringIsTooLarge(Int32.MaxValue);
                return (false);
            }

            // A string of zeros such as "0" or "000" passes the digit check but fails here because
            // it is not positive.
            if (!IsValidTimeoutValueInMilliseconds(n, out errorMessage))
            {
                return (false);
            }

            // Double arithmetic keeps this product from overflowing. The largest accepted value is
            // 2147483 seconds, since 2147483 * 1000 = 2147483000 is below 2147483647 while 2147484
            // * 1000 is not.
            if ((Convert.ToDouble(n) * Convert.ToDouble(MsMultiplier)) >= Convert.ToDouble(Int32.MaxValue))
            {
                errorMessage = SR.Exceptions.TimeoutInputStringSecondsValueIsTooLarge(Convert.ToInt32(Convert.ToDouble(Int32.MaxValue) / Convert.ToDouble(MsMultiplier)));
                return (false);
            }

            errorMessage = null;

            return (true);
        }

        /// <summary>
        /// Checks that the <code>testValueString</code> can be converted to natural number.
        /// </summary>
        /// <param name="testValueString">A string that needs to be checked</param>
        /// <param name="errorMessage">
        /// Output error message if validation fails. If validation passes - it's gey set to <b>null</b>
        /// </param>
        /// <returns><b>True</b> if validation passes; otherwise - <b>false</b></returns>
        private static bool CanBeConvertedToNaturalNumber(string testValueString, out string errorMessage)
        {
            if (testValueString == null)
            {
                errorMessage = SR.Exceptions.TimeoutInputStringIsNull();
                return false;
            }
            // Only digits pass. Signs, spaces, decimal points and the empty string are rejected.
            if (!_isNumber.IsMatch(testValueString))
            {
                errorMessage = SR.Exceptions.TimeoutInputStringIsNotNumeric();
                return false;
            }
            errorMessage = null;
            return (true);
        }
        #endregion

        #region ToString methods

        /// <summary>
        /// Convert timeout from milliseconds to seconds.
        /// </summary>
        /// <returns>Converted timeout</returns>
        public int ToInt32Seconds()
        {
            // Convert.ToInt32 rounds half to even: 1500 ms gives 2, 2500 ms also gives 2, and 1400
            // ms gives 1.
            return (Convert.ToInt32(Convert.ToDouble(_valueInMilliseconds) / Convert.ToDouble(MsMultiplier)));
        }

        /// <summary>
        /// Convert timeout from milliseconds to string in seconds
        /// </summary>
        /// <returns>String with converted timeout</returns>
        public string ToStringSeconds()
        {
            return (ToInt32Seconds().ToString());
        }

        /// <summary>
        /// Get timeout in milliseconds
        /// </summary>
        /// <returns>Timeout in milliseconds</returns>
        public int ToInt32Milliseconds()
        {
            return (_valueInMilliseconds);
        }
        #endregion

        #endregion

        #region Fields

        private static readonly Regex _isNumber = new Regex(@"\A\d+\Z");

        #endregion
    }
}
