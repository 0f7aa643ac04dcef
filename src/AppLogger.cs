using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Bentley.Interop.MicroStationDGN;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace PavementMarkingTool
{
    /// <summary>
    /// Appends text lines to a log file under the user's roaming AppData folder, kept per
    /// organization.
    /// </summary>
    public class AppLogger
    {
        string logfilename;
        string organizationname;

        /// <summary>
        ///  return the windows AppData folder path
        /// </summary>
        public string AppDataPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }

        /// <summary>
        /// returns the location to save / read the log file from
        /// </summary>
        public string LogFolderPath
        { get { return AppDataPath + organizationname + @"\Logs"; } }

        /// <summary>
        /// Constructor: requires the file name for the log and organization name
        /// </summary>
        /// <param name="logfilename"></param>
        /// <param name="organizationname"></param>
        public AppLogger(string logfilename, string organizationname)
        {
            // Both names are joined straight onto other paths without Path.Combine, so each must
            // carry its own separator; the checks below enforce that only loosely.
            if (string.IsNullOrEmpty(logfilename))
            {
                throw new ArgumentNullException("logFileName", "Parameter logFileName cannot be null or emtpy.");
            }
            // Contains only asks for a backslash somewhere in the name; a leading one such as
            // "\app.log" is what makes LogFolderPath + logfilename a valid path.
            if (!logfilename.Contains(@"\"))
            {
                throw new ArgumentException(@"Parameter logFileName must have a folder separator slash \ ");
            }
            if (string.IsNullOrEmpty(organizationname))
            {
                throw new ArgumentNullException("organizationName", "Parameter organizationName cannot be null or emtpy.");
            }
            // AppDataPath has no trailing separator, so organizationname must start with one:
            // "\Org" gives "...\Roaming\Org\Logs".
            if (!organizationname.Contains(@"\"))
            {
                throw new ArgumentException(@"Parameter organizationName must have a folder separator slash \ ");
            }

            // Both fields must be set before the folders are created, because LogFolderPath
            // reads organizationname.
            this.logfilename = logfilename;
            this.organizationname = organizationname;

            // create organization folder
            CreateNewFolder(AppDataPath + organizationname);
            // create application folder
            CreateNewFolder(LogFolderPath);
        }

        /// <summary>
        /// This method creates a new folder on disk. It automatically checks whether the folder exists. 
        /// </summary>
        /// <param name="FolderSpec">Specifies the folder path to be created on disk.</param>
        /// <returns>Returns False when it failds to create the specified folder, otherwise True.</returns>
        public bool CreateNewFolder(string FolderSpec)
        {
            // Every failure is caught and written to the console, so the constructor never throws
            // for folder problems; a missing folder shows up later as a WriteLine failure.
            try
            {
                // Check if the folder doesn't exists.
                if (!Directory.Exists(FolderSpec))
                {
                    // Create the specified folder.
                    Directory.CreateDirectory(FolderSpec);
                }
                // Also returns true when the folder already exists.
                return true;
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine(UAEx.Message);
            }
            catch (ArgumentNullException ANEx)
            {
                Console.WriteLine(ANEx.Message);
            }
            catch (ArgumentException AEx)
            {
                Console.WriteLine(AEx.Message);
            }
            catch (PathTooLongException PTLEx)
            {
                Console.WriteLine(PTLEx.Message);
            }
            catch (DirectoryNotFoundException DNFEx)
            {
                Console.WriteLine(DNFEx.Message);
            }
            catch (IOException IOEx)
            {
                Console.WriteLine(IOEx.Message);
            }
            catch (NotSupportedException NSEx)
            {
                Console.WriteLine(NSEx.Message);
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Writes the string to the log text file. 
        /// 
        /// Appends the string and a line return.
        /// </summary>
        /// <param name="s"></param>
        public void WriteLine(string s)
        {
            // The file is opened, appended to and closed on every call, so each line is flushed at
            // once; the file is created if it is missing, but an exception is thrown if the Logs
            // folder does not exist.
            using (StreamWriter sw = File.AppendText(LogFolderPath + logfilename))
            {
                sw.WriteLine(s);
            }
        }
        /// <summary>
        /// Builds a string containing information about an exception and all of it's inner exceptions
        /// </summary>
        /// <param name="ex">An exception</param>
        /// <returns>A string containing the message, and if applicable, the stack trace for the exception and all of its inner exceptions</returns>
        public string BuildExceptionMessage(Exception ex)
        {
            // Walks the InnerException chain from the outermost exception inward; count 0 labels
            // the base and each deeper level gets its number, e.g. Base, then Inner Exception # 1,
            // then # 2.
            StringBuilder exceptionMessageBuilder = new StringBuilder();
            int count = 0;

            //build a string with the messages of all of the inner exceptions as well as the passed exception
            while (ex != null)
            {
                //append a header for the messages of each inner exception
                exceptionMessageBuilder.AppendLine((count > 0 ? "\nInner Exception # " + count + " | " : "\nBase Exception: ") + ex.Message + "\n");

                //if there was a stack trace, include that in the string as well
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    // StackTrace is null for an exception that was never thrown, so it is checked
                    // before appending.
                    exceptionMessageBuilder.AppendLine("Stack Trace: " + ex.StackTrace + "\n");
                }

                ex = ex.InnerException;
                count++;
            }

            return exceptionMessageBuilder.ToString();
        }

    }
}
