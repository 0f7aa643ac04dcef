using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace PavementMarkingTool
{
    /// <summary>
    /// Logger for assembly
    /// </summary>
    public class LogMessage : IMessageGenerator
    {
        /// <summary>
        /// Simple timestamp logging method
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(string message)
        {
            // Date and time come from two separate DateTime.Now reads in culture-dependent short
            // formats, so a write at midnight can pair one day's date with the next day's time.
            Program.log.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ": " + message);
        }

        /// <summary>
        /// Calls SendMessage with the exception message
        /// </summary>
        /// <param name="ex"></param>
        public void SendExceptionMessage(Exception ex)
        {
            SendMessage(Program.log.BuildExceptionMessage(ex).ToString());
        }
    }
}
