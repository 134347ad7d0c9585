/*
 * Writes timestamped text lines into per-day log files under a Log(s) folder beside the running
 * assembly, and deletes old files by age. WriteLog picks a month subfolder and a file name from
 * the caller's category, makes sure the folder exists through CreateDirectory, then appends
 * through WriteFile. The two cleanup methods scan the root and all its subfolders for a name
 * prefix and delete files last written at least the given number of days ago. Each method catches
 * its own exceptions; the shared strLogLevel flag only decides whether cleanup errors get logged.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Reflection;
using System.Management;
using System.Data.SqlClient;

namespace FrameworkCom
{
    public class Log   
    {
        /// <summary>
        /// Root shared by writing and cleanup, built once at type initialization from the
        /// assembly's folder; it ends in a backslash so folder and file names are appended
        /// directly.
        /// </summary>
        private static String LOGPATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log(s)" + "\\";
        /// <summary>
        /// Public switch read by the delete methods here and by Common; only the exact string "1"
        /// turns on error logging, and any other value, such as the default "0", keeps errors
        /// silent. WriteLog itself does not check it.
        /// </summary>
        public static string strLogLevel = "0";

        #region Log Functions
        /// <summary>
        /// Method to write log
        /// </summary>
        public static void WriteLog(string strMessage, string strLogFor)
        {
            // Any failure, including a null strLogFor reaching ToUpper, is swallowed and the entry
            // is lost without notice.
            try
            {
                DateTime currTime = DateTime.Now;
                // The month folder uses the abbreviated month name and four-digit year, so one
                // folder holds a month of daily files; currTime is read once so folder, file name
                // and stamp all agree even across midnight.
                string strLogFinalPath = LOGPATH + string.Format("{0:MMM-yyyy}", currTime) + "\\";
                CreateDirectory(strLogFinalPath);

                // Upper-casing makes the category match case-insensitive; each known category gets
                // its own prefix before the MM-dd-yyyy date, so a day has one file per category.
                switch (strLogFor.ToUpper())
                {
                    case "GETDATAFROMCLS":
                        strLogFinalPath = strLogFinalPath + "mltnl1_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "CHECKL":
                        strLogFinalPath = strLogFinalPath + "mltnl2_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "EXECUTEDBCHANGE":
                        // This prefix matches neither cleanup pattern, so these files are not
                        // removed by either delete method.
                        strLogFinalPath = strLogFinalPath + "executeChanges_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "GETMETERDATAFROMCLS":
                        strLogFinalPath = strLogFinalPath + "mltnl3_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "UTILITYVERSIONCHECK":
                        strLogFinalPath = strLogFinalPath + "mltnl4_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "UTILITYINSTALLATION":
                        strLogFinalPath = strLogFinalPath + "mltnl5_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "GETDBAPASSWORD":
                        strLogFinalPath = strLogFinalPath + "mltnl6_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    case "RESIZEIMAGE":
                        strLogFinalPath = strLogFinalPath + "mltnl7_" + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                    default:
                        // Unknown categories share one file named only by the date; it lacks the
                        // mltnl prefix, so DeleteLastLogFiles leaves it in place.
                        strLogFinalPath = strLogFinalPath + string.Format("{0:MM-dd-yyyy}", currTime) + ".txt";
                        break;
                }

                //create file if not exists
                WriteFile(strLogFinalPath, string.Empty, true, true);
                // Together with the blank line written just before, each entry appears as an empty
                // line followed by the local-culture timestamp, " -- " and the message.
                WriteFile(strLogFinalPath, Convert.ToString(currTime) + " -- " + strMessage, true, true);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Method to create directory
        /// </summary>
        public static void CreateDirectory(string strDirectoryPath)
        {
            try
            {
                // Directory.CreateDirectory builds every missing level, so the Log(s) root and the
                // month folder are made in one call; a failure here is swallowed and the following
                // WriteFile then fails silently as well.
                if (!Directory.Exists(strDirectoryPath))
                    Directory.CreateDirectory(strDirectoryPath);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Method to write data in file
        /// </summary>
        public static void WriteFile(string strFilePath, string strContent, bool bIsSingleLine, bool bIsAppend)
        {
            try
            {
                // Append true adds to an existing file and false replaces its contents; either way
                // a missing file is created, but its folder must already exist.
                StreamWriter swLog = new StreamWriter(strFilePath, bIsAppend);
                // WriteLine ends the content with a newline so each single-line call lands on its
                // own line; Write leaves the text unterminated.
                if (bIsSingleLine == true)
                    swLog.WriteLine(strContent);
                else
                    swLog.Write(strContent);
                swLog.Close();
                swLog.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// delete older files
        /// </summary>
        public static void DeleteLastLogFiles(int iDeleteLogAfterDays, string strLogFor)
        {
            DateTime dateCurrent = DateTime.Now;
            DateTime dateLastModified;

            string strLogFolder = LOGPATH;
            // The search covers LOGPATH and every month subfolder; a missing root throws here and
            // goes to the outer catch, which logs only when strLogLevel is "1".
            try
            {

                //delete service log files
                string[] files = Directory.GetFiles(strLogFolder, "mltnl*.*", SearchOption.AllDirectories);
                TimeSpan Span;
                foreach (string fileEntry in files)
                {
                    dateLastModified = File.GetLastWriteTime(fileEntry);

                    Span = dateCurrent.Subtract(dateLastModified);
                    // Span.Days counts whole elapsed days and drops the remainder: a file written
                    // 2 days 23 hours ago gives 2, so with a limit of 3 it stays. A limit of 0
                    // removes every matched file.
                    if (Span.Days >= iDeleteLogAfterDays)
                    {
                        try
                        {
                            // Clearing attributes such as read-only lets the delete succeed; each
                            // step has its own catch so one locked file does not stop the loop
                            // over the rest.
                            File.SetAttributes(fileEntry, FileAttributes.Normal);
                        }
                        catch
                        {
                        }

                        try
                        {
                            File.Delete(fileEntry);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (strLogLevel == "1")
                    WriteLog("Error in deleting service log files : " + ex.Message, strLogFor);
            }
        }


        /// <summary>
        /// delete older files
        /// </summary>
        public static void DeleteFrameworkLogFiles(int iDeleteLogAfterDays, string strLogFor)
        {
            DateTime dateCurrent = DateTime.Now;
            DateTime dateLastModified;

            string strLogFolder = LOGPATH;
            // Same age rule as DeleteLastLogFiles, but for names starting with Framework, a prefix
            // WriteLog does not build, so the two cleanups act on separate sets of files.
            try
            {
                //delete framework log files
                string[] files = Directory.GetFiles(strLogFolder, "Framework*.*", SearchOption.AllDirectories);
                TimeSpan Span;
                foreach (string fileEntry in files)
                {
                    dateLastModified = File.GetLastWriteTime(fileEntry);

                    Span = dateCurrent.Subtract(dateLastModified);
                    if (Span.Days >= iDeleteLogAfterDays)
                    {
                        try
                        {
                            File.SetAttributes(fileEntry, FileAttributes.Normal);
                        }
                        catch
                        {
                        }

                        try
                        {

                            File.Delete(fileEntry);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (strLogLevel == "1")
                    WriteLog("Error in deleting service log files : " + ex.Message, strLogFor);
            }
        }
        #endregion
    }
}
