using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Pritelio.Application.Security.HaspKey;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Network HASP key. After a successful Login, lastLoginProgramNumber is non-zero and every
    /// call made without an explicit program number uses it, and word and block reads and writes
    /// switch to the file commands. Logout sets it back to zero.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors",
        Justification = "This class has been carefully written so that this doesn't matter.")]
    public sealed class NetHasp : Hasp, INetHasp
    {
        private string haspId;
        /// <summary>
        /// Sent with PreventNag straight after each successful login.
        /// </summary>
        private const int timeoutMinutes = 1380;
        //The last program number that logged in successfully
        private int lastLoginProgramNumber;

        public IConfigurationFile ConfigurationFile { get; private set; }

        //Returns the error code of the last operation, or zero if there was no error
        public int LastError { get; private set; }

        //Constructs a NetHasp instance
        public NetHasp(IConfigurationFile configurationFile)
            : base(926377390, 926371638, HaspType.NetHasp)
        {
            // Start from nethasp.ini beside the startup executable, or in the current directory,
            // so there is always a file to name. The given file replaces it only if it exists
            // right now.
            ConfigurationFile = DefaultConfigurationFile();
            if (configurationFile != null)
            {
                configurationFile.Refresh();
                if (configurationFile.Exists)
                    ConfigurationFile = configurationFile;
            }

            // Releases the product's login on the key whenever the product is removed.
            ProductRemoved += (sender, args) => Logout(args.Product);
        }

        public static IConfigurationFile DefaultConfigurationFile()
        {
            var folderName = GetDefaultConfigurationFolderName();
            var fileName = System.IO.Path.Combine(folderName, "nethasp.ini");
            return new ConfigurationFile(new FileInfo(fileName));
        }

        private static string GetDefaultConfigurationFolderName()
        {
            //Not really worth creating a whole infrastructure just for this
            var startupExeInfo = Atlanta.Program.ProgramVersionInfo.StartupExe;
            if (startupExeInfo != null && startupExeInfo.Directory != null)
                return startupExeInfo.Directory.FullName;
            return Environment.CurrentDirectory;
        }

        //Calls the HASP API
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void HaspCall(HaspService service, HaspCallParameters parameters)
        {
            // Uses the program number of the last successful login, which is zero before any login
            // and after Logout.
            HaspCall(service, lastLoginProgramNumber, parameters);
        }

        //Is a Hasp key (maybe on the network) present?
        //[returns]true if any Hasp key file is present, false if it's not
        public override bool Present()
        {
            // Both must hold: some key must be located, and the local count query must report at
            // least one.
            return IsAnyHaspPresent() && PresentLocally();
        }

        //Is a Hasp key attached locally present?
        //[returns]true if a Hasp key file is present, false if it's not
        public bool PresentLocally()
        {
            //callParms.value0 is zero to return qty of locally found Hasp keys 
            var callParms = new HaspCallParameters(0, 0, 0, 0);
            HaspCall(HaspService.Number, 0, callParms);
            return callParms.Value1 > 0;
        }

        //Is a Hasp key of any sort present?
        //[returns]true if a Hasp key file is present, false if it's not
        private bool IsAnyHaspPresent()
        {
            //0 - we don't know the id : "should try to find any attached dongle"
            const int anyHasp = 0;
            const int locatePresent = 1;
            var callParms = new HaspCallParameters(anyHasp, null, 0);

            HaspCall(HaspService.Locate, 0, callParms);
            return (callParms.Value1 == locatePresent);   // Returns LOCATE_PRESENT if "present"
        }

        //Checks that a particular program on the Hasp key is allowed to run
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override bool CanRunProductAndLevel(ProductNumber productNumber, ProductLevel productLevel)
        {
            // Order matters. Login sets the program number that the license query, the id read and
            // the embargo read all go through. A license already held skips the login.
            var product = new HaspProduct(productNumber.DongleId, productLevel);
            try
            {
                if (!AlreadyHaveLicenseFor(product) && !Login(product))
                    return false;
                // Throws HaspProgrammingException rather than returning false when the query
                // itself reports an error.
                if (!LicenseOk(product))
                    return false;
                // Caches the id, so SecurityId stops calling the key from here on.
                GetHaspId(product);
                // An embargo on the key equal to the product's still passes.
                return (EmbargoNumber(productNumber) >= productNumber.EmbargoNumber);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotReadDongle, exception);
            }
        }

        public override string SecurityId
        {
            get
            {
                // Returns the id cached by the last successful product check. Otherwise it asks
                // the key on every read and gives null when Value3 is non-zero.
                if (haspId != null)
                    return haspId;
                var callParms = new HaspCallParameters();
                HaspCall(HaspService.GetId, 0, callParms);
                return (callParms.Value3 == 0) ? MakeSecurityId(callParms.Value1, callParms.Value2) : null;
            }
        }

        //Get the Hasp id
        private void GetHaspId(HaspProduct product)
        {
            var callParms = new HaspCallParameters();
            HaspCall(HaspService.GetIdInfoChallengeResponse, product.ApplicationId, callParms);
            // A non-zero Value3 keeps whatever id was cached before.
            if (callParms.Value3 == 0)
                haspId = MakeSecurityId(callParms.Value1, callParms.Value2);
        }

        //Log into a Hasp key
        private bool Login(HaspProduct product)
        {
            // With no nethasp.ini no login is attempted, so LastError keeps its previous value.
            if (!MightNetHaspIniExist())
                return false;

            //Nethasp doesn't always recognise the nethasp.ini file, even though we've deliberately put it into place, so
            //we tell it explicitly where to find it.
            SetConfigurationFile(product.ApplicationId);

            var callParms = new HaspCallParameters();
            HaspCall(HaspService.Login, product.ApplicationId, callParms);
            // On failure the program number stays at its previous value.
            if (!LastCommandOk())
                return false;

            lastLoginProgramNumber = product.ApplicationId;

            //Avoid nag dialogs from Hasp
            var callParms2 = new HaspCallParameters(0, 0, 0, 0);
            HaspCall(HaspService.PreventNag, timeoutMinutes, lastLoginProgramNumber, callParms2);
            return true;
        }

        private void SetConfigurationFile(int programNumber)
        {
            // The path goes to the key as ASCII bytes together with an explicit length.
            var encodedName = System.Text.Encoding.ASCII.GetBytes(ConfigurationFile.FullName);
            var parms = new HaspCallParameters(0, encodedName.Length, 0, encodedName);
            HaspCall(HaspService.SetFileName, programNumber, parms);
        }

        //Determines if there might be a nethasp.ini file for the key, without raising any errors because there isn't.
        private bool MightNetHaspIniExist()
        {
            try
            {
                // Refresh so that a file created or deleted since the last look is seen.
                ConfigurationFile.Refresh();
                if (!ConfigurationFile.Exists)
                    return false;
            }
            catch (ArgumentException)
            {
                //Bad file name...
            }
            catch (PathTooLongException)
            {
                //Ditto...
            }
            // An unusable path still counts as "might exist". The login is attempted and the key
            // reports the failure through LastError.
            return true;
        }

        //Log out of the Hasp key
        private void Logout(HaspProduct product)
        {
            var callParameters = new HaspCallParameters();
            HaspCall(HaspService.Logout, product.ApplicationId, callParameters);
            // Later word and block calls fall back to the non-file commands.
            lastLoginProgramNumber = 0;
        }

        //Is the license in the nethasp.ini file OK for a product?
        private bool LicenseOk(HaspProduct product)
        {
            var result = false;
            var parms = QueryNetHaspLicense(product);
            if (LastCommandOk())
            {
                // Value1 is the current user count and Value2 the allowed count, so reaching the
                // limit exactly still passes.
                if (parms.Value1 <= parms.Value2)
                    result = true;
            }
            else //Show an error
                throw new HaspProgrammingException(Properties.Resources.FailedToCheckLicense);
            return result;
        }

        //Queries the hasp key about the number of users
        public HaspCallParameters QueryNetHaspLicense(HaspProduct product)
        {
            var parms = new HaspCallParameters(0, 0, 0, 0); //{NHV_USERS_CURR; NHV_NUM_USERS; free; free}  
            HaspCall(HaspService.QueryNetHaspLicense, product.ApplicationId, parms);
            return parms;
        }

        //Gets the number of users a product can run
        //users : [returns]the number of users
        //productNumber : the product number in question
        public override int NumberOfUsers(ProductNumber productNumber, ProductLevel level)
        {
            var product = new HaspProduct(productNumber.DongleId, level);
            // Each application id owns four words starting at word 48: the user count word, then
            // the used-users word. Id 1 gives word 48, and id 17 gives 48 + 16 * 4 = 112.
            var dataOffsetWord = 48 + ((product.ApplicationId - 1) * 4);
            try
            {
                var numUsersBuffer = ReadBlock(dataOffsetWord, 2);
                var numberOfUsers = numUsersBuffer[0];
                // The count is the low byte. A cleared area holds 0xFF, which is read as no users.
                return (numberOfUsers == 0xFF) ? 0 : numberOfUsers;
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotReadDongle, exception);
            }
        }

        //Did the last command succeed?
        //[returns]true if the last operation reported no error, false if it did
        private bool LastCommandOk()
        {
            //Find out the result of the last operation...
            var callParms = new HaspCallParameters(0, 0, 0, null);
            HaspCall(HaspService.GetLastError, 0, callParms);
            LastError = callParms.Value1;
            return callParms.Value1 == 0;
        }


        //Tests that a particular product can run
        //product : refers to the product in question
        //[returns]true if the product can run, false if it's restricted
        public override bool CanRunProductReporting(ProductNumber productNumber, ProductLevel level)
        {
            // Checks the stored user count and the embargo without logging in or asking how many
            // users are connected.
            return NumberOfUsers(productNumber, level) > 0 && !(EmbargoNumber(productNumber) < productNumber.EmbargoNumber);
        }

        public override void ProgramProduct(int users, ProductNumber productNumber, ProductLevel level)
        {
            var product = new HaspProduct(productNumber.DongleId, level);
            var dataOffsetWord = 48 + ((product.ApplicationId - 1) * 4);
            try
            {
                // The count is held in one byte, so 0 to 255. A stored 0xFF reads back as zero
                // users.
                var numUsersBuffer = new byte[] { (byte)users, 0 };
                WriteBlock(dataOffsetWord, 2, numUsersBuffer);

                // Resets the used-users word to the cleared value.
                var numUsedUsersBuffer = new byte[] { 0xFF, 0xFF };
                WriteBlock(dataOffsetWord + 2, 2, numUsedUsersBuffer);
            }
            catch (SecurityException exception)
            {
                LastCommandOk();    //Release the dongle
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
            // Runs only after both words are written. A failure here leaves the new user count in
            // place.
            ProgramEmbargoNumber(productNumber);
        }

        //Programs the embargo number. The embargo number is programmed into byte-sized portions of
        //the programming data. We are tricksy, and program these one at a time.
        private void ProgramEmbargoNumber(ProductNumber productNumber)
        {
            var productDongleId = (int)productNumber.DongleId;
            var embargo = productNumber.EmbargoNumber;
            // Four products share each word from word 1 onward, one nibble each. For id 6: word
            // 6/4+1 = 2, byte 0 because 6%4 = 2, low nibble because 6 is even. For id 1: word 1,
            // byte 1, high nibble.
            var embargoAddressWord = productDongleId / 4 + 1;
            try
            {
                var embargoBuffer = ReadWord(embargoAddressWord);
                var embargoPart = (byte)embargo;
                // Stored inverted so that a cleared nibble of 0xF reads back as embargo 0. Embargo
                // 3 is stored as 0xC. Only 0 to 15 fit.
                embargoPart ^= 0x0F;
                var embargoOffsetUnit = productDongleId % 2;
                var embargoMultiplier = 1 << (embargoOffsetUnit * 4);
                var embargoMask = (byte)(0x0F << (embargoOffsetUnit * 4));
                embargoMask ^= 0xFF;
                var embargoOffset = (productDongleId % 4 < 2) ? 1 : 0;
                // Clears just this product's nibble and keeps the other three products that share
                // the word.
                embargoBuffer[embargoOffset] &= embargoMask;
                embargoBuffer[embargoOffset] |= (byte)(embargoPart * embargoMultiplier);
                WriteWord(embargoAddressWord, embargoBuffer);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
        }

        //Gets the embargo number.
        //productNumber : the product in question
        //[returns]the embargo number
        public override int EmbargoNumber(ProductNumber productNumber)
        {
            var productDongleId = (int)productNumber.DongleId;
            var embargoAddressWord = (productDongleId / 4) + 1;
            try
            {
                var buffer = ReadWord(embargoAddressWord);
                var embargoOffset = (productDongleId % 4 < 2) ? 1 : 0;
                var embargoOffsetUnit = productDongleId % 2;
                var embargoMask = (byte)(0x0F << (embargoOffsetUnit * 4));
                var embargoMultiplier = 1 << (embargoOffsetUnit * 4);
                var embargoPart = buffer[embargoOffset];
                embargoPart &= embargoMask;
                embargoPart /= (byte)embargoMultiplier;
                // Undoes the inversion, so a cleared key reads embargo 0 for every product.
                embargoPart ^= 0x0F;
                return embargoPart;
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
        }

        //Marks the Hasp as being registered
        public override void RegisterDongle()
        {
            try
            {
                var registeredBuffer = new byte[] { 0, 1 };
                // Byte 1 of word 0 equal to 1 is the only thing IsRegistered looks at. Clear
                // leaves it at 0xFF.
                WriteWord(0, registeredBuffer);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
        }

        //Determines whether the dongle has been programmed
        //[returns]true if it is, false if not
        public override bool IsRegistered()
        {
            try
            {
                var registeredBuffer = ReadWord(0);
                return (registeredBuffer[1] == 1);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotReadDongle, exception);
            }
        }

        //Programs options into the dongle
        //options : the byte whose bits should be set according to the appropriate option flags
        public override void ProgramOptions(byte options)
        {
            // Options take the low byte of word 18. The high byte is kept at the cleared value.
            var optionData = new byte[] {options, 0xFF};
            try
            {
                WriteBlock(18, 2, optionData);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
        }

        //Queries which options are installed in the dongle
        //[returns]all the options that are installed
        public override ProductOptions AllOptions {
            get
            {
                try
                {
                    var options = ReadBlock(18, 2);
                    // Options are stored inverted. A cleared 0xFF reads as no options, and a
                    // stored 0xFA reads as 0x05.
                    return (ProductOptions)(options[0] ^ 0xFF);
                }
                catch (SecurityException exception)
                {
                    throw new HaspProgrammingException(Properties.Resources.CannotReadDongle, exception);
                }
            }
        }

        //Clears all the data in the user area
        public override void Clear()
        {
            //Only clear a maximum of 496 bytes because it always goes wrong on 512 bytes
            var clearingData = new byte[496];
            for (var i = 0; i != clearingData.Length; i++)
                clearingData[i] = 0xFF;
            try
            {
                // After this every product reads zero users and embargo 0, there are no options,
                // and the key is not registered.
                WriteBlock(0, clearingData.Length, clearingData);
            }
            catch (SecurityException exception)
            {
                throw new HaspProgrammingException(Properties.Resources.CannotWriteDongle, exception);
            }
        }

        protected override HaspService ReadWordCommand
        {
            get
            {
                // A logged-in program number selects the file variants for all four commands
                // below.
                if (lastLoginProgramNumber != 0)
                    return HaspService.ReadFile;
                return HaspService.Read;
            }
        }

        protected override HaspService WriteWordCommand
        {
            get
            {
                if (lastLoginProgramNumber != 0)
                    return HaspService.WriteFile;
                return HaspService.Write;
            }
        }

        protected override HaspService ReadBlockCommand
        {
            get
            {
                if (lastLoginProgramNumber != 0)
                    return HaspService.ReadBlockInFile;
                return HaspService.ReadBlock;
            }
        }

        protected override HaspService WriteBlockCommand
        {
            get
            {
                if (lastLoginProgramNumber != 0)
                    return HaspService.WriteBlockInFile;
                return HaspService.WriteBlock;
            }
        }
    }
}
