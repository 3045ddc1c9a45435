/*
 * The host's shared library as this assembly names it (GARVAREN.SharedCode): forwards to the host's
 * SharedCode.SharedCode and its helper classes.
 */
using GARVAREN.Common.Logging;

namespace GARVAREN
{
    internal static class SharedCode
    {
        public static ILogger Log => global::SharedCode.SharedCode.Log;

        public static void Initialize(string appName) => global::SharedCode.SharedCode.Initialize(appName);

        public class MyMwPdmApi : global::SharedCode.MyMwPdmApi { }

        public class General_Library : global::SharedCode.General_Library { }

        public class RegionAndLanguageHelper : global::SharedCode.RegionAndLanguageHelper { }
    }
}
