/*
 * Turns sets of ProductOptions into the single inverted byte that is programmed into a key, and
 * names the two standard option sets.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Pritelio.Application.Security
{
    public static class OptionsBufferMaker
    {
        public static byte MakeOptionsBuffer(params ProductOptions[] option)
        {
            // Null gives 0xFF, the same byte an empty array gives: no options.
            if (option == null)
                return 0xFF;
            // Bits are ORed, then inverted. Options worth 0x01 and 0x04 give 0x05, stored as 0xFA,
            // and NetHasp.AllOptions XORs with 0xFF to get 0x05 back.
            byte result = 0;
            //Any required option that is not present will be left unset
            foreach (var requiredOption in option)
                result |= (byte)requiredOption;
            //The option bits are programmed inverted - odd eh!?
            return (byte)~result;
        }

        public static byte? MakeOptionsBuffer(DongleProgrammingProductOption option)
        {
            switch (option)
            {
                case DongleProgrammingProductOption.WithoutDige:
                    return MakeOptionsBuffer(OptionsArrayMaker.WithoutDige.ToArray());
                case DongleProgrammingProductOption.WithDige:
                    return MakeOptionsBuffer(OptionsArrayMaker.WithDige.ToArray());
                default:
                    // Any value other than the two known ones throws ArgumentException.
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unrecognised value for options: {0}", option), "option");
            }
        }
    }

    public static class OptionsArrayMaker
    {
        private static readonly ProductOptions[] alwaysOnOptions = new[] { ProductOptions.Inca, ProductOptions.SameSpots, ProductOptions.AutoAlign };

        public static System.Collections.Generic.IEnumerable<ProductOptions> WithoutDige { get { return alwaysOnOptions; } }

        /// <summary>
        /// The always-on options plus Csa. A new sequence is built on each read.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ProductOptions> WithDige { get { return alwaysOnOptions.Concat(new []{ ProductOptions.Csa }); } }
    }
}
