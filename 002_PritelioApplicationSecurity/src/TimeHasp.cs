/*
 * Licence checks for a time-limited HASP that carries its own clock. Single bytes are read and
 * written through the record services. Bytes 0–2 hold the end date's day, month and two-digit
 * year, and byte 3 holds inverted option flags. From byte 8, each byte packs four products at two
 * bits each. CanRunProductAndLevel and AllOptions both require HaspWithinDate, which compares the
 * dongle clock against the stored end date. Embargo numbers and registration are not stored.
 */
using System;
using Pritelio.Application.Security.HaspKey;
using Pritelio.Application.Security.Properties;

namespace Pritelio.Application.Security
{
    public sealed class TimeHasp : Hasp
    {
        #region constructors

        /// <summary>
        /// The base receives a fixed password pair and the TimeHasp type.
        /// </summary>
        public TimeHasp()
            : base(926382498, 926357686, HaspType.TimeHasp)
        {
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Every two-argument call goes to the base overload with 0 in the middle position, as in
        /// StandardHasp.
        /// </summary>
        protected override void HaspCall(HaspService service, HaspCallParameters parameters)
        {
            HaspCall(service, 0, parameters);
        }

        #endregion

        #region IHasp


        public override bool Present()
        {
            if (!IsAnyHaspPresent())
            {
                return (false);
            }

            // After the generic IsHasp probe, an EncryptString call with zeroed values counts as
            // this dongle only when Value2 comes back as 5.
            HaspCallParameters parameters = new HaspCallParameters(0, 0, 0, 0);
            HaspCall(HaspService.EncryptString, parameters);
            if (parameters.Value2 == 5)
                return true;
            else
                return false;
        }


        private bool IsAnyHaspPresent()
        {
            HaspCallParameters parameters = new HaspCallParameters(0, null, 0);
            HaspCall(HaspService.IsHasp, parameters);
            if (parameters.Value1 == 1)
                return true;
            else
                return false;
        }

        #region Registration

        /// <summary>
        /// Reads one record byte: the address goes in Value1, the byte comes back in Value2, and
        /// Value3 carries a status that must be 0. A SecurityException passes through untouched,
        /// while any other exception becomes an ApiNotSupported SecurityException, so callers catch
        /// one type.
        /// </summary>
        private byte ReadByte(int address)
        {
            try
            {
                HaspCallParameters parameters = new HaspCallParameters(address, 0, 0);
                HaspCall(HaspService.CryptStringApi_ReadRecord, parameters);
                int result = parameters.Value3;
                if (result != 0)
                {
                    throw new SecurityException(SecurityExceptionType.ApiNotSupported);
                }
                return (byte)parameters.Value2;
            }
            catch(SecurityException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw new SecurityException(SecurityExceptionType.ApiNotSupported, e);
            }
        }

        private void WriteByte(int address, byte value)
        {
            try
            {
                // Follows the same pattern as ReadByte, with the value in Value2, and a nonzero
                // status or any non-security exception becomes ApiWriteError.
                HaspCallParameters parameters = new HaspCallParameters(address, (int)value, 0);
                HaspCall(HaspService.CryptStringApi_WriteRecord, parameters);
                int result = parameters.Value3;
                if (result != 0)
                {
                    throw new SecurityException(SecurityExceptionType.ApiWriteError);
                }
            }
            catch(SecurityException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw new SecurityException(SecurityExceptionType.ApiWriteError, e);
            }
        }
        #endregion

        #region rest

        /// <summary>
        /// Requires presence and an unexpired date, then reads the product's two-bit level code.
        /// Codes are 0 Entry, 1 Light, 2 Full and 3 none, and a request passes when the code is at
        /// least the requested ProductLevel minus 1. Example: id 5 reads byte 9 (8 + 5/4) with
        /// shift (5 % 4) × 2 = 2. If that byte is 0x08 the code is 2, so Entry, Light and Full all
        /// pass.
        /// </summary>
        protected override bool CanRunProductAndLevel(ProductNumber productNumber, ProductLevel productLevel)
        {
            int productNumberForDongle = (int) productNumber.DongleId;
            if (!Present())
            {
                return false;
            }
            else if (!HaspWithinDate())
            {
                return false;
            }
            else
            {
                try
                {
                    int startAddress = 8 + ((productNumberForDongle)/4);
                    int level = ReadByte(startAddress);
                    if (productNumberForDongle > 15)
                    {
                        productNumberForDongle -= 16;
                    }
                    int shiftFactor = (productNumberForDongle%4)*2;
                    level = level >> shiftFactor;
                    level &= 3;
                    // Code 3 means unlicensed and is also the value that Clear leaves behind.
                    if (level == 3)
                    {
                        return false;
                    }
                    // ProductLevel None gives −1 here, so any licensed code passes it.
                    return (level >= (((int)productLevel) - 1));
                }
                catch (SecurityException e)
                {
                    throw new HaspProgrammingException(Resources.CannotReadDongle, e);
                }
            }
        }

        /// <summary>
        /// Registration has no storage on this dongle, so this does nothing and IsRegistered
        /// returns false.
        /// </summary>
        public override void RegisterDongle()
        {
        }

        public override bool IsRegistered()
        {
            return(false);
        }

        

        #endregion

        /// <summary>
        /// Decodes the bytes 0–2 written by SetEndDate. Two-digit years below 92 map to 20xx and
        /// the rest to 19xx, so 5 gives 2005 and 95 gives 1995.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                byte day = ReadByte(0);
                byte month = ReadByte(1);
                int year = ReadByte(2);

                if (year < 92)
                    year = (year + 2000);
                else 
                    year = (year + 1900);

                try
                {
                    // An impossible combination, such as the 255 bytes left by Clear, makes the
                    // constructor throw and yields DateTime.MinValue, which HaspWithinDate treats
                    // as expired.
                    return (new DateTime(year, month, day));
                }
                catch(ArgumentException)
                {
                    //Day is out of range
                    return (DateTime.MinValue);
                }
            }
        }

        /// <summary>
        /// Uses the FillRecord service, and Value3 must be 0 for Value1 and Value2 to form the id;
        /// otherwise the id is null.
        /// </summary>
        public override string SecurityId
        {
            get
            {
                HaspCallParameters parameters = new HaspCallParameters();
                HaspCall(HaspService.FillRecord, parameters);
                if (parameters.Value3 == 0)
                {
                    return MakeSecurityId(parameters.Value1, parameters.Value2);
                }
                return null;
            }
        }


        /// <summary>
        /// This dongle has no word access, so the word commands throw NotSupportedException and
        /// block access maps to the EraseRecord and ReadRecord services.
        /// </summary>
        protected override HaspService WriteWordCommand
        {
            get { throw new NotSupportedException(); }
        }

        protected override HaspService ReadWordCommand
        {
            get { throw new NotSupportedException(); }
        }

        protected override HaspService WriteBlockCommand
        {
            get { return HaspService.EraseRecord; }
        }

        protected override HaspService ReadBlockCommand
        {
            get { return HaspService.ReadRecord; }
        }

        /// <summary>
        /// A clock reading of 1 January 2000 or an undecodable end date counts as expired. Both
        /// dates carry no time part and the comparison is strict, so the check already fails on the
        /// end date itself.
        /// </summary>
        public bool HaspWithinDate()
        {
            DateTime current = CurrentDate;
            DateTime end = EndDate;
            if (current == new DateTime(2000, 1, 1) || end == DateTime.MinValue)
            {
                return false;
            }
            return (current < end);
        }

        /// <summary>
        /// Builds the clock date from Value1 (day), Value2 (month) and Value4 (two-digit year),
        /// using the same 92 pivot as EndDate. Unlike EndDate, this method does not catch an
        /// impossible date, so the DateTime constructor's exception reaches the caller.
        /// </summary>
        private DateTime GetCurrentDateFromHasp()
        { 
            HaspCallParameters parameters = new HaspCallParameters(0, 0, 0, 0);
            HaspCall(HaspService.GetRtc, parameters);

            int day = parameters.Value1;
            int month = parameters.Value2;
            int year = parameters.Value4;
            if (year < 92)
                year = (year + 2000);
            else
                year = (year + 1900);

            return (new DateTime(year, month, day));
        }

        public DateTime CurrentDate
        {
            get { return GetCurrentDateFromHasp(); }
        }

        /// <summary>
        /// Erases both memory areas to 0xFF, wrapping only SecurityException as
        /// HaspProgrammingException.
        /// </summary>
        public override void Clear()
        {
            try
            {
                // First area
                Clear496ByteMemory();
                Clear16ByteMemory();
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        /// <summary>
        /// Writes one 496-byte block of 0xFF, naming HaspWriteBlockCommand explicitly instead of
        /// the WriteBlockCommand property, which maps to EraseRecord here.
        /// </summary>
        private void Clear496ByteMemory()
        {
            int length = 496;
            byte[] buffer = new byte[length];

            for (int i = 0; i != buffer.Length; i++)
            {
                buffer[i] = 255;
            }
            WriteBlock(0, length, buffer, HaspService.HaspWriteBlockCommand);
        }

        /// <summary>
        /// Erases the 16 record bytes one at a time through WriteByte. Afterwards the end date
        /// cannot be decoded, no options are set, and ids 0–31 all read code 3.
        /// </summary>
        private void Clear16ByteMemory()
        {
            int length = 16;
            for (int i = 0; i != length; i++)
            {
                WriteByte(i, 255);
            }
        }

        /// <summary>
        /// Rewrites only this product's two-bit field, storing level − 1 (Entry 0, Light 1, Full
        /// 2). Example: id 5 at Full reads byte 9, the mask ~(3 &lt;&lt; 2) = 0xF3 clears bits 2–3,
        /// and 2 &lt;&lt; 2 = 0x08 is OR'd in. Unlike StandardHasp, a new level replaces the old
        /// one instead of adding to it.
        /// </summary>
        public override void ProgramProduct(int users, ProductNumber productNumber, ProductLevel level)
        {
            int productNumberForDongle = (int) productNumber.DongleId;
            int startAddress = 8 + ((productNumberForDongle)/4);

            byte currentLevels = ReadByte(startAddress);
            if (productNumberForDongle > 15)
            {
                productNumberForDongle -= 16;
            }
            int shiftFactor = (productNumberForDongle%4)*2;

            byte mask = 3;
            mask <<= shiftFactor;
            mask = (byte) ~mask;
            currentLevels &= (mask);

            byte temp = (byte)((int) level - 1);

            byte newLevel = (byte)(temp <<  shiftFactor);
            currentLevels |= newLevel;

            try
            {
                WriteByte(startAddress, currentLevels);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }


        }

        /// <summary>
        /// Stores the option byte unchanged in record byte 3, and AllOptions returns its
        /// complement, so callers pass inverted flags.
        /// </summary>
        public override void ProgramOptions(byte options)
        {
            int address = 3;
            try
            {
                WriteByte(address, options);
            }
            catch (SecurityException e)
            {
                throw new HaspProgrammingException(Resources.CannotWriteDongle, e);
            }
        }

        /// <summary>
        /// No embargo field exists on this dongle, so 0 is returned for every product.
        /// </summary>
        public override int EmbargoNumber(ProductNumber productNumber)
        {
            return 0;
        }

        public override ProductOptions AllOptions
        {
            get
            {
                // Outside the licence period no options are reported, even if byte 3 has bits
                // cleared.
                if (!HaspWithinDate())
                {
                    return ProductOptions.None;
                }

                int address = 3;
                try
                {
                    byte options = ReadByte(address);
                    return (ProductOptions)(options ^ 0xFF);
                }
                catch (SecurityException e)
                {
                    throw new HaspProgrammingException(Resources.CannotReadDongle, e);
                }
            }
        }

        /// <summary>
        /// Sets the dongle clock using the value slots that GetRtc reads back: day in Value1, month
        /// in Value2, and year minus 2000 in Value4. Years 2000–2091 round-trip, since two-digit
        /// values of 92 and above read back as 19xx.
        /// </summary>
        public void SetCurrentDateOnDongle(DateTime value)
        {
            byte day = (byte)(value.Day); 
            byte month = (byte) (value.Month); 
            byte year = (byte) ((value.Year) - 2000); 
            
            HaspCallParameters parameters = new HaspCallParameters((int)day, (int)month, 0, (int)year);
            HaspCall(HaspService.SetRtc, parameters);
        }

        /// <summary>
        /// Writes the end date into bytes 0–2 in the form EndDate decodes, with the same 2000–2091
        /// round-trip range.
        /// </summary>
        public void SetEndDate(DateTime value)
        {
            byte day = (byte)(value.Day);
            byte month = (byte)(value.Month);
            byte year = (byte)((value.Year) - 2000);

            WriteByte(0, day);
            WriteByte(1, month);
            WriteByte(2, year);
        }
        #endregion
    }
}
