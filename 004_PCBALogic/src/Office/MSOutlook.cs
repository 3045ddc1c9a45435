/*
 * Builds an Outlook email through Office COM interop and shows it to the user for review rather
 * than sending it. GenerateEmail gets an Outlook Application from GetOutlookApplication, creates a
 * mail item, merges the given body with any text already in the new item, fills in the recipients
 * and subject, adds files through AddAttachmentsToEmail and displays the message. Each attachment
 * is first copied into a fresh temporary folder, and the copy is attached. Failures are logged,
 * not thrown: a missing Outlook or mail item means no email appears, and a failing attachment is
 * simply left out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using PCBA.Data;
using PCBA.Data.Logging;
using GARVAREN.Common.Logging;
using SharedCode;
using System.IO;

namespace PCBA.Logic.Office
{
    /// <summary>
    /// Class to implement Outlook functionalities (open email, send message)
    /// </summary>
    public class MSOutlook
    {
        private static ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }

        /// <summary>
        /// Function that generates and displays an email (with attachments if desired)
        /// </summary>
        /// <param name="to">To</param>
        /// <param name="cc">CC</param>
        /// <param name="subject">Subject</param>
        /// <param name="body">Message body</param>
        /// <param name="attachments">Attachments</param>
        public static void GenerateEmail(string to, string cc, string subject, string body, List<string> attachments)
        {
            // Only the attachment count is traced, and a null list counts as zero.
            Log.TraceStart("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name, to, cc, subject, body, attachments != null ? attachments.Count : 0);

            Application outlookApp;

            // If Outlook cannot be started, nothing else happens and the method returns normally
            // without reporting an error to the caller.
            if (GetOutlookApplication(out outlookApp))
            {
                MailItem email = null;

                try
                {
                    email = outlookApp.CreateItem(OlItemType.olMailItem);
                }
                catch (System.Exception e)
                {
                    email = null;

                    Log.WriteError(e, "Unable to create email",
                        "PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
                }

                if (email != null)
                {
                    // The new item's body may already hold text that Outlook put there. That text
                    // is kept below the given body, separated by one line break; for example, body
                    // "Hello" with existing text "Regards" gives "Hello", a newline, then
                    // "Regards".
                    string oBody = "";
                    if(!string.IsNullOrEmpty(email.Body) && !string.IsNullOrWhiteSpace(email.Body))
                    {
                        oBody = email.Body;
                    }

                    email.Subject = subject;

                    if (oBody != "")
                    {
                        email.Body = body + Environment.NewLine + oBody;
                    }
                    else
                    {
                        email.Body = body;
                    }

                    email.To = to;
                    email.CC = cc;
                    AddAttachmentsToEmail(email, attachments);
                    // ResolveAll tries to resolve each recipient name before the message window is
                    // shown.
                    email.Recipients.ResolveAll();
                    email.Display();
                    // Display shows the message without sending it, so the mail item's COM
                    // reference can be released here.
                    General.ReleaseObject(email);
                }

                // Reached whether or not a mail item was created, so the Application reference is
                // released whenever one was obtained.
                General.ReleaseObject(outlookApp);
            }

            Log.TraceEnd("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name, to, cc, subject, body, attachments != null ? attachments.Count : 0);
        }

        /// <summary>
        /// Returns true only when constructing the Application succeeded. On an exception, the
        /// error is logged and outlookApp stays null.
        /// </summary>
        private static bool GetOutlookApplication(out Application outlookApp)
        {
            Log.TraceStart("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);

            outlookApp = null;

            bool ok = true;

            try
            {
                outlookApp = new Application();
            }
            catch (System.Exception ex)
            {
                Log.WriteError(ex, "Unable to create outlook application");

                outlookApp = null;
            }

            if (outlookApp == null)
            {
                ok = false;
            }

            Log.TraceEnd("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);

            return ok;
        }

        /// <summary>
        /// A null list adds nothing. Every call copies into a new folder under the temp path, named
        /// by General_Library.GetDateAndTimeString(). If that folder cannot be created, no
        /// attachment is added at all.
        /// </summary>
        private static void AddAttachmentsToEmail(MailItem email, List<string> attachments)
        {
            Log.TraceStart("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);

            if (attachments != null)
            {
                string path = Path.Combine(Path.GetTempPath(), "SELLATO_EMAIL_ATTACHMENTS", General_Library.GetDateAndTimeString());

                bool ok = true;

                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (System.Exception e)
                    {
                        ok = false;
                        Log.WriteError(e, "Unable to create folder: " + path, "PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
                    }
                }

                if (ok)
                {
                    foreach (string attach in attachments)
                    {
                        string source = attach;

                        string fileName = Path.GetFileName(source);
                        string destination = Path.Combine(path, fileName);

                        // A file that already sits at its destination path, compared
                        // case-insensitively, is attached in place without copying.
                        if (destination.ToUpper() != source.ToUpper())
                        {
                            // An existing file with the same name is deleted first. Two
                            // attachments with the same file name map to the same destination, so
                            // the later one replaces the earlier copy. If the delete fails, source
                            // is cleared and this file is skipped.
                            if (File.Exists(destination))
                            {
                                try
                                {
                                    File.Delete(destination);
                                }
                                catch (System.Exception e)
                                {
                                    source = "";
                                    Log.WriteError(e, "Unable to delete file: " + destination, "PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
                                }
                            }

                            if (source != "")
                            {
                                // The copy runs only when the source exists. A listed file that
                                // does not exist keeps its path in source, but the existence check
                                // below drops it, so it is neither copied nor attached.
                                if (!File.Exists(destination) && File.Exists(source))
                                {
                                    try
                                    {
                                        File.Copy(source, destination, true);
                                    }
                                    catch (System.Exception e)
                                    {
                                        source = "";
                                        Log.WriteError(e, "Unable to copy file: " + attach + " to " + destination, "PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
                                    }
                                }

                                // After a successful copy, the attachment points at the temporary
                                // copy instead of the original file.
                                if (source != "" && File.Exists(destination))
                                {
                                    source = destination;
                                }
                            }
                        }

                        // An empty source marks a file skipped by a failed delete or copy. Attach
                        // errors are logged per file, so the remaining files are still attached.
                        if (source != "" && File.Exists(source))
                        {
                            try
                            {
                                email.Attachments.Add(source, 1);
                            }
                            catch (System.Exception e)
                            {
                                Log.WriteError(e, "Unable to attach file: " + source, "PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
                            }
                        }
                    }
                }
            }

            Log.TraceEnd("PCBA.Logic.Office.MSOutlook", MethodBase.GetCurrentMethod().Name);
        }
    }
}
