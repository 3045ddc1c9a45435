/*
 * Stand-in for the licensing library's licence server and floating-licence database: they hold no
 * keys and no seats, so they refuse every request. Answers have the server's XML form.
 */
using System.Xml.Linq;

namespace QlmLicenseLib
{
    internal static class LicenseServer
    {
        internal const string Refusal = "The license server refused the key: this is a stand-in that licenses nothing.";
        internal const string DatabaseRefusal = "The floating license database refused the request: this is a stand-in that licenses nothing.";

        /// <summary>The server's answer to any request: an error element holding the refusal.</summary>
        internal static string Refuse()
        {
            return new XElement("QuickLicenseManager", new XElement("error", Refusal)).ToString();
        }
    }
}
