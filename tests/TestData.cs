/*
 * Points LocalApplicationData at a fresh folder before any test touches the database classes,
 * which fix their paths at first use, and gives the tests the add-in's files under it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.Vantage.Installer.Tests
{
    public static class TestData
    {
        /// <summary>
        /// Set once by the module initializer; every path below is built under it.
        /// </summary>
        public static string Home { get; private set; }

        public static string AddinFolder => Path.Combine(Home, "Evritra", "Vantage", "AddinData", "GenericMessagingAddin");

        public static string Database => Path.Combine(AddinFolder, "db", "MessagingHistory.sqlite");

        public static string Config => Path.Combine(AddinFolder, "Msgs", "Digest", "config.xml");

        /// <summary>
        /// Runs when the test assembly loads, before any test can first touch the database classes.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            Home = Directory.CreateTempSubdirectory("installer-tests").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            // SQLite creates the database file on first open but not its folder.
            Directory.CreateDirectory(Path.GetDirectoryName(Database));
        }

        /// <summary>
        /// Opens a new connection per call, binds each named parameter and returns each row's
        /// columns joined by |, for example 1700000000|1700000100. Statements with no result set
        /// give an empty list.
        /// </summary>
        public static List<string> Query(string sql, params (string Name, object Value)[] parameters)
        {
            var rows = new List<string>();
            using (var connection = new SQLiteConnection($"Data Source = {Database}; Version = 3;"))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.Add(new SQLiteParameter(name, value));
                }
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join("|", values));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Writes config.xml listing the categories news and offers for appId and tips for another
        /// app, signed with a key made here unless sign is false; alter then changes the file.
        /// </summary>
        public static void WriteConfig(string appId, bool sign = true, Action<XmlDocument> alter = null)
        {
            // Whitespace is kept so the saved file holds the same text the signature was computed
            // over.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml($"<MessagingSettings><CategoryList><Category id=\"news\" appId=\"{appId}\" />" +
                $"<Category id=\"offers\" appId=\"{appId}\" /><Category id=\"tips\" appId=\"other\" />" +
                "</CategoryList></MessagingSettings>");
            if (sign)
            {
                using (var key = RSA.Create(2048))
                {
                    var signedXml = new SignedXml(doc) { SigningKey = key, KeyInfo = new KeyInfo() };
                    // An empty URI signs the whole document, and the enveloped transform leaves
                    // the Signature element out, so appending it below does not break the digest.
                    var reference = new Reference("");
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                    signedXml.AddReference(reference);
                    // Puts the public key into KeyInfo, which is what XMLFileValidator checks
                    // against; the key is new on each call.
                    signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
                    signedXml.ComputeSignature();
                    doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
                }
            }
            // Runs after signing, so any change it makes fails the signature check.
            alter?.Invoke(doc);
            Directory.CreateDirectory(Path.GetDirectoryName(Config));
            doc.Save(Config);
        }

        public static void SetPolicy(string appId, string name, int value)
        {
            // Same layout that RegistrySystem reads: the folder is the key, and a file named after
            // the value holds the number as text.
            var key = Path.Combine(Home, "Registry", "HKEY_LOCAL_MACHINE", "Software", "Policies", "Evritra", appId, "Messaging");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, name), value.ToString());
        }
    }
}
