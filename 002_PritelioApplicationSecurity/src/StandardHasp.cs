/*
 * Keeps licence data in the memory of a standard HASP, using the word and block primitives of the
 * Hasp base, which this class points at the HASP read and write commands. The registration word is
 * word 0, and the option flags sit at block address 18. Four embargo nibbles are packed per word
 * from word 1 up. Each product slot has a four-byte record at block address 48 + slot × 4, where
 * slot is the dongle id minus firstProductNumber and must be 0–15. Values are stored so that
 * erased 0xFF bytes read as no options, embargo 0 and no product. Read and write failures surface
 * as HaspProgrammingException.
 */
using Pritelio.Application.Security.HaspKey;
using Pritelio.Application.Security.Properties;

namespace Pritelio.Application.Security
{
    /// <summary>
    ///  A standard HASP is a HASP for which reading and writing is performed in words or blocks.
    /// </summary>
    public abstract class StandardHasp : Hasp
    {
        #region private methods & fields
        private readonly int firstProductNumber;  // subtracted from the product's dongle id to get its slot on the dongle
        #endregion

        #region constructors
        /// <summary>
        /// Used when the Hasp is created manually.
        /// </summary>
        protected StandardHasp(int firstProductNumber, int password1, int password2, HaspType haspType)
            : base(password1, password2, haspType)
        {
            this.firstProductNumber = firstProductNumber;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Routes every two-argument call to the base three-argument overload with 0 in the middle
        /// position, which Present, SecurityId and IsAnyHaspPresent all rely on.
        /// </summary>
        protected override void HaspCall(HaspService service, HaspCallParameters parameters)
        {
            HaspCall(service, 0, parameters);
        }

        #endregion

        #region IHasp

        public override bool Present()
        {
            // The KeyIdRead query follows only when the IsHasp probe answers, and each must return
            // 1 in Value1 for the result to be true.
            if (!IsAnyHaspPresent())
            {
                return (false);
            }

            HaspCallParameters parameters = new HaspCallParameters(0, null, 0);
            HaspCall(HaspService.KeyIdRead, parameters);
            if (parameters.Value1 == 1)
                return true;
            else
                return false;
        }

        public override string SecurityId
        {
            get
            {
                // SecureId reports a status in Value3. Only 0 lets Value1 and Value2 be combined
                // by MakeSecurityId; otherwise the id is null.
                HaspCallParameters parameters = new HaspCallParameters();
                HaspCall(HaspService.SecureId, parameters);
                if (parameters.Value3 == 0)
                {
                    return (MakeSecurityId(parameters.Value1, parameters.Value2));
                }
                else
                {
                    return (null);
                }
            }
        }

        protected bool IsAnyHaspPresent()
        {
            HaspCallParameters parameters = new HaspCallParameters(0, null, 0);
            HaspCall(HaspService.IsHasp, parameters);
            if (parameters.Value1 == 1)
                return true;
            else
                return false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Grants a product and level only if four conditions hold: the slot is 0–15, the dongle is
        /// present, the stored embargo number is at least the product's, and the slot record passes
        /// the flag and level test. A failed condition returns false; only a read error throws.
        /// </summary>
        protected override bool CanRunProductAndLevel(ProductNumber productNumber, ProductLevel productLevel)
        {
            int productNumberForDongle = (int) productNumber.DongleId;
            // Slot example: with a firstProductNumber of 16, DongleId 18 gives slot 2, while ids
            // below firstProductNumber give negative slots and are refused.
            productNumberForDongle = productNumberForDongle - this.firstProductNumber;
            
            // Sixteen four-byte slots starting at address 48 end at byte 111, the last of the 112
            // bytes that Clear writes.
            if ((productNumberForDongle) < 0 || productNumberForDongle > 15)
            {
                return false;
            }
            else if (!Present())
            {
                return false;
            }
            else if (EmbargoNumber(productNumber) < productNumber.EmbargoNumber)
            {
                return false;
            }
            else
            {
                try
                {
                    // Byte 0 needs its top five bits (0xF8) set, and the byte indexed by the
                    // ProductLevel value (Entry 1, Light 2, Full 3) must be 0. Slot 2 reads bytes
                    // 56–59, so Full checks byte 59. None indexes byte 0, which cannot be both
                    // flagged and zero, so None is never granted.
                    int startAddress = 48 + (productNumberForDongle * 4);
                    byte[] productData = ReadBlock(startAddress, 4);
                    return ((productData[0] & 0xF8) == 0xF8 && productData[(int) productLevel] == 0);
                }
                catch (SecurityException e)
                {
                  throw new HaspProgrammingException(Resources.CannotReadDongle, e);
                }
            }
        }



        #endregion

        #region Clear and program dongle

        /// <summary>
        /// Writing 0xFF everywhere leaves the options reading as None and every embargo nibble as
        /// 0. Every product record keeps nonzero level bytes, so CanRunProductAndLevel refuses them
        /// all.
        /// </summary>
        public override void Clear()
        {
            // Clear the entire HASP memory of 112 bytes.
            int bufferLength = 112;
            byte[] buffer = new byte[bufferLength];

            for (int i = 0; i != buffer.Length; i++)
            {
                buffer[i] = 0xFF;
            }
            try
            {
                WriteBlock(0, bufferLength, buffer);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        /// <summary>
        /// Programs the dongle to be able to use the given product and level.
        /// </summary>
        /// <param name="productNumber">The product number.</param>
        /// <param name="level">The level.</param>
        public override void ProgramProduct(int users, ProductNumber productNumber, ProductLevel level)
        {
            // Uses the same slot rule as CanRunProductAndLevel, but an out-of-range slot throws
            // instead of returning false.
            int productNumberForDongleOut = (int) productNumber.DongleId - this.firstProductNumber;
            if ((productNumberForDongleOut) < 0 || productNumberForDongleOut > 15)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle);
            }
            int length = 4;
            int startAddress = 48 + (productNumberForDongleOut * 4);

            try
            {
                // Read-modify-write keeps the other level bytes, so programming Light after Entry
                // leaves both bytes at 0 and both levels granted. Byte 0 becomes exactly 0xF8,
                // which passes the flag test.
                byte[] productData = ReadBlock(startAddress, length);
                productData[0] = 0xF8;
                productData[(int) level] = 0;
                WriteBlock(startAddress, length, productData);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
            // Runs only after the record write has succeeded, and wraps its own read and write
            // errors.
            ProgramEmbargoNumber(productNumberForDongleOut, productNumber.EmbargoNumber);
        }

        /// <summary>
        /// Stores a slot's embargo number in a four-bit field. Word slot/4 + 1 holds one group of
        /// four slots: byte 1 takes the first two slots of the group, and byte 0 the last two. Even
        /// slots use the low nibble and odd slots the high one.
        /// </summary>
        private void ProgramEmbargoNumber(int productNumberForDongle, int embargoNumber)
        {
            int wordAddress = (productNumberForDongle/4) + 1;
            try
            {
                byte[] productData = ReadWord(wordAddress);
                byte adjustedEmbargoNumber = (byte)embargoNumber;
                // The value is stored XOR 15 so that an erased nibble 0xF reads back as embargo 0,
                // and values 0–15 round-trip through EmbargoNumber.
                adjustedEmbargoNumber = (byte)(adjustedEmbargoNumber ^ 15);
                int byteIndex = (productNumberForDongle % 2);
                // shiftFactor is a multiplier of 1 or 16, not a bit count, and multiplying by 16
                // moves the value into the high nibble for odd slots.
                int shiftFactor = 1 << (byteIndex * 4);
                byte mask = (byte)(15 << (byteIndex * 4));
                // The resulting mask keeps the other nibble and clears this slot's one: 0xF0 for
                // even slots, 0x0F for odd slots.
                mask  = (byte) (mask ^ 255);

                int variableByteIndex = 0;
                if ((productNumberForDongle%4) < 2)
                {
                    variableByteIndex = 1;
                }

                // Example: slot 5 with embargo 3 uses word 2, byte 1, high nibble. Since 3 XOR 15
                // = 12, byte 1 becomes (old & 0x0F) | 0xC0.
                productData[variableByteIndex] = (byte) (productData[variableByteIndex] & mask);
                productData[variableByteIndex] = (byte) (productData[variableByteIndex] | (adjustedEmbargoNumber*shiftFactor));
                WriteWord(wordAddress, productData);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        /// <summary>
        /// Reverses ProgramEmbargoNumber: it picks the same word, byte and nibble, divides by 1 or
        /// 16 to move the nibble down, then undoes the XOR 15. For slot 5, a byte 1 of 0xC0 gives
        /// 0xC0 / 16 = 12, and 12 ^ 15 = 3.
        /// </summary>
        public override int EmbargoNumber(ProductNumber productNumber)
        {
            int productNumberForDongle = (int) productNumber.DongleId - this.firstProductNumber;

            if ((productNumberForDongle) < 0 || productNumberForDongle > 15)
            {
                throw new HaspProgrammingException(Resources.CannotReadDongle);
            }
            
            int wordAddress = (productNumberForDongle / 4) + 1;
            try
            {
                byte[] productData = ReadWord(wordAddress);
                int byteIndex = 0;

                if ((productNumberForDongle % 4) < 2)
                {
                    byteIndex = 1;
                }
                int multByteIndex = (productNumberForDongle%2);
                byte mask = (byte)(15 << (multByteIndex * 4));
                int mult = (1 << (multByteIndex * 4));

                byte value = productData[byteIndex];
                value = (byte)(value & mask);
                value = (byte)(value / mult);
                value = (byte)(value ^ 15);
                return value;
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }

        }

        #endregion

        #region Registration
        /// <summary>
        /// Marks the dongle as registered by writing word 0 as the bytes {0, 1}, of which
        /// IsRegistered tests only byte 1.
        /// </summary>
        public override void RegisterDongle()
        {
            try
            {
                byte[] word = new byte[2];
                word[0] = 0;
                word[1] = 1;
                WriteWord(0, word);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        /// <summary>
        /// Returns true only when byte 1 of word 0 is exactly 1, as RegisterDongle writes it.
        /// </summary>
        public override bool IsRegistered()
        {
            try
            {
                byte[] word = ReadWord(0);
                if (word[1] == 1)
                {
                    return true;
                }
                return false;
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotReadDongle, e);
            }
        }
        #endregion

        #region options
        /// <summary>
        /// Writes the option byte unchanged at block address 18, followed by 0xFF. AllOptions
        /// returns its complement, so callers pass inverted flags: to enable Csa and SameSpots
        /// (0x09), pass 0xF6.
        /// </summary>
        public override void ProgramOptions(byte options)
        {
            int length = 2;
            int address = 18;
            byte[] bytes = new byte[length];

            bytes[0] = options;
            bytes[1] = 0xFF;

            try
            {
                WriteBlock(address, length, bytes);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        public override ProductOptions AllOptions
        {
            get
            {
                int length = 2;
                int address = 18;
                try
                {
                    byte[] bytes = ReadBlock(address, length);
                    // Complementing makes cleared bits mean enabled, so a stored 0xF6 yields Csa |
                    // SameSpots and an erased 0xFF yields None.
                    return (ProductOptions)(bytes[0] ^ 0xFF);
                }
                catch (SecurityException e)
                {
                    throw new HaspProgrammingException(Resources.CannotReadDongle, e);
                }
            }
        }
        #endregion


        #region Local member variables

        /// <summary>
        /// These command properties tell the Hasp base which HASP services its word and block reads
        /// and writes use.
        /// </summary>
        protected override HaspService WriteWordCommand
        {
            get { return HaspService.HaspWriteCommand; }
        }

        protected override HaspService ReadWordCommand
        {
            get { return HaspService.HaspReadCommand; }
        }

        protected override HaspService WriteBlockCommand
        {
            get { return HaspService.HaspWriteBlockCommand; }
        }

        protected override HaspService ReadBlockCommand
        {
            get { return HaspService.HaspReadBlockCommand; }
        }

        #endregion
    }

}
