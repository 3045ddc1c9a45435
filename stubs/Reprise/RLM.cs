/*
 * Stand-in for the Reprise licence manager's .NET binding (class RLM): handles, licences and texts are
 * kept in a table and named by IntPtr. No licence server exists here, so every checkout answers
 * "not licensed": status -1 (no licence) with its error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Reprise
{
    public static class RLM
    {
        #region Table

        /// <summary>RLM status for "no licence for this product".</summary>
        private const int NoLicense = -1;

        /// <summary>A handle or a licence: its RLM status and the text for it.</summary>
        private class Entry
        {
            internal int Stat;
            internal string ErrorText = string.Empty;
        }

        private static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        private static int lastId;

        private static IntPtr Add(object value)
        {
            lock (objects)
            {
                IntPtr pointer = new IntPtr(++lastId);
                objects[pointer] = value;
                return pointer;
            }
        }

        private static Entry Get(IntPtr pointer)
        {
            lock (objects)
            {
                return (Entry)objects[pointer];
            }
        }

        #endregion Table

        #region Handle

        /// <summary>Opens a handle on the licence file; its status is 0 when the file exists.</summary>
        public static IntPtr rlm_init(string licenseFile, string programPath, string license)
        {
            Entry handle = new Entry();
            if (!File.Exists(licenseFile))
            {
                handle.Stat = NoLicense;
                handle.ErrorText = "Cannot read the license file " + licenseFile + ".";
            }
            return Add(handle);
        }

        public static int rlm_stat(IntPtr handle)
        {
            return Get(handle).Stat;
        }

        public static void rlm_close(IntPtr handle)
        {
            lock (objects)
            {
                objects.Remove(handle);
            }
        }

        /// <summary>Sets an RLM environment setting, "NAME=value"; an empty value removes it. Returns 0.</summary>
        public static int rlm_putenv(string setting)
        {
            int equals = setting.IndexOf('=');
            Environment.SetEnvironmentVariable(setting.Substring(0, equals), setting.Substring(equals + 1));
            return 0;
        }

        /// <summary>Writes a line to the licence server's report log; no licence is held, so there is no server to write to.</summary>
        public static int rlm_log(IntPtr handle, string text)
        {
            return NoLicense;
        }

        #endregion Handle

        #region License

        /// <summary>Asks for count licences of product at version; no server grants one, so the licence's status is -1.</summary>
        public static IntPtr rlm_checkout(IntPtr handle, string product, string version, int count)
        {
            return Add(new Entry
            {
                Stat = NoLicense,
                ErrorText = string.Format("No license for product {0} v{1}: this is a stand-in that licenses nothing.", product, version),
            });
        }

        public static int rlm_license_stat(IntPtr license)
        {
            return Get(license).Stat;
        }

        /// <summary>Gives the licence back; a licence never granted holds nothing to give back.</summary>
        public static void rlm_checkin(IntPtr license)
        {
        }

        public static int rlm_get_attr_health(IntPtr license)
        {
            return Get(license).Stat;
        }

        /// <summary>Days to expiry; 0 for a licence not granted.</summary>
        public static int rlm_license_exp_days(IntPtr license)
        {
            return 0;
        }

        /// <summary>Expiry date text; none (IntPtr.Zero, read as empty) for a licence not granted.</summary>
        public static IntPtr rlm_license_exp(IntPtr license)
        {
            return IntPtr.Zero;
        }

        /// <summary>1 when the licence roams; a licence not granted does not.</summary>
        public static int rlm_license_roaming(IntPtr license)
        {
            return 0;
        }

        /// <summary>The server that granted the licence; none for a licence not granted.</summary>
        public static IntPtr rlm_license_server(IntPtr license)
        {
            return IntPtr.Zero;
        }

        /// <summary>Error text of the licence, or of the handle when the licence is IntPtr.Zero, written into buffer (ANSI, zero-ended) and returned.</summary>
        public static IntPtr rlm_errstring(IntPtr license, IntPtr handle, byte[] buffer)
        {
            string text = license != IntPtr.Zero ? Get(license).ErrorText : Get(handle).ErrorText;
            int length = Math.Min(text.Length, buffer.Length - 1);
            Encoding.Default.GetBytes(text, 0, length, buffer, 0);
            buffer[length] = 0;
            return Add(text.Substring(0, length));
        }

        /// <summary>The text a pointer names; empty for a pointer that names none.</summary>
        public static string marshalToString(IntPtr pointer)
        {
            lock (objects)
            {
                return objects.TryGetValue(pointer, out object value) && value is string text ? text : string.Empty;
            }
        }

        #endregion License
    }
}
