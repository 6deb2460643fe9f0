using System;
using System.Text;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Hides strings (such as the RPC security context) from a casual look at the <b>VistALink</b> messages.
    /// This is obfuscation, not encryption: the first character of the obfuscated string carries a key chosen 
    /// at random, and every following character is the original printable ASCII character rotated within the 
    /// printable ASCII characters by the key, plus one, plus its position.
    /// </summary>
    public static class VistAObfuscator
    {
        #region Public methods

        /// <summary>
        /// Obfuscates a string of printable ASCII characters.
        /// </summary>
        /// <param name="stringToObfuscate">String to obfuscate</param>
        /// <returns>Obfuscated string, one character longer than the source string</returns>
        /// <exception cref="ArgumentException">The string contains a character that is not printable ASCII</exception>
        public static string Obfuscate(string stringToObfuscate)
        {
            if (stringToObfuscate == null)
            {
                throw new ArgumentNullException("stringToObfuscate");
            }

            int key;
            // System.Random is not thread-safe, and this one instance is shared by all callers.
            lock (_random)
            {
                key = _random.Next(KeyCount);
            }

            StringBuilder result = new StringBuilder(stringToObfuscate.Length + 1);
            result.Append((char)(FirstKeyChar + key));

            // Example with key 0: position 0 shifts by 1, so 'A' (65) becomes 'B'. Position 1
            // shifts by 2. An empty input yields only the key character.
            for (int i = 0; i < stringToObfuscate.Length; i++)
            {
                char c = stringToObfuscate[i];
                if (!IsPrintableAscii(c))
                {
                    throw new ArgumentException(SR.Exceptions.VistAObfuscatorInvalidCharacterInStringToObfuscate((int)c),
                        "stringToObfuscate");
                }
                result.Append(Rotate(c, GetShift(key, i)));
            }

            return result.ToString();
        }

        /// <summary>
        /// Restores a string obfuscated by <see cref="Obfuscate"/>.
        /// </summary>
        /// <param name="stringToDeobfuscate">Obfuscated string</param>
        /// <returns>The original string</returns>
        /// <exception cref="ArgumentException">The string is empty or was not produced by <see cref="Obfuscate"/></exception>
        public static string Deobfuscate(string stringToDeobfuscate)
        {
            if (stringToDeobfuscate == null)
            {
                throw new ArgumentNullException("stringToDeobfuscate");
            }
            if (stringToDeobfuscate.Length < 1)
            {
                throw new ArgumentException(SR.Exceptions.VistAObfuscatorStringToDeobufscateIsTooShort(), "stringToDeobfuscate");
            }

            int key = stringToDeobfuscate[0] - FirstKeyChar;
            if (key < 0 || key >= KeyCount)
            {
                throw new ArgumentException(SR.Exceptions.VistAObfuscatorStringToDeobufscateIsInvalid(), "stringToDeobfuscate");
            }

            StringBuilder result = new StringBuilder(stringToDeobfuscate.Length - 1);
            for (int i = 1; i < stringToDeobfuscate.Length; i++)
            {
                char c = stringToDeobfuscate[i];
                if (!IsPrintableAscii(c))
                {
                    throw new ArgumentException(SR.Exceptions.VistAObfuscatorStringToDeobufscateIsInvalid(), "stringToDeobfuscate");
                }
                result.Append(Rotate(c, PrintableCharCount - GetShift(key, i - 1)));
            }

            return result.ToString();
        }

        #endregion

        #region Private methods

        private static bool IsPrintableAscii(char c)
        {
            return (c >= FirstPrintableChar && c < FirstPrintableChar + PrintableCharCount);
        }

        private static int GetShift(int key, int position)
        {
            return (key + 1 + position) % PrintableCharCount;
        }

        private static char Rotate(char c, int shift)
        {
            // The offset is at most 94 and the shift at most 95, so the sum cannot overflow. The
            // result always lies in printable ASCII, 32 to 126.
            return (char)(FirstPrintableChar + (c - FirstPrintableChar + shift) % PrintableCharCount);
        }

        #endregion

        #region Fields

        private const int FirstPrintableChar = 32;
        private const int PrintableCharCount = 95;
        private const int FirstKeyChar = 33;
        private const int KeyCount = 30;

        private static readonly Random _random = new Random();

        #endregion
    }
}
