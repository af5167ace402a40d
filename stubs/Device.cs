// STAND-IN for the HASP device: the HASP driver and the physical keys that the key classes call
// through Device.Hasp and Device.Close. Neither exists on this machine, so this class emulates
// keys in memory. Nothing is plugged in by default; only a test's own call plugs a key in or
// out, or serves one. A network key is programmed while plugged in locally, then Serve moves it,
// memory and all, to a key server. Its logins are its licences: a program number logs in for as
// many users as were programmed for it, where NetHasp.NumberOfUsers reads them. Written from the
// key classes that call it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Pritelio.Application.Security.HaspKey
{
    /// <summary>
    /// One emulated key. It answers only to the password pair of its kind.
    /// </summary>
    public sealed class EmulatedKey
    {
        internal EmulatedKey(int password1, int password2, int idLow, int idHigh)
        {
            Password1 = password1;
            Password2 = password2;
            IdLow = idLow;
            IdHigh = idHigh;
        }

        internal readonly int Password1;
        internal readonly int Password2;
        internal readonly int IdLow;
        internal readonly int IdHigh;
        /// <summary>
        /// Null for a key plugged in locally, else the address it is served at.
        /// </summary>
        internal string Address;
        internal readonly byte[] Memory = Erased(512);
        internal readonly byte[] Records = Erased(16);
        internal DateTime Clock = DateTime.Today;

        internal bool Opens(int password1, int password2)
        {
            return Password1 == password1 && Password2 == password2;
        }

        private static byte[] Erased(int length)
        {
            return Enumerable.Repeat((byte)0xFF, length).ToArray();
        }
    }

    public static class Device
    {
        private const int ok = 0;
        private const int failed = 1;
        private const int noServer = 15;
        private const int noKey = 129;
        private const int notProgrammed = 130;
        private const int tooManyUsers = 133;

        private static readonly List<EmulatedKey> keys = new List<EmulatedKey>();
        /// <summary>
        /// One entry per logged-in user: the key and the program number it logged in with.
        /// </summary>
        private static readonly List<KeyValuePair<EmulatedKey, int>> logins = new List<KeyValuePair<EmulatedKey, int>>();
        private static int lastError;
        private static string configurationFileName;
        private static bool capturing;
        private static int capturedPassword1;
        private static int capturedPassword2;

        public static bool DriversInstalled { get; set; } = true;

        /// <summary>
        /// Plugs in locally a key of the kind that the given key object opens.
        /// </summary>
        public static EmulatedKey PlugIn(IHasp kind, int idLow, int idHigh)
        {
            // The key object's next call gives away the passwords of its kind.
            capturing = true;
            try
            {
                kind.HaveHaspDrivers();
            }
            finally
            {
                capturing = false;
            }
            var key = new EmulatedKey(capturedPassword1, capturedPassword2, idLow, idHigh);
            keys.Add(key);
            return key;
        }

        /// <summary>
        /// Moves a plugged-in key to the key server at an address; its local logins end.
        /// </summary>
        public static void Serve(EmulatedKey key, string address)
        {
            logins.RemoveAll(login => login.Key == key);
            key.Address = address;
        }

        public static void Unplug(EmulatedKey key)
        {
            keys.Remove(key);
            logins.RemoveAll(login => login.Key == key);
        }

        /// <summary>
        /// Unplugs every key and puts the drivers back.
        /// </summary>
        public static void UnplugAll()
        {
            keys.Clear();
            logins.Clear();
            DriversInstalled = true;
        }

        /// <summary>
        /// Ends every login.
        /// </summary>
        public static void Close()
        {
            logins.Clear();
        }

        public static void Hasp(HaspService service, int seedCode, int programNumber, int password1, int password2,
            ref object parameter1, ref object parameter2, ref object parameter3, ref object parameter4)
        {
            if (capturing)
            {
                capturedPassword1 = password1;
                capturedPassword2 = password2;
                return;
            }

            var value1 = Convert.ToInt32(parameter1);
            var value2 = Convert.ToInt32(parameter2);
            var status = ok;
            var key = Reach(password1, password2, programNumber);

            switch (service)
            {
                case HaspService.GetFeatureInfo:
                    parameter3 = DriversInstalled ? ok : failed;
                    return;
                case HaspService.GetLastError:
                    parameter1 = lastError;
                    return;
                case HaspService.IsHasp:
                    parameter1 = keys.Any(k => k.Address == null) ? 1 : 0;
                    break;
                case HaspService.KeyIdRead:
                    parameter1 = key != null && key.Address == null ? 1 : 0;
                    break;
                case HaspService.EncryptString:
                    parameter2 = key != null && key.Address == null ? 5 : 0;
                    break;
                case HaspService.Number:
                    parameter1 = keys.Count(k => k.Address == null && k.Opens(password1, password2));
                    break;
                case HaspService.Locate:
                    parameter1 = keys.Any(k => k.Opens(password1, password2)) ? 1 : 0;
                    break;
                case HaspService.SetFileName:
                    configurationFileName = Encoding.ASCII.GetString((byte[])parameter4, 0, value2);
                    break;
                case HaspService.Login:
                    status = Login(password1, password2, programNumber);
                    break;
                case HaspService.Logout:
                    var login = logins.FindIndex(l => l.Key.Opens(password1, password2) && l.Value == programNumber);
                    if (login >= 0)
                        logins.RemoveAt(login);
                    break;
                case HaspService.PreventNag:
                    break;
                case HaspService.QueryNetHaspLicense:
                    if (key == null)
                    {
                        status = noKey;
                        break;
                    }
                    parameter1 = logins.Count(l => l.Key == key && l.Value == programNumber);
                    parameter2 = ProgrammedUsers(key, programNumber);
                    break;
                default:
                    status = key == null ? noKey : Access(key, service, value1, value2, ref parameter1, ref parameter2, ref parameter4);
                    break;
            }

            parameter3 = status;
            lastError = status;
        }

        /// <summary>
        /// The key a call with these passwords reaches: the one plugged in locally, else the
        /// served key that this program number is logged in to.
        /// </summary>
        private static EmulatedKey Reach(int password1, int password2, int programNumber)
        {
            var local = keys.FirstOrDefault(k => k.Address == null && k.Opens(password1, password2));
            if (local != null || programNumber == 0)
                return local;
            return logins.Where(l => l.Key.Opens(password1, password2) && l.Value == programNumber)
                .Select(l => l.Key).FirstOrDefault();
        }

        private static int Login(int password1, int password2, int programNumber)
        {
            var key = keys.FirstOrDefault(k => k.Address == null && k.Opens(password1, password2));
            if (key == null)
            {
                var address = ServerAddress();
                var served = keys.Where(k => k.Address != null && string.Equals(k.Address, address, StringComparison.OrdinalIgnoreCase)).ToList();
                if (served.Count == 0)
                    return noServer;
                key = served.FirstOrDefault(k => k.Opens(password1, password2));
                if (key == null)
                    return noKey;
            }
            var users = ProgrammedUsers(key, programNumber);
            if (users == 0)
                return notProgrammed;
            if (logins.Count(l => l.Key == key && l.Value == programNumber) >= users)
                return tooManyUsers;
            logins.Add(new KeyValuePair<EmulatedKey, int>(key, programNumber));
            return ok;
        }

        /// <summary>
        /// The users programmed for a program number: the first byte of word 24 + 2 * (number - 1),
        /// where NetHasp.NumberOfUsers reads them. A cleared 0xFF is none.
        /// </summary>
        private static int ProgrammedUsers(EmulatedKey key, int programNumber)
        {
            var word = 24 + (programNumber - 1) * 2;
            if (!InMemory(key, word, 1) || key.Memory[word * 2] == 0xFF)
                return 0;
            return key.Memory[word * 2];
        }

        private static string ServerAddress()
        {
            const string label = "NH_SERVER_ADDR=";
            if (configurationFileName == null || !File.Exists(configurationFileName))
                return null;
            return File.ReadAllLines(configurationFileName)
                .Where(line => line.StartsWith(label, StringComparison.Ordinal))
                .Select(line => line.Substring(label.Length).Trim())
                .FirstOrDefault();
        }

        /// <summary>
        /// Whether the given words, counted from a word address, lie in the key's memory.
        /// </summary>
        private static bool InMemory(EmulatedKey key, int word, int words)
        {
            return word >= 0 && (word + words) * 2 <= key.Memory.Length;
        }

        private static int Access(EmulatedKey key, HaspService service, int value1, int value2,
            ref object parameter1, ref object parameter2, ref object parameter4)
        {
            switch (service)
            {
                case HaspService.SecureId:
                case HaspService.FillRecord:
                case HaspService.GetId:
                case HaspService.GetIdInfoChallengeResponse:
                    parameter1 = key.IdLow;
                    parameter2 = key.IdHigh;
                    return ok;
                case HaspService.HaspReadCommand:
                case HaspService.Read:
                case HaspService.ReadFile:
                    if (!InMemory(key, value1, 1))
                        return failed;
                    parameter2 = (key.Memory[value1 * 2] << 8) | key.Memory[value1 * 2 + 1];
                    return ok;
                case HaspService.HaspWriteCommand:
                case HaspService.Write:
                case HaspService.WriteFile:
                    if (!InMemory(key, value1, 1))
                        return failed;
                    key.Memory[value1 * 2] = (byte)(value2 >> 8);
                    key.Memory[value1 * 2 + 1] = (byte)value2;
                    return ok;
                case HaspService.HaspReadBlockCommand:
                case HaspService.ReadBlock:
                case HaspService.ReadBlockInFile:
                case HaspService.ReadRecord:
                    if (!InMemory(key, value1, value2))
                        return failed;
                    Array.Copy(key.Memory, value1 * 2, (byte[])parameter4, 0, value2 * 2);
                    return ok;
                case HaspService.HaspWriteBlockCommand:
                case HaspService.WriteBlock:
                case HaspService.WriteBlockInFile:
                case HaspService.EraseRecord:
                    if (!InMemory(key, value1, value2))
                        return failed;
                    Array.Copy((byte[])parameter4, 0, key.Memory, value1 * 2, value2 * 2);
                    return ok;
                case HaspService.CryptStringApi_ReadRecord:
                    if (value1 < 0 || value1 >= key.Records.Length)
                        return failed;
                    parameter2 = (int)key.Records[value1];
                    return ok;
                case HaspService.CryptStringApi_WriteRecord:
                    if (value1 < 0 || value1 >= key.Records.Length)
                        return failed;
                    key.Records[value1] = (byte)value2;
                    return ok;
                case HaspService.GetRtc:
                    parameter1 = key.Clock.Day;
                    parameter2 = key.Clock.Month;
                    parameter4 = key.Clock.Year % 100;
                    return ok;
                case HaspService.SetRtc:
                    key.Clock = new DateTime(2000 + Convert.ToInt32(parameter4), value2, value1);
                    return ok;
                default:
                    return failed;
            }
        }
    }
}
