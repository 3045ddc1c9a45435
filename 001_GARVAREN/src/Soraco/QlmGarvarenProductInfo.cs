/*
 * Maps a ProductDefinition to the fixed license-server settings for that product. These are the
 * server address, the shared communication key and the QLM version, plus a per-product id, persist
 * key, public key and RSA public key. The constructor stores the definition and immediately calls
 * InitializeAll, so every value is fixed once construction returns. After that the class only
 * exposes read-only properties. The per-product values are chosen by an exact, case-sensitive
 * match on ProductName, never on ProductAlias.
 */
using System.Linq;

namespace GARVAREN.Soraco
{
    internal class QlmGarvarenProductInfo
    {
        /// <summary>
        /// The product definition that we initialized this with. THIS SHOULD BE USED INSTEAD OF DUPLICATING THE INFORMATION IN THIS CLASS
        /// </summary>
        private ProductDefinition prodDef;
        /// <summary>
        /// Read name and version through this definition rather than keeping copies of them here.
        /// </summary>
        public ProductDefinition ProductDef { get { return prodDef; } }

        /// <summary>
        /// Stays 0 when ProductName matches none of the known products.
        /// </summary>
        int productId;
        public int ProductId { get { return productId; } }

        /// <summary>
        /// For Example, "https://qlm4.net/na-garvaren/qlmlicenseserver/qlmservice.asmx"
        /// </summary>
        string serverUrl = string.Empty;
        public string ServerUrl { get { return serverUrl; } }

        string publicKey = string.Empty;
        public string PublicKey { get { return publicKey; } }

        /// <summary>
        /// User definable public key. Must be at the very least 1024 bit rsa.
        /// </summary>
        string rsaPublicKey = string.Empty;
        /// <summary>
        /// Held in the .NET RSAKeyValue XML form, with Modulus and Exponent elements.
        /// </summary>
        public string RsaPublicKey { get { return rsaPublicKey; } }

        string communicationEncryptKey = string.Empty;
        public string CommunicationEncryptKey { get { return communicationEncryptKey; } }

        string encryptKey = string.Empty;
        public string EncryptKey { get { return encryptKey; } }

        string qlmVersion = string.Empty;
        public string QlmVersion { get { return qlmVersion; } }

        /// <summary>
        /// This field is not set from the server.
        /// </summary>
        string persistKey = string.Empty;
        public string PersistKey { get { return persistKey; } }

        string features = string.Empty;
        internal string Features { get { return features; } }

        /// <summary>
        /// The offline activation code, or a registered purchase code.
        /// </summary>
        string affiliateId = string.Empty;
        /// <summary>
        /// This field is not set from the server.
        /// </summary>
        internal string AffiliateId { get { return affiliateId; } }

        /// <summary>
        /// In the Qlm, this is the eMailAddress
        /// </summary>
        string userData1 = string.Empty;
        internal string UserData1 { get { return affiliateId; } }

        public QlmGarvarenProductInfo(ProductDefinition pDefinition)
        {
            prodDef = pDefinition;
            InitializeAll();
        }

        void InitializeAll()
        {

            // These shared values are assigned before the switch, so even an unknown product name
            // gets the server URL, QLM version and communication key; encryptKey stays empty for
            // every product.
            qlmVersion = "6.0.0";
            serverUrl = "https://qlm4.net/na-garvaren/qlmlicenseserver/qlmservice.asmx";
            communicationEncryptKey = "COMMUNICATION_ENCRYPT_KEY_PLACEHOLDER";
            encryptKey = "";

            // Each case pairs one product name with its own id and keys; the ids run 5 to 8 and
            // then 11 to 13. For example, "MWElectrical" gives ProductId 12 together with the keys
            // on its lines.
            switch (ProductDef.ProductName)
            {
                case "MWErpIntegration":
                    productId = 5;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_5";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_5";
                    rsaPublicKey = "<RSAKeyValue><Modulus>yiwtqdvDBYQV7sJUBcVNnROu2Xuok7pOYW8V3KpMlJZxoli9BaB/z2fRhwuRJr0XAHjJkXfKsWZqq3c9yOOk+jMnCTNOZkVUc92CzozREoYFbi5nk/qVWxu+YsR4f2OgUzbJQZ9z/EZ58Qa+3HfFLL92htGcbJ0QrNvQDasFvR0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case "MWAutoNumber":
                    productId = 6;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_6";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_6";
                    rsaPublicKey = "<RSAKeyValue><Modulus>yZnYExn8BJnKodH0ThpymEhrovM96CSxkZwjotQEJT3w+APqZHIIGmwxmxBMtdTXeSFeAEgYjm7Q/Wrkxu/99LhxouGm+gxXU314wfbrkb2+wkRVd059FQMWrBfDl3NY1lDENSXKSqaANShBbRfBaqHKrybvN9aKREy1eHzXHIU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case "MWEngineeringChange":
                    productId = 7;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_7";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_7";
                    rsaPublicKey = "<RSAKeyValue><Modulus>vXBZBR/jslveJjH9VEQDCvI6vzE2/dYq7rq5MV9p3/ba1HZNLXOdJ58YJtC1KclAQ+vJ9Sj5EMiRX7zxkQUaty6EIDoEnqJibRKiqUMkruDzlsSzlAIt4mfZAdqWclk1tu7XUBZUSRmZlryHZxP+cVZRSRqICtpxqOQ/fRHwedE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                // The only name here that contains spaces. The match is exact, so the
                // ProductDefinition must use this same spelling to get id 8.
                case "Database Analysis Tool":
                    productId = 8;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_8";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_8";
                    rsaPublicKey = "<RSAKeyValue><Modulus>mzFQ1/dT+5t200XYikicwxVXbugDJZ03iyCjTUSR3GT6YDYxscSd0+P52cFGxCRMLsQj1GRX47j2gZX7QRnpUYUPqNvTXeRcN6FZYtd0rZ8lfsbZSmSCfJN6eRgA8nMrsOd4Kqa6QcYT8x6ZJpaE8Ir6OfwXpTnt043XK/COhaU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case "BatchProcessing":
                    productId = 11;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_11";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_11";
                    rsaPublicKey = "<RSAKeyValue><Modulus>6CDczZs3PXJmupcTJXvRD3cf+urxmo4wGFIcS4brAJaIRLTdjvTxSxYDMQv7FSh5nChBXNcuk7j7FvlPyH10MhI6KNOwcd2OtxZI2q/q3ango0mYTL72kyP+IY0/4pUgHWNOAR9HNWL/aXiqEjgCd0MbAGOALAuNARHfMqIVJJU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case "MWElectrical":
                    productId = 12;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_12";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_12";
                    rsaPublicKey = "<RSAKeyValue><Modulus>08IuQ4bK3yd/mxcD/221tZcmoHaVUF4IvwtdDqNE9YuSC4oFbbzAfGb4zGTZdAbOOUOObuxVRflTU+hz4+lNmqBJhSB8dRvTk70sefF0bY1jajXNs8TrKGtQkgcEo4OcN9RUSW2XsrHPBFnLQeKkJc0sOsIdyZYS7LRz+4xz6nE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case "MWPcbaIntegration":
                    productId = 13;
                    persistKey = "PERSIST_KEY_PLACEHOLDER_13";
                    publicKey = "PUBLIC_KEY_PLACEHOLDER_13";
                    rsaPublicKey = "<RSAKeyValue><Modulus>4DLwU5YxWtwHMOM+khTCDY/Q7Z+haREtBw46Jl8hZvWkw3JLRg5TBGHm0xy7MCHkEtwZ6JwVo6lqlA3SVKNHhwIIxVuWa+tt+TnYj0bvmAHlzyaveGaZmYlF4K/uI4X/KReArwRmdea41pb0no3coaLd1l46Ns5UsWisn0YOi+U=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                // An unknown name leaves ProductId 0 and PersistKey, PublicKey and RsaPublicKey
                // empty. That pattern is how an unmatched product shows up.
                default:
                    break;
            }
        }

        /// <summary>
        /// Integer product id plus Prod name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: id 6 with a definition that prints "MWAutoNumber 1.0" gives "6:
            // MWAutoNumber 1.0".
            return string.Format("{0}: {1}", ProductId, ProductDef.ToString());
        }
    }
}
