/*
 * Stand-in for Outlook's interop assembly (Outlook itself is a host program that is not here).
 * Display() writes the mail, its recipients and its attachment list to a text file in the folder
 * named by the environment variable PCBA_OUTLOOK_DIR (else %TEMP%\outlook), so a run can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        public MailItem CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class Recipients
    {
        public bool ResolveAll()
        {
            return true;
        }
    }

    public class Attachments : List<string>
    {
        public string Add(object source, object type)
        {
            Add(source.ToString());
            return source.ToString();
        }
    }

    public class MailItem
    {
        public string To { get; set; }
        public string CC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();

        public void Display()
        {
            string folder = Environment.GetEnvironmentVariable("PCBA_OUTLOOK_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "outlook");
            }
            Directory.CreateDirectory(folder);
            var sb = new StringBuilder();
            sb.AppendLine("To: " + To);
            sb.AppendLine("CC: " + CC);
            sb.AppendLine("Subject: " + Subject);
            foreach (string attachment in Attachments)
            {
                sb.AppendLine("Attachment: " + attachment);
            }
            sb.AppendLine();
            sb.AppendLine(Body);
            File.WriteAllText(Path.Combine(folder, "mail_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt"), sb.ToString());
        }
    }
}
