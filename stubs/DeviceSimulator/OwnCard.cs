// Part of the terminal stand-ins: the card a stand-in "reads", all made from its number.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DeviceSimulator
{
    /// <summary>
    /// Expiry, issuer and tracks of the stand-ins' own card, made from its number.
    /// </summary>
    public static class OwnCard
    {
        /// <summary>
        /// The expiry as YYMM: December of 2030 plus the last digit of the number.
        /// </summary>
        public static string ExpiryYYMM(string number)
        {
            return "3" + number[number.Length - 1] + "12";
        }

        /// <summary>
        /// The issuer by the first digit, 5 characters at most.
        /// </summary>
        public static string Issuer(string number)
        {
            switch (number[0])
            {
                case '3': return "AMEX";
                case '4': return "VISA";
                case '5': return "MC";
                default: return "CARD";
            }
        }

        public static string Track1(string number)
        {
            return "B" + number + "^TEST/CARD^" + ExpiryYYMM(number) + "101";
        }

        public static string Track2(string number)
        {
            return number + "=" + ExpiryYYMM(number) + "101";
        }

        /// <summary>
        /// The number with all but its first six and last four digits masked.
        /// </summary>
        public static string Masked(string number)
        {
            return number.Substring(0, 6) + new string('*', number.Length - 10) + number.Substring(number.Length - 4);
        }

        /// <summary>
        /// A hex digest of the text: the same text gives the same digest.
        /// </summary>
        public static string Digest(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(text)));
        }
    }
}
