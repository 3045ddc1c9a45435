/*
 * Event data carrying a dialog title, a message and the OnlyOkButton flag.
 */
using System;

namespace PCBA.Data.Dialogs
{
    public class EventShowStandardDialog : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool OnlyOkButton { get; set; }
    }
}
