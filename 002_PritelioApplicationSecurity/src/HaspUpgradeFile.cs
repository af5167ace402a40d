/*
 * Builds, saves, loads and applies dongle upgrade data: a dongle number, a clear flag, a user
 * count, an end time, a product level, optional option bits and a list of products. The data is
 * first written as Unicode XML, and HaspFileEncryption turns that XML into the .do2 form. The
 * .rdblicence form stores those .do2 bytes as base64 inside a second XML document, which
 * ReportEncryption then encrypts. Reading undoes the same layers in reverse and replaces the
 * instance's state, so an instance made with the parameterless constructor must be read before it
 * is written, shown or programmed. ProgramDongle then checks the attached dongle's id and writes
 * the data to it in a fixed order.
 */
namespace Pritelio.Application.Security
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;

    using Pritelio.CustomerService.Reporting;

    public class HaspUpgradeFile
    {
        private const string filePassword = "FILE_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Holds a value that DateTime.FromBinary turns back into the end date, both in
        /// UpgradeFileContents and in ProgramDongle.
        /// </summary>
        private long endTime;

        private ProductLevel level;

        /// <summary>
        /// Copied from the caller in the constructor and rebuilt from scratch by ReadUnencrypted;
        /// it stays null on an instance that has not been read.
        /// </summary>
        private List<ProductNumber> productNumbers;

        public HaspUpgradeFile(string dongleNumber, bool clearDongleFirst, int numberOfUsers, long endTime, ProductLevel level, byte? options, IEnumerable<ProductNumber> productNumbers)
        {
            this.DongleNumber = dongleNumber;
            this.ClearFirst = clearDongleFirst;
            this.Users = numberOfUsers;
            this.endTime = endTime;
            this.level = level;
            this.Options = options;
            // A new list, so later changes to the caller's sequence don't reach this instance; a
            // null sequence makes the List constructor throw ArgumentNullException.
            this.productNumbers = new List<ProductNumber>(productNumbers);
        }

        public HaspUpgradeFile()
        { //// For deserialisation
        }

        public string DongleNumber { get; private set; }

        public IEnumerable<ProductNumber> ProductNumbers
        {
            get { return this.productNumbers; }
        }

        public int Users { get; private set; }
        public byte? Options { get; private set; }
        public bool ClearFirst { get; private set; }

        /// <summary>
        /// Picks the format from the extension, ignoring case. The extension is checked before the
        /// file is opened, so a name such as x.txt throws UnknownFileExtension without creating a
        /// file. Only IOException and UnauthorizedAccessException are wrapped as
        /// CannotWriteLicenseFile.
        /// </summary>
        public void WriteDongleFile(FileInfo file)
        {
            var ext = file.Extension;
            try
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(ext, ".do2") == 0)
                {
                    using (Stream x1 = file.Open(FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        this.WriteDo2(x1);
                    }

                    return;
                }

                if (StringComparer.OrdinalIgnoreCase.Compare(ext, ".rdblicence") == 0)
                {
                    using (Stream x2 = file.Open(FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        this.WriteDongleFile(x2);
                    }

                    return;
                }

                throw new HaspUpgradeFileException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnknownFileExtension, ext));
            }
            catch (IOException ex)
            {
                throw new HaspUpgradeFileException(Properties.Resources.CannotWriteLicenseFile, ex);
            }
            catch (UnauthorizedAccessException ex2)
            {
                throw new HaspUpgradeFileException(Properties.Resources.CannotWriteLicenseFile, ex2);
            }
        }

        /// <summary>
        /// Produces the .rdblicence form by placing the complete .do2 bytes, base64-encoded, in a
        /// dongleLicense/dongleFile element. That XML is then encrypted into the caller's stream,
        /// which this method does not close. ReadFromBuffer undoes these steps.
        /// </summary>
        public void WriteDongleFile(Stream stream)
        {
            //// Don't close this memory stream otherwise the data's lost!
            //// We use the MemoryStream type so that we can access its buffer directly,
            //// rather than having to copy it into a buffer.
            var innerStream = new MemoryStream();
            this.WriteDo2(innerStream);
            byte[] dongleFileBuffer = innerStream.GetBuffer();
            var memoryStream = new MemoryStream();
            using (XmlWriter writer = new XmlTextWriter(new NonClosingStreamWrapper(memoryStream), Encoding.Unicode))
            {
                writer.WriteStartElement("dongleLicense");
                writer.WriteStartElement("dongleFile");
                //// Buffer may be bigger than the data inside so we need to restict the length.
                writer.WriteBase64(dongleFileBuffer, 0, (int)innerStream.Length);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Flush();
            }

            ReportEncryption.EncryptToStream(memoryStream, stream);
        }

        /// <summary>
        /// Produces the .do2 form by writing the plain XML through the stream that EncryptStream
        /// returns for the target.
        /// </summary>
        private void WriteDo2(Stream stream)
        {
            var encryption = new HaspFileEncryption(filePassword, new NonClosingStreamWrapper(stream));
            Stream unencrypted = encryption.EncryptStream();
            this.WriteUnencrypted(unencrypted);
        }

        /// <summary>
        /// Closing the XmlTextWriter also closes the stream it writes to, so the caller's stream is
        /// closed when this returns; in WriteDo2 that is the stream EncryptStream returned.
        /// </summary>
        public void WriteUnencrypted(Stream stream)
        {
            using (XmlTextWriter unencryptedXmlWriter = new XmlTextWriter(stream, Encoding.Unicode))
            {
                this.WriteUnencrypted(unencryptedXmlWriter);
                unencryptedXmlWriter.Close();
            }
        }

        /// <summary>
        /// Element names and value formats must stay in step with the XPaths and Convert calls in
        /// ReadUnencrypted. Numbers use invariant culture, the level and each DongleId are written
        /// as integers, and a null Options writes no options element.
        /// </summary>
        public void WriteUnencrypted(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("donglelUpgradeData");
            writer.WriteElementString("dongleNumber", this.DongleNumber.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("clearDongleFirst", this.ClearFirst.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("numUsers", this.Users.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("endTime", this.endTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("level", ((int)this.level).ToString(CultureInfo.InvariantCulture));
            if (this.Options.HasValue)
            {
                // A byte writes its decimal digits, so 5 becomes "5", which Convert.ToByte reads
                // back.
                writer.WriteElementString("options", this.Options.ToString());
            }

            foreach (ProductNumber productNumber in this.productNumbers)
            {
                writer.WriteStartElement("product");
                writer.WriteAttributeString("number", ((int)productNumber.DongleId).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("embargo", productNumber.EmbargoNumber.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>
        /// Expects the plain XML that WriteUnencrypted produces, not either encrypted form.
        /// </summary>
        public void ProgramDongleFromUnencryptedStream(IHasp hasp, Stream stream)
        {
            this.ReadUnencrypted(stream);
            this.ProgramDongle(hasp);
        }

        public void ProgramDongleFromFile(IHasp hasp, FileInfo file)
        {
            this.ReadDongleFile(file);
            this.ProgramDongle(hasp);
        }

        public void ProgramDongleFromStream(IHasp hasp, Stream stream)
        {
            this.Read(stream);
            this.ProgramDongle(hasp);
        }

        /// <summary>
        /// Unlike WriteDongleFile, this opens the file before it checks the extension, so a missing
        /// file named x.txt gives CannotReadLicenseFile rather than UnknownFileExtension.
        /// </summary>
        public void ReadDongleFile(FileInfo file)
        {
            try
            {
                using (Stream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var ext = file.Extension;
                    if (StringComparer.OrdinalIgnoreCase.Compare(ext, ".do2") == 0)
                    {
                        this.ReadDo2(stream);
                    }
                    else if (StringComparer.OrdinalIgnoreCase.Compare(ext, ".rdblicence") == 0)
                    {
                        this.Read(stream);
                    }
                    else
                    {
                        throw new HaspUpgradeFileException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnknownFileExtension, ext));
                    }
                }
            }
            catch (IOException ex)
            {
                throw new HaspUpgradeFileException(Properties.Resources.CannotReadLicenseFile, ex);
            }
            catch (UnauthorizedAccessException ex2)
            {
                throw new HaspUpgradeFileException(Properties.Resources.CannotReadLicenseFile, ex2);
            }
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must support Length. The loop repeats
        /// because Read may return fewer bytes than requested, and it stops early if the stream
        /// ends.
        /// </summary>
        private void Read(Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            int read = 0, count;
            while (read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0)
                read += count;
            this.ReadFromBuffer(buffer);
        }

        /// <summary>
        /// Unwraps the .rdblicence layers: it decrypts, parses, base64-decodes the
        /// dongleLicense/dongleFile text and passes the resulting .do2 bytes to ReadDo2. An
        /// XmlException from this outer layer is not converted to HaspUpgradeFileException.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer)
        {
            var decryptedStream = new MemoryStream();
            ReportEncryption.DecryptToStream(buffer, decryptedStream);
            // Rewinds after DecryptToStream has written, or Load would start at the end and find
            // no document.
            decryptedStream.Position = 0;
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(decryptedStream);
            XmlNode node = document.SelectSingleNode("dongleLicense/dongleFile");
            Stream encodedStream = new MemoryStream(Convert.FromBase64String(node.InnerText));
            this.ReadDo2(encodedStream);
        }

        /// <summary>
        /// Treats a CryptographicException or an XmlException from the .do2 layer the same way, so
        /// callers see a single InvalidUpgradeFile error.
        /// </summary>
        private void ReadDo2(Stream stream)
        {
            try
            {
                var encryption = new HaspFileEncryption(filePassword, stream);
                var decrypted = encryption.DecryptStream();
                this.ReadUnencrypted(decrypted);
            }
            catch (CryptographicException ex)
            {
                throw new HaspUpgradeFileException(Properties.Resources.InvalidUpgradeFile, ex);
            }
            catch (XmlException ex2)
            {
                throw new HaspUpgradeFileException(Properties.Resources.InvalidUpgradeFile, ex2);
            }
        }

        /// <summary>
        /// A missing required element makes SelectSingleNode return null, so the InnerText access
        /// throws NullReferenceException. A missing options element leaves Options unchanged. The
        /// product list is rebuilt in document order.
        /// </summary>
        private void ReadUnencrypted(Stream decrypted)
        {
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(decrypted);
            this.DongleNumber = document.SelectSingleNode("/donglelUpgradeData/dongleNumber").InnerText;
            this.ClearFirst = Convert.ToBoolean(document.SelectSingleNode("/donglelUpgradeData/clearDongleFirst").InnerText, CultureInfo.InvariantCulture);
            this.Users = Convert.ToInt32(document.SelectSingleNode("/donglelUpgradeData/numUsers").InnerText, CultureInfo.InvariantCulture);
            this.endTime = Convert.ToInt64(document.SelectSingleNode("/donglelUpgradeData/endTime").InnerText, CultureInfo.InvariantCulture);
            this.level = (ProductLevel)Convert.ToInt32(document.SelectSingleNode("/donglelUpgradeData/level").InnerText, CultureInfo.InvariantCulture);
            XmlNode optionsNode = document.SelectSingleNode("/donglelUpgradeData/options");
            if (optionsNode != null)
            {
                this.Options = Convert.ToByte(optionsNode.InnerText, CultureInfo.InvariantCulture);
            }

            this.productNumbers = new List<ProductNumber>();
            foreach (XmlNode productNode in document.SelectNodes("/donglelUpgradeData/product"))
            {
                var id = Convert.ToInt32(productNode.Attributes["number"].InnerText, CultureInfo.InvariantCulture);
                var embargoNumber = Convert.ToInt32(productNode.Attributes["embargo"].InnerText, CultureInfo.InvariantCulture);
                this.productNumbers.Add(new ProductNumber((ProductDongleId)id, embargoNumber));
            }
        }

        /// <summary>
        /// Gives one line each for the dongle, clear flag, users, end time and options, then each
        /// product after a blank line, with the level repeated for every product.
        /// </summary>
        public string UpgradeFileContents()
        {
            ProductOptions options = ProductOptions.None;
            if (this.Options != null)
            {
                // The stored byte is shown inverted, so a stored 0x0F is cast from 0xF0. The null
                // case was already excluded by the check above.
                options = (ProductOptions)((this.Options ^ 0xFF) ?? 0);
            }

            string contents = string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpgradeFileDongleMessage, this.DongleNumber) + System.Environment.NewLine;
            contents += string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpgradeFileClearMessage, this.ClearFirst) + System.Environment.NewLine;
            contents += string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpgradeFileUsersMessage, this.Users) + System.Environment.NewLine;
            contents += string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpgradeFileTimeMessage, DateTime.FromBinary(this.endTime)) + System.Environment.NewLine;
            contents += string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpgradeFileOptionsMessage, options) + System.Environment.NewLine;
            foreach (ProductNumber productNumber in this.productNumbers)
            {
                contents += System.Environment.NewLine;
                var extraFile = string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Resources.UpgradeFileProductMessage,
                    productNumber.DongleId,
                    productNumber.EmbargoNumber,
                    this.level);
                contents += extraFile;
            }

            return contents;
        }

        /// <summary>
        /// Order matters. The id check comes before any write. The network connection is made
        /// before Clear, and Clear runs before products, options and dates are written.
        /// </summary>
        private void ProgramDongle(IHasp dongle)
        {
            if (dongle == null || dongle.SecurityId == null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, Properties.Resources.NoDongle);
                throw new HaspUpgradeFileException(message);
            }

            // Throws WrongHaspNumber when the attached dongle's SecurityId differs from the file's
            // dongle number, so a file programs only the dongle it names.
            if (!dongle.SecurityId.Equals(this.DongleNumber))
            {
                string message = string.Format(CultureInfo.InvariantCulture, Properties.Resources.WrongHaspNumber, this.DongleNumber, dongle.SecurityId);
                throw new HaspUpgradeFileException(message);
            }

            // Uses the first listed product as the fallback for ConnectToDongle; with no products,
            // the connection step is skipped.
            if (this.productNumbers.Count > 0)
            {
                //// Must connect to the dongle for the very first time at least when the programming 
                //// is being done from this machine for the first time.
 
                ConnectToDongle(dongle, this.productNumbers[0], ProductLevel.Full);
            }

            if (this.ClearFirst)
            {
                dongle.Clear();
            }

            // RedDongleBaron is left out here and programmed below only for an INetHasp, so a
            // local dongle never receives it, even when the file lists it.
            foreach (ProductNumber productNumber in this.productNumbers.Where(p => p.DongleId != ProductDongleId.RedDongleBaron))
            {
                dongle.ProgramMultipleProducts(this.level, this.Users, productNumber);
            }

            if (dongle is INetHasp)
            {
                dongle.ProgramMultipleProducts(this.level, this.Users, ProductNumber.RedDongleBaron);
            }

            if (this.Options != null)
            {
                dongle.ProgramOptions((byte)this.Options);
            }

            // Only a TimeHasp gets dates: today's date first, then the end date decoded from
            // endTime.
            var timeHasp = dongle as TimeHasp;
            if (timeHasp != null)
            {
                timeHasp.SetCurrentDateOnDongle(DateTime.Today);
                timeHasp.SetEndDate(DateTime.FromBinary(this.endTime));
            }
        }

        /// <summary>
        /// Only a dongle whose HaspType is NetHasp is checked, and it must also be an INetHasp or
        /// the cast throws. Three checks run in turn: the dongle is present locally, it can run
        /// RedDongleBaron at Full level, or it can run the fallback product with 0 as the second
        /// LeveledProduct argument. If all three fail, HaspProgrammingException is thrown.
        /// </summary>
        private static void ConnectToDongle(IHasp dongle, ProductNumber fallbackProduct, ProductLevel fallbackProductLevel)
        {
            //// Connecting to a network hasp is a bit of a hack, because the
            //// first point connected to is unreliable.
            if (dongle.HaspType != HaspType.NetHasp)
            {
                return;
            }

            var netHasp = (INetHasp)dongle;
            if (netHasp.PresentLocally())
            {
                return;
            }

            if (netHasp.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full)))
            {
                return;
            }

            if (netHasp.CanRunProduct(new LeveledProduct(fallbackProduct.DongleId, 0, fallbackProductLevel)))
            {
                return;
            }

            throw new HaspProgrammingException(Properties.Resources.UnableToAccessTheDongleServer);
        }
    }
}
