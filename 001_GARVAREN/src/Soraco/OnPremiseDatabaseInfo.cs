/*
 * Reads a key=value settings file once, at construction, and turns it into an OLE DB connection
 * string for the SQL Server license database. The constructor stores the path and calls Load,
 * which fills the private fields behind the read-only properties; nothing changes them afterwards.
 * Lines without a key, and keys it does not know, are skipped. A missing file leaves every value
 * empty, including ConnectionStr.
 */
using System;
using System.Security.AccessControl;
using System.IO;

namespace GARVAREN.Soraco
{
    internal class OnPremiseDatabaseInfo
    {
        public string ServerName
        {
            get { return _serverName; }
        }
        public string DatabaseName
        {
            get { return _databaseName; }
        }

        public string SqlUser
        {
            get { return _sqlUser; }
        }

        public string SQLPassword
        {
            get { return _sqlPassword; }
        }

        public DatabaseAuthenticationType AuthenticationType
        {
            get { return _authenticationType; }
        }

        public string ConnectionStr
        {
            get { return connStr; }
        }


        string _serverName = "";
        string _databaseName = "";
        string _sqlUser = "";
        string _sqlPassword = "";
        /// <summary>
        /// This is left at its default, Windows, the first enum member, unless an AUTHENTICATION
        /// line says exactly "SQL", so the connection uses integrated security in every other case.
        /// </summary>
        DatabaseAuthenticationType _authenticationType;
        string connStr = "";
        string licFile;

        public OnPremiseDatabaseInfo(string lFile)
        {
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString(), lFile);

            licFile = lFile;
            Load();

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString(), lFile);
        }

        void Load()
        {
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString());

            if (File.Exists(licFile))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(licFile))
                    {
                        while (sr.EndOfStream == false)
                        {
                            string line = sr.ReadLine();
                            // The first '=' splits key from value, so "SQL_PASSWORD=a=b" yields
                            // the value "a=b".
                            int i = line.IndexOf('=');
                            // i > 0 requires a non-empty key, so a line such as "=x" and a line
                            // with no '=' are both ignored.
                            if (i > 0)
                            {
                                string id = line.Substring(0, i);
                                string val = line.Substring(i + 1);

                                // Keys match without regard to case and surrounding spaces, so "
                                // server = host " sets ServerName to "host"; values keep their
                                // case.
                                id = id.Trim().ToUpper();
                                val = val.Trim();

                                // When a key appears twice, the later line wins because each match
                                // simply overwrites the field.
                                switch (id)
                                {
                                    case "SERVER":
                                        _serverName = val;
                                        break;
                                    case "DATABASE":
                                        _databaseName = val;
                                        break;
                                    case "AUTHENTICATION":
                                        // This comparison is exact and case-sensitive after
                                        // trimming, so "sql" keeps Windows authentication.
                                        if (val == "SQL")
                                            _authenticationType = DatabaseAuthenticationType.SQL;
                                        break;
                                    case "SQL_USER":
                                        _sqlUser = val;
                                        break;
                                    case "SQL_PASSWORD":
                                        _sqlPassword = val;
                                        break;
                                }
                            }
                        }
                        sr.Close();

                    }
                }
                catch (Exception Exc)
                {
                    // A read error is logged and not rethrown. Fields parsed before the failure
                    // stay set, and the connection string below is still built from them.
                    SharedCode.Log.WriteError(Exc, "Exception reading file: " + licFile, GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString());
                }


                // Example: SERVER=db1 and DATABASE=Lic with Windows authentication give
                // "Provider=sqloledb;Data Source=db1;Initial Catalog=Lic;Integrated
                // Security=SSPI;".
                if (AuthenticationType == DatabaseAuthenticationType.SQL)
                {
                    connStr = "Provider=sqloledb;Data Source=" + _serverName + ";Initial Catalog=" + _databaseName + ";User Id=" + _sqlUser + ";Password=" + _sqlPassword + ";";
                }
                else
                {
                    connStr = "Provider=sqloledb;Data Source=" + _serverName + ";Initial Catalog=" + _databaseName + ";Integrated Security=SSPI;";
                }
                // The exact ";Password=...;" segment is replaced with asterisks, so the logged
                // string does not carry the password text.
                SharedCode.Log.WriteDebug("ConnStr: " + ConnectionStr.Replace(";Password=" + _sqlPassword + ";", ";Password=*****;"), GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            else
            {
                // With no file, nothing is parsed and ConnectionStr stays an empty string.
                SharedCode.Log.WriteError("File does not exist: " + licFile, GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodInfo.GetCurrentMethod().ToString());

        }
    }
}
