/*
 * Holds one product's name, alias and major and minor version, all set only through the
 * constructor and exposed read-only. ToString formats the name with a dotted version, so name "X"
 * with versions 2 and 1 gives "X 2.1"; the alias is never part of it. Other code picks per-product
 * license settings by ProductName, so its exact spelling matters.
 */
namespace GARVAREN.Soraco
{
    public class ProductDefinition
    {
        string productName;
        string productAlias;
        int majorVersion;
        int minorVersion;

        /// <summary>
        /// Important note. See <see cref="ProductAlias"/>
        /// </summary>
        public string ProductName { get { return productName; } }
        /// <summary>
        /// Soraco is very strict about the format of the productName. For custom applications, you can disregard Soraco's use of products names to identify your application and use a generic name. For example, a vendor might use a generic name like "CadLicenseMgr" for multiple products instead of creating unique names for each product, as Soraco suggests.
        /// </summary>
        public string ProductAlias { get { return productAlias; } }
        public int MajorVersion { get { return majorVersion; } }
        public int MinorVersion { get { return minorVersion; } }

        public ProductDefinition(string prodName, string prodAlias, int majVersion, int minVersion)
        {
            productName = prodName;
            productAlias = prodAlias;
            majorVersion = majVersion;
            minorVersion = minVersion;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}.{2}", ProductName, MajorVersion, MinorVersion);
        }
    }
}
