// The test run's host: one settings file for the host stand-in (database on 127.0.0.1 started by
// stubs/db/start.sh), a private folder for PAR_DIR, LST_DIR, the browse and attachments folders,
// and helpers that make document rows the way the host does (its verbs), then set their fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCBA.Tests
{
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Host>
    {
    }

    public class Host
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "pcba-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public static string ParDir => Path.Combine(Root, "par");
        public static string BrowseFolder => Path.Combine(Root, "browse");
        public static string AttachmentsFolder => Path.Combine(Root, "attachments");
        public static string ArchiveFolder => Path.Combine(Root, "archive");
        public static string OutlookDir => Path.Combine(Root, "outlook");
        public const string User = "tester";
        public static readonly string ConnectionString = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PCBA_PG_PORT") ?? "55432") + ";Username=postgres;Database=pdm";

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        public Host()
        {
            foreach (string dir in new[] { ParDir, BrowseFolder, AttachmentsFolder, ArchiveFolder, OutlookDir, Path.Combine(Root, "lst"), Path.Combine(Root, "global", "LICENSES") })
            {
                Directory.CreateDirectory(dir);
            }
            string settings = Path.Combine(Root, "host.ini");
            File.WriteAllLines(settings, new[]
            {
                "CONNECTION=" + ConnectionString,
                "GLOBAL_PARAMETERS_PATH=" + Path.Combine(Root, "global"),
                "USER_NAME=" + User,
                "RUNNING_APP=TestHost",
                "PAR_DIR=" + ParDir,
                "LST_DIR=" + Path.Combine(Root, "lst") + Path.DirectorySeparatorChar,
            });
            Environment.SetEnvironmentVariable("PCBA_HOST_SETTINGS", settings);
            Environment.SetEnvironmentVariable("PCBA_OUTLOOK_DIR", OutlookDir);
            global::SharedCode.SharedCode.Initialize("TestHost");
            // The local cache C:\Temp\MWElectrical: under MONO_IOMAP=all Mono makes and lists it as one folder of
            // that literal name, but removes folders and makes files in the nested C:/Temp/MWElectrical: one folder for both.
            Directory.CreateDirectory(@"C:\Temp\MWElectrical");
            if (!Directory.Exists("C:/Temp/MWElectrical"))
            {
                Directory.CreateDirectory("C:/Temp");
                symlink(Path.GetFullPath(@"C:\Temp\MWElectrical"), "C:/Temp/MWElectrical");
            }
            WriteOptions();
        }

        /// <summary>Writes MWElectrical.par with the test folders and the given extra lines, and reloads it.</summary>
        public static void WriteOptions(params string[] extra)
        {
            File.WriteAllLines(Path.Combine(ParDir, "MWElectrical.par"), new[]
            {
                "BROWSE_FOLDER=" + BrowseFolder,
                "ATTACHMENTS_FOLDER=" + AttachmentsFolder,
                "ARCHIVE_ATTACHMENTS_FOLDER=" + ArchiveFolder,
                "LOCAL_CHECKOUT_MODE=0",
                "ATTACHMENT_SUB_FOLDER=0",
                "ALLOWED_TO_APPROVE_WITHOUT_ATTACHMENTS=0",
                "ATTACHMENT_FILE_TYPES=.PDF",
                "LEGACY_DOCUMENT_TYPES=.DWG",
            }.Concat(extra));
            if (optionsLoaded)
            {
                PCBA.Data.Options.GlobalOptions.Instance.LoadOptions();
            }
            optionsLoaded = true;
        }
        private static bool optionsLoaded;

        public static IDatabaseConnection Db
        {
            get { return global::SharedCode.SharedCode.DBConnection; }
        }

        /// <summary>Registers a file as the host's AddDocument does and sets the given fields (NAME=value).</summary>
        public static long AddDocument(string fullPath, string state = "New", params string[] fields)
        {
            Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddDocument", new[] { fullPath, "0" }));
            long uid = long.Parse(Db.GetValue("SELECT MAX(UID) FROM DOCUMENTS"));
            Set(uid, fields.Concat(new[] { "STATE=" + state }).ToArray());
            return uid;
        }

        /// <summary>Sets fields of a document row; each NAME=value, "NAME=" sets NULL.</summary>
        public static void Set(long uid, params string[] fields)
        {
            foreach (string field in fields)
            {
                int eq = field.IndexOf('=');
                string value = field.Substring(eq + 1);
                Execute($"UPDATE DOCUMENTS SET {field.Substring(0, eq)} = @p0 WHERE UID = @p1", value == "" ? (object)DBNull.Value : value, uid);
            }
        }

        /// <summary>Runs SQL with the values as parameters @p0, @p1, ...; gives the rows it touched.</summary>
        public static int Execute(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>The rows of a query with the values as parameters @p0, @p1, ..., each as its values.</summary>
        public static List<object[]> Query(string sql, params object[] values)
        {
            return Run(sql, values, command =>
            {
                var rows = new List<object[]>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        private static T Run<T>(string sql, object[] values, Func<Npgsql.NpgsqlCommand, T> run)
        {
            using (var connection = new Npgsql.NpgsqlConnection(ConnectionString))
            using (var command = new Npgsql.NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                return run(command);
            }
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(Root, "w" + Interlocked.Increment(ref folders), name);
            Directory.CreateDirectory(dir);
            return dir;
        }
        private static int folders;

        public static string Write(string folder, string name, string text = "x")
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
