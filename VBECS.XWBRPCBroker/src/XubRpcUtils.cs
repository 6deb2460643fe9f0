/*
 * Length-prefix helpers for the broker frames: LPack writes the length as zero-padded decimal
 * digits, and SPack writes it as a single character code.
 */
using System;
using System.Text;

namespace renrelio.VBECS.XWBRPCBroker
{
    internal class XubRpcUtils
    {
        public const int CountWidth = 3;

        public static string LPack(string str)
        {
            return LPack(str, CountWidth);
        }

        public static string LPack(string str, int nDigits)
        {
            if (str == null)
            {
                throw new ArgumentException("no string data is provided");
            }

            if (str == string.Empty)
            {
                return "000";
            }

            // Example: "abc" packs to "003abc"; a 1000-character string has a four-digit length
            // and throws.
            if (str.Length.ToString().Length > nDigits)
            {
                throw new Exception($"chars exceeds number of chars for output length {nDigits}");
            }

            return str.Length.ToString().PadLeft(nDigits, '0') + str;
        }

        public static string SPack(string str)
        {
            if (str == null)
            {
                throw new ArgumentException("no string data is provided");
            }

            if (str.Length > 255)
            {
                throw new ArgumentException("To generate message string must not exceed 255 chars");
            }

            // The length becomes one char, so "XUS GET TOKEN" (13 chars) is preceded by the char
            // with code 13.
            return (char)str.Length + str;
        }
    }
}
