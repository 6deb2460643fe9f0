/*
 * Parses dotted version strings such as "1.2.10" into an array of integers and orders them group
 * by group numerically, treating missing trailing groups as zeros. The constructor validates the
 * format and fills the array that ToString and CompareTo read; Parse wraps the constructor so that
 * a badly formed string surfaces as a StringParseException.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Provides functionality to compare versions of a resources.
    /// Functionality parallels MUMPS inteface.
    /// </summary>
    public class VersionNumber : IComparable
    {
        #region Constructors

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="versionNumberAsString">Version number</param>
        public VersionNumber(string versionNumberAsString)
        {
            if (versionNumberAsString == null)
            {
                throw new ArgumentNullException("versionNumberAsString");
            }

            // Rejects anything but one to five digits per group separated by single dots, so "",
            // "1..2", ".1" and "1.a" all fail here, and Int32.Parse below cannot overflow because
            // the largest group is 99999.
            if (!_versionNumberCheckRegex.IsMatch(versionNumberAsString))
            {
                throw new ArgumentOutOfRangeException(SR.Exceptions.VersionNumberIncorrectInputStringFormat(versionNumberAsString));
            }

            string[] groups = versionNumberAsString.Split(VersionGroupSeparator);
            _versionGroups = new int[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                // Parsing drops leading zeros, so "01.002" stores 1 and 2 and prints back as
                // "1.2".
                _versionGroups[i] = Int32.Parse(groups[i]);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Parse string with version number.
        /// </summary>
        /// <param name="versionNumberString">String with version number</param>
        /// <returns>New version number</returns>
        public static VersionNumber Parse(string versionNumberString)
        {
            if (versionNumberString == null)
            {
                throw new ArgumentNullException("versionNumberString");
            }

            try
            {
                return new VersionNumber(versionNumberString);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only the format error is converted; the message text is kept but the original
                // exception is not attached, and the null check above keeps the constructor's
                // ArgumentNullException out of this path.
                throw new StringParseException(ex.Message);
            }
        }

        /// <summary>
        /// Returns string representation of the object.
        /// </summary>
        /// <returns>String representation of the object</returns>
        public override string ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();

            // The regex guarantees at least one group, so index 0 always exists.
            resultBuilder.Append(_versionGroups[0].ToString());

            for (int i = 1; i < _versionGroups.Length; i++)
            {
                resultBuilder.Append(VersionGroupSeparator);
                resultBuilder.Append(_versionGroups[i].ToString());
            }

            return resultBuilder.ToString();
        }

        /// <summary>
        /// Comparison method.
        /// </summary>
        /// <param name="obj">Object to compare to this instance</param>
        /// <returns>Integer value based on comparison result.</returns>
        public int CompareTo(Object obj)
        {
            if (obj == null)
            {
                // Any instance sorts after null, following the IComparable convention.
                return (1);
            }
            if (!(obj is VersionNumber))
            {
                throw new ArgumentException(SR.Exceptions.VersionNumberObjectToCompareIsOfWrongType(GetType().Name));
            }

            VersionNumber newVersionNumber = (VersionNumber)obj;
            if (object.ReferenceEquals(this, newVersionNumber))
            {
                return (0);
            }

            // Groups are compared pairwise only up to the shorter length; for 1.10 against 1.9
            // this compares 1 with 1, then 10 with 9, and returns a positive result, unlike a
            // string comparison.
            int minLength = _versionGroups.Length < newVersionNumber._versionGroups.Length ?
                    _versionGroups.Length :
                    newVersionNumber._versionGroups.Length;

            for (int i = 0; i < minLength; i++)
            {
                int result = _versionGroups[i].CompareTo(newVersionNumber._versionGroups[i]);
                if (result != 0)
                {
                    return (result);
                }
            }

            if (_versionGroups.Length == newVersionNumber._versionGroups.Length)
            {
                return (0);
            }
            else if (_versionGroups.Length > newVersionNumber._versionGroups.Length)
            {
                if (!DoesVersionNumberEndsWithNulls(_versionGroups, minLength))
                {
                    return (1);
                }

                return (0);
            }
            else
            {
                // Mirror case with the argument longer: 1.2 against 1.2.1 returns -1.
                if (!DoesVersionNumberEndsWithNulls(newVersionNumber._versionGroups, minLength))
                {
                    return (-1);
                }

                return (0);
            }
        }

        /// <summary>
        /// Check version number for null.
        /// </summary>
        /// <param name="_versionNumberGroupsToCheck">Version number to check</param>
        /// <param name="startingIndex">Initial version number</param>
        /// <returns>True or false</returns>
        private static bool DoesVersionNumberEndsWithNulls(int[] _versionNumberGroupsToCheck, int startingIndex)
        {
            // Starts at the first group past the shorter number's length, checking only the groups
            // that had no counterpart.
            for (int i = startingIndex; i < _versionNumberGroupsToCheck.Length; i++)
            {
                if (_versionNumberGroupsToCheck[i] != 0)
                {
                    return (false);
                }
            }

            return (true);
        }
        #endregion

        #region Fields
        private const char VersionGroupSeparator = '.';
        private readonly int[] _versionGroups;
        private static readonly Regex _versionNumberCheckRegex = new Regex(@"\A\d{1,5}(\." +
                                                           @"\d{1,5})*\Z");
        #endregion
    }
}
