/*
 * Gathers licence information from every installed dongle and an optional time dongle, then writes
 * it as XML. BuildDetails walks InstalledHasp.SecurityIds, checks all products per id and records
 * the time dongle's end date. BuildReport turns those details into a Products element holding one
 * Hasp element per dongle, each containing Product elements. BuildReportForHasp writes the same
 * Hasp layout for a single dongle object into a caller's writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Timeout stays null when no time dongle is present. Hasps holds one entry per installed
    /// dongle security id.
    /// </summary>
    public class OverallDetails
    {
        public DateTime? Timeout { get; set; }
        public IEnumerable<HaspDetails> Hasps { get; set; }
    }

    public class HaspDetails
    {
        /// <summary>
        /// Products maps a product name to its check result. It is set only here, so the dictionary
        /// passed in is the one that gets reported.
        /// </summary>
        public HaspDetails(IDictionary<string, HaspProductDetails> products)
        {
            Products = products;
        }

        public string HaspId { get; set; }
        public ProductOptions Options { get; set; }
        public HaspType HaspType { get; set; }
        public IDictionary<string, HaspProductDetails> Products { get; private set; }
    }

    public class HaspProductDetails
    {
        public bool Installed { get; set; }

        public int Users { get; set; }

        public string Error { get; set; }

        public int Embargo { get; set; }

        /// <summary>
        /// Returns a fresh instance on every read, so a caller that sets Error or Users on it does
        /// not affect other results.
        /// </summary>
        public static HaspProductDetails NotInstalled
        {
            get { return new HaspProductDetails { Installed = false }; }
        }
    }

    public static class ProductDump
    {       
        public static OverallDetails BuildDetails()
        {
            var details = new OverallDetails { Timeout = TimeHaspEndTime(), Hasps = BuildHasps() };
            return details;
        }

        /// <summary>
        /// Builds the full list eagerly, in the order InstalledHasp.SecurityIds yields the ids. No
        /// ids gives an empty list, and the report then has no Hasp elements.
        /// </summary>
        private static IEnumerable<HaspDetails> BuildHasps()
        {
            var haspDetails = new List<HaspDetails>();
            foreach (var securityId in InstalledHasp.SecurityIds)
            {
                haspDetails.Add(HaspDetails(securityId));
            }

            return haspDetails;
        }

        private static HaspDetails HaspDetails(string haspId)
        {
            return new HaspDetails(HaspIdProductsCheck.CheckAllProductsFromHaspId(haspId))
                       {
                           Options = InstalledHasp.AllOptions(haspId), HaspId = haspId, HaspType = GetHaspType(haspId),
                       };
        }

        /// <summary>
        /// Writes a Products element wrapping exactly one Hasp element, with no timeout attribute.
        /// The writer is left open for the caller to finish or flush.
        /// </summary>
        public static void BuildReportForHasp(XmlWriter writer, IHasp hasp)
        {
            WriteStartElement(writer);

            var h = new HaspDetails(HaspProductsCheck.CheckAllProductsFromHasp(hasp))
                        {
                            Options = hasp.AllOptions, HaspId = hasp.SecurityId, HaspType = hasp.HaspType,
                        };

            WriteHaspDetails(writer, h);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the XML into a StringBuilder through an XmlTextWriter, then parses the text back
        /// into an XmlDocument. No WriteStartDocument call is made, so the text has no XML
        /// declaration.
        /// </summary>
        public static XmlDocument BuildReport()
        {  
            var sb = new StringBuilder();

            var writer = new XmlTextWriter(new StringWriter(sb, CultureInfo.InvariantCulture));

            var details = BuildDetails();

            WriteStartElement(writer);

            // The timeout attribute is written only when a time dongle reported an end date. It
            // uses year-month-day form and the invariant culture, so the output does not vary with
            // locale.
            if (details.Timeout != null)
                writer.WriteAttributeString("timeout", details.Timeout.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

            foreach (var hasp in details.Hasps)
            {
                WriteHaspDetails(writer, hasp);
            }            

            // Closes the Products root before the text is parsed. Without it, LoadXml would reject
            // the unclosed element.
            writer.WriteEndElement();

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(sb.ToString());

            return xmlDocument;
        }

        private static void WriteStartElement(XmlWriter writer)
        {
            writer.WriteStartElement("Products");
        }

        private static void WriteHaspDetails(XmlWriter writer, HaspDetails hasp)
        {
            writer.WriteStartElement("Hasp");
            writer.WriteAttributeString("id", hasp.HaspId);
            writer.WriteAttributeString("type", hasp.HaspType.ToString());
            writer.WriteAttributeString("options", hasp.Options.ToString());

            // Products are written in the dictionary's key enumeration order, which is not
            // guaranteed to be sorted.
            foreach (var key in hasp.Products.Keys)
            {
                WriteDetails(writer, key, hasp.Products[key]);
            }

            writer.WriteEndElement();
        }

        private static void WriteDetails(XmlWriter writer, string product, HaspProductDetails details)
        {
            writer.WriteStartElement("Product");
            writer.WriteAttributeString("name", product);
            // bool.ToString writes "True" or "False" for the installed attribute.
            writer.WriteAttributeString("installed", details.Installed.ToString());

            // An Error element appears only for a non-null message, so a product can carry an
            // error whether or not it is installed.
            if (details.Error != null)
                writer.WriteElementString("Error", details.Error);

            // Users and Embargo appear only for installed products. A NotInstalled result
            // therefore writes just the name, installed="False" and any Error.
            if (details.Installed)
            {
                writer.WriteElementString("Users", details.Users.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Embargo", details.Embargo.ToString(CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
        }

        private static HaspType GetHaspType(string haspID)
        {
            var haspType = InstalledHasp.GetHaspType(haspID);
            return haspType;
        }

        /// <summary>
        /// Returns the time dongle's end date when one is present, and null otherwise, so
        /// OverallDetails.Timeout and the report's timeout attribute are both skipped.
        /// </summary>
        private static DateTime? TimeHaspEndTime()
        {
            var timeHasp = new TimeHasp();

            if (timeHasp.Present())
                return timeHasp.EndDate;

            return null;
        }
    }
}
