/*
 * Provides the shared base for hardware-key (HASP dongle) licensing: subclasses supply the
 * device-specific service codes, presence and product checks, and this class builds word and block
 * reads and writes on top of them, all funnelled through one locked call into Device.Hasp. Granted
 * product checks are recorded in a HaspLicenseCollection, whose ProductRemoved notifications are
 * passed on to subscribers of this object's own event. Disposing releases those licenses and
 * closes the device once the collection reports no products licensed anywhere. Device failures are
 * surfaced as SecurityException, with any other exception wrapped as the inner cause.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Pritelio.Application.Security.Properties;
using Pritelio.Application.Security.HaspKey;

namespace Pritelio.Application.Security
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class Hasp : IHasp, IDisposable
    {
        /// <summary>
        /// Static, so every instance of every subclass shares one lock and device calls never
        /// overlap across objects.
        /// </summary>
        private static readonly object haspLock = new object();

        /// <summary>
        /// Stored only in encoded form and passed through DecryptPassword on each device call.
        /// </summary>
        private readonly int password1;
        private readonly int password2;
        private readonly HaspType haspType;

        public abstract bool Present();

        protected abstract bool CanRunProductAndLevel(ProductNumber productNumber, ProductLevel productLevel);

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        public abstract void RegisterDongle();

        public abstract bool IsRegistered();

        public abstract void Clear();

        public abstract void ProgramProduct(int users, ProductNumber productNumber, ProductLevel level);

        public abstract int EmbargoNumber(ProductNumber productNumber);

        public abstract ProductOptions AllOptions { get; }

        public abstract void ProgramOptions(byte options);

        protected abstract void HaspCall(HaspService service, HaspCallParameters parameters);

        public abstract string SecurityId { get; }

        protected abstract HaspService WriteWordCommand { get; }

        protected abstract HaspService ReadWordCommand { get; }

        protected abstract HaspService WriteBlockCommand { get; }

        protected abstract HaspService ReadBlockCommand { get; }

        protected HaspLicenseCollection Licenses { get; set; }

        /// <summary>
        /// Raised with the collection's own sender and args, not this instance, by
        /// OnProductRemoved.
        /// </summary>
        protected event EventHandler<NetHaspProductEventArgs> ProductRemoved;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected Hasp(int password1, int password2, HaspType haspType)
        {
            this.password1 = password1;
            this.password2 = password2;
            this.haspType = haspType;
            // The handler is attached only here, so a subclass that assigns a new collection to
            // Licenses will not forward that collection's removals.
            Licenses = new HaspLicenseCollection();
            Licenses.ProductRemoved += OnProductRemoved;
        }

        private void OnProductRemoved(object sender, NetHaspProductEventArgs args)
        {
            // Skips raising when nothing is subscribed.
            if (ProductRemoved != null)
            {
                ProductRemoved(sender, args);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Passes false, so finalization alone neither releases licenses nor closes the device.
        /// </summary>
        ~Hasp()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "device", Justification = "Disposed by hasp collection")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
            }
        }

        #endregion

        public HaspType HaspType
        {
            get { return haspType; }
        }

        /// <summary>
        /// Checks with ProductNumber and Level but records the license under DongleId and Level,
        /// adding it only on the first successful check so repeated calls do not duplicate entries.
        /// </summary>
        public bool CanRunProduct(LeveledProduct productNumber)
        {
            var product = new HaspProduct(productNumber.DongleId, productNumber.Level);
            if (CanRunProductAndLevel(productNumber.ProductNumber, productNumber.Level))
            {
                if (!AlreadyHaveLicenseFor(product))
                {
                    Licenses.Add(product);
                }
                return true;
            }
            return false;
        }

        public bool CanRunProductReporting(LeveledProduct productNumber)
        {
            return CanRunProductReporting(productNumber.ProductNumber, productNumber.Level);
        }

        /// <summary>
        /// Unlike CanRunProduct, this never records a license; it only asks the device.
        /// </summary>
        public virtual bool CanRunProductReporting(ProductNumber productNumber, ProductLevel level)
        {
            return CanRunProductAndLevel(productNumber, level);
        }

        /// <summary>
        /// Programs every level from Entry up to and including level for each product, so a level
        /// two steps above Entry makes three ProgramProduct calls per product; a level below Entry
        /// or an empty array makes none.
        /// </summary>
        public void ProgramMultipleProducts(ProductLevel level, int users, params ProductNumber[] productNumber)
        {
            foreach (var productNum in productNumber)
            {
                for (var currentLevel = ProductLevel.Entry; currentLevel <= level; currentLevel++)
                {
                    ProgramProduct(users, productNum, currentLevel);
                }
            }
        }

        /// <summary>
        /// Stops at the first product that fails; an empty array returns true.
        /// </summary>
        public bool CanRunMultipleProducts(ProductLevel level, params ProductNumber[] productNumber)
        {
            foreach (var productNum in productNumber)
            {
                if (!CanRunProductReporting(productNum, level))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 unless a subclass overrides it.
        /// </summary>
        public virtual int NumberOfUsers(ProductNumber productNumber, ProductLevel level)
        {
            return 0;
        }

        /// <summary>
        /// True when any requested bit is set in AllOptions, not only when all are; passing no bits
        /// always gives false.
        /// </summary>
        public bool IsOptionOn(ProductOptions options)
        {
            return (AllOptions & options) != 0;
        }

        private void Release()
        {
            Licenses.Release();
            // The count is static, so the device stays open while any other instance still holds a
            // license.
            if (HaspLicenseCollection.CurrentProductsLicensed == 0)
            {
                Device.Close();
            }
        }

        protected bool AlreadyHaveLicenseFor(HaspProduct product)
        {
            return Licenses.HasLicenseFor(product);
        }

        /// <summary>
        /// Splits the int into four bytes, XORs each with an adjusted key and reassembles them; for
        /// key 74 the adjustment gives 74 + 59 - 78 = 55.
        /// </summary>
        private static ushort DecryptPassword(int password, byte key)
        {
            var byte1 = (byte)password;
            var byte2 = (byte)(password >> 8);
            var byte3 = (byte)(password >> 16);
            var byte4 = (byte)(password >> 24);

            key += 59;
            key -= 78;
            byte1 ^= key;
            byte2 ^= key;
            byte3 ^= key;
            byte4 ^= key;

            return (ushort)(byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24));
        }

        [SuppressMessage("Microsoft.Design", "CA1025:ReplaceRepetitiveArgumentsWithParamsArray")]
        protected void HaspCall(HaspService service, int programNumber, HaspCallParameters parameters)
        {
            // Uses a seed code of 0 for calls that need none.
            HaspCall(service, 0, programNumber, parameters);
        }

        [SuppressMessage("Microsoft.Design", "CA1025:ReplaceRepetitiveArgumentsWithParamsArray")]
        protected void HaspCall(HaspService service, int seedCode, int programNumber, HaspCallParameters parameters)
        {
            lock (haspLock)
            {
                // The four parameter slots are passed by ref, so the device's outputs land back in
                // the same HaspCallParameters object the caller reads afterwards.
                Device.Hasp(service, seedCode, programNumber, DecryptPassword(password1, 74), DecryptPassword(password2, 74),
                    ref parameters.parameters[0], ref parameters.parameters[1], ref parameters.parameters[2], ref parameters.parameters[3]);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        protected void WriteWord(int address, byte[] buffer)
        {
            // Exactly two bytes are required because the word is sent as one packed value.
            if (buffer.Length != 2)
            {
                throw new ArgumentException(Resources.NotLengthOfWord, "buffer");
            }
            try
            {
                // Packs the bytes high-first: {0x12, 0x34} becomes 0x1234 (4660).
                var parameters = new HaspCallParameters(address, (256 * buffer[0]) + buffer[1]);
                HaspCall(WriteWordCommand, parameters);
                var hrwError = parameters.Value3;
                // A non-zero status in the third slot means the device rejected the write.
                if (hrwError != 0)
                {
                    throw new SecurityException(SecurityExceptionType.Write);
                }
            }
            catch (SecurityException)
            {
                // Rethrows unchanged so the catch below does not wrap a SecurityException inside
                // another.
                throw;
            }
            catch (Exception exception)
            {
                throw new SecurityException(SecurityExceptionType.Write, exception);
            }
        }

        protected byte[] ReadWord(int address)
        {
            var buffer = new byte[2];
            try
            {
                var parameters = new HaspCallParameters(address);
                HaspCall(ReadWordCommand, parameters);
                var hrwError = parameters.Value3;
                // Unpacks high-first, the reverse of WriteWord: 0x1234 yields {0x12, 0x34}; the
                // bytes are filled before the status is checked, but a non-zero status still
                // throws.
                buffer[0] = (byte)((parameters.Value2 & 0xFF00) >> 8);
                buffer[1] = (byte)(parameters.Value2 & 0x00FF);
                if (hrwError != 0)
                {
                    throw new SecurityException(SecurityExceptionType.Read);
                }
            }
            catch (SecurityException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SecurityException(SecurityExceptionType.Read, exception);
            }
            return buffer;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        protected byte[] ReadBlock(int address, int length)
        {
            // Callers pass byte addresses and lengths, which must be even and non-negative because
            // the device addresses whole 16-bit words.
            if (address < 0 || (address % 2 != 0))
            {
                throw new ArgumentException(Resources.AddressOnWordBoundary, "address");
            }
            if (length < 0 || (length % 2 != 0))
            {
                throw new ArgumentException(Resources.LengthMultipleOfTwo, "length");
            }
            var buffer = new byte[length];
            try
            {
                // Converts to word units: address 10 and length 6 become word 5 and 3 words.
                var nLength = length / 2;
                var nAddress = address / 2;
                var parameters = new HaspCallParameters(nAddress, nLength, 0, buffer);
                HaspCall(ReadBlockCommand, parameters);
                var hrwError = parameters.Value3;
                if (hrwError != 0)
                {
                    throw new SecurityException(SecurityExceptionType.Read);
                }
                // Returns what the device left in the fourth slot rather than the local buffer
                // variable.
                return (byte[])parameters.Parameter4;
            }
            catch (SecurityException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SecurityException(SecurityExceptionType.Read, exception);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        protected void WriteBlock(int address, int length, byte[] buffer)
        {
            // Uses the subclass's default block-write service; the overload below lets callers
            // choose another.
            WriteBlock(address, length, buffer, WriteBlockCommand);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        protected void WriteBlock(int address, int length, byte[] buffer, HaspService writeBlockCommand)
        {
            // Same even, non-negative byte address and length rules as ReadBlock, converted to
            // word units before the call.
            if (address < 0 || (address % 2 != 0))
            {
                throw new ArgumentException(Resources.AddressOnWordBoundary, "address");
            }
            if (length < 0 || (length % 2 != 0))
            {
                throw new ArgumentException(Resources.LengthMultipleOfTwo, "length");
            }
            try
            {
                var nLength = length / 2;
                var nAddress = address / 2;
                var parameters = new HaspCallParameters(nAddress, nLength, 0, buffer);
                HaspCall(writeBlockCommand, parameters);
                int hrwError = parameters.Value3;
                if (hrwError != 0)
                {
                    throw new SecurityException(SecurityExceptionType.Write);
                }
            }
            catch (SecurityException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SecurityException(SecurityExceptionType.Write, exception);
            }
        }

        protected static string MakeSecurityId(int lowWord, int highWord)
        {
            // Formats the two words as "low/high" with invariant culture, so 12 and 34 give
            // "12/34".
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", lowWord, highWord);
        }

        public bool HaveHaspDrivers()
        {
            var parameters = new HaspCallParameters();
            HaspCall(HaspService.GetFeatureInfo, parameters);
            var result = parameters.Value3;
            // Returns true only for zero and the listed negative status codes; any other value,
            // including every positive one, returns false.
            switch (result)
            {
                case -999:
                case -10:
                case -5:
                case -4:
                case -3:
                case -2:
                case -1:
                case 0:
                    return true;
                default:
                    return false;
            }
        }
    }
}
