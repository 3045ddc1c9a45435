/*
 * Finds and fills template placeholders of the form <%name%> in a string, taking each value from
 * the document field of the same name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARVAREN.Common.Logging;
using PCBA.Data.Database;
using PCBA.Data.Logging;

namespace PCBA.Logic
{
    public static class Variables
    {
        private static ILogger Log => AppLogger.Instance.Logger;
        private static IDatabaseConnection DBConnection => PCBA.Data.Database.DBConnection.Instance.Database;

        public static List<string> GetVariables(string origString)
        {
            Log.TraceStart(typeof(Variables).FullName, MethodBase.GetCurrentMethod().Name, origString);
            var allVars = new List<string>();
            // Splitting on "<%" leaves each placeholder at the start of a piece, and the text
            // before its first "%>" is the name. For "A<%x%>B<%y%>C<%x%>" the pieces are "A",
            // "x%>B", "y%>C" and "x%>", giving ["x", "y"], since repeats are dropped.
            foreach(string tokenStr in origString.Split(new []{"<%"}, System.StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                if(tokenStr.Contains("%>"))
                {
                    string[] parts = tokenStr.Split(new[] { "%>" }, System.StringSplitOptions.RemoveEmptyEntries);
                    // An empty placeholder "<%%>" leaves no part after splitting and is skipped.
                    if(parts.Length > 0)
                    {
                        string variable = parts[0];
                        if(!allVars.Contains(variable))
                        {
                            Log.WriteDebug($"Adding variable: {variable}", typeof(Variables).FullName, MethodBase.GetCurrentMethod().Name);
                            allVars.Add(variable);
                        }
                    }
                }
            }
            Log.TraceEnd(typeof(Variables).FullName, MethodBase.GetCurrentMethod().Name, origString, allVars.Count.ToString());
            return allVars;
        }

        public static string ReplaceVariables(string origString, long docUid)
        {
            Log.TraceStart(typeof(Variables).FullName, MethodBase.GetCurrentMethod().Name, origString, docUid.ToString());
            string returnVal = origString;
            List<string> vars = GetVariables(origString);
            if(vars.Count > 0)
            {
                foreach(string variable in vars)
                {
                    // Each name is looked up as a field of the document, and Replace fills every
                    // occurrence of its placeholder in one pass, so each name needs one lookup.
                    // With field x holding "1", "a<%x%>b<%x%>" becomes "a1b1".
                    string attrValue = DBConnection.GetDocumentValue(docUid, variable);
                    returnVal = returnVal.Replace($"<%{variable}%>", attrValue);
                }
            }
            Log.TraceEnd(typeof(Variables).FullName, MethodBase.GetCurrentMethod().Name, origString, docUid.ToString(), returnVal);
            return returnVal;
        }
    }
}
