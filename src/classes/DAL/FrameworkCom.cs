/*
 * Exposes a COM-visible automation class. Its entry points collect license, usage and
 * schema-change data from the local database services and exchange that data with a web service.
 * It also has helpers that fetch database credentials, maintain a provider license table, reset
 * image resolution and report machine identity. The batch entry points (GetQueriesAndData,
 * GetMeterData, ExecuteDbChanges) store their arguments in static fields, call SetupData to gather
 * machine details and rebuild the dtDBList table from dbsvc output, then run a per-database loop
 * in ProcessData, ProcessMeterData or ProcessDbChangeExecution. Each loop connects, derives the
 * idba password, validates an idba connection, posts form or JSON data with WebClient and writes
 * results back through the DB helper. The static fields are shared by every instance in the
 * process, and most failures are caught and logged instead of reaching the COM caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.Web;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Data.OleDb;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Management;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace FrameworkCom
{
    #region COM Interface
    /// <summary>
    /// COM-visible class with an AutoDispatch class interface, a fixed GUID and a fixed ProgID, so
    /// late-bound clients create it by ProgID; changing either attribute value changes how clients
    /// locate the class.
    /// </summary>
    [Guid("A28BDAB6-7285-4551-A4BD-96C6A30A80CE")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgIdAttribute("FrameworkCom.FrameworkCom_Class")]
    public class FrameworkCom_Class : FrameworkCom_Interface
    {
        #region Const for Log
        /// <summary>
        /// Log category names passed as the last argument to Log and DB calls to tag which
        /// operation wrote an entry; REPORTFORSALE plays the same role for the three
        /// report-for-sale methods.
        /// </summary>
        private const string LOGFORGETDATAFROMCLS = "GETDATAFROMCLS";
        private const string LOGFORGETMETERDATAFROMCLS = "GETMETERDATAFROMCLS";
        private const string LOGFORCHECKL = "CHECKL";
        private const string LOGFORDBCHANGE = "EXECUTEDBCHANGE";
        private const string LOGFORUTILITYVERSIONCHECK = "UTILITYVERSIONCHECK";
        private const string LOGFORUTILITYINSTALLATION = "UTILITYINSTALLATION";
        private const string LOGFORGETDBAPASSWORD = "GETDBAPASSWORD";
        private const string REPORTFORSALE = "REPORTFORSALE";
        private const string LOGFORRESIZEIMAGE = "RESIZEIMAGE";
        private const string LOGFORSYSTEMINFO = "SYSTEMINFO";
        #endregion

        #region Sybase Path Const
        /// <summary>
        /// Registry keys under HKLM read by SetupData to find the database install folder; the
        /// WOW6432Node variants are used when the OS is 64-bit, and the version 17 keys are tried
        /// before the version 16 ones.
        /// </summary>
        private const string SYBASE1632BITPATH = @"SOFTWARE\Sybase\SQL Anywhere\16.0";
        private const string SYBASE1664BITPATH = @"SOFTWARE\WOW6432Node\Sybase\SQL Anywhere\16.0";
        /// <summary>
        /// Value name under those keys that holds the install folder path.
        /// </summary>
        private const string SYBASELOCATION = "Location";
        private const string SYBASE1732BITPATH = @"SOFTWARE\SAP\SQL Anywhere\17.0";
        private const string SYBASE1764BITPATH = @"SOFTWARE\WOW6432Node\SAP\SQL Anywhere\17.0";
        #endregion

        #region Class Variable
        /// <summary>
        /// Set by the seven-argument entry points; PRODUCTNAME feeds the MD5 request token and the
        /// product_name field of every request those loops send.
        /// </summary>
        private static string PRODUCTNAME = "";
        private static string COMPANYNAME = "";
        /// <summary>
        /// Filled by SetupData; when true the WOW6432Node registry paths and the Bin64 folder are
        /// used.
        /// </summary>
        private static bool bis64bit = false;
        /// <summary>
        /// Machine identity cached by SetupData (IP and machine name also by the
        /// utility-installation methods) and sent with every batch web request; the password
        /// methods declare locals of the same names and leave these fields untouched.
        /// </summary>
        private static string macAddress = string.Empty;
        private static string machineName = string.Empty;
        private static string domainName = string.Empty;
        private static string localIpAddress = string.Empty;
        /// <summary>
        /// Table with columns ServiceName, DBVersion, EngineName and DBName, rebuilt by
        /// BindDoctorList on every SetupData call; the three processing loops iterate it, so it
        /// must be filled before they run or the loop start throws a null reference.
        /// </summary>
        private static DataTable dtDBList = null;
        /// <summary>
        /// Client id of the database currently being processed; each loop resets it to empty at the
        /// start of every row.
        /// </summary>
        private static string clientId = string.Empty;
        /// <summary>
        /// Base address for web calls; the license and meter loops append a path such as /config or
        /// /tsave, while the schema-change loop posts to it exactly as given.
        /// </summary>
        private static string urlToCall = string.Empty;
        private static string proxyName = string.Empty;
        /// <summary>
        /// Trigger source and its install time from the caller; a trigger of IMS (trimmed, any
        /// case) bypasses the 24-hour rerun check in the license and meter loops, and both values
        /// are echoed in every request.
        /// </summary>
        private static string triggerName = string.Empty;
        private static string triggerInstallDate = string.Empty;
        /// <summary>
        /// Install folder and Bin32/Bin64 subfolder for each database version, used by
        /// BindDoctorList to locate dbsvc.exe; the version 16 folder is read only when the version
        /// 17 registry key is absent.
        /// </summary>
        private static string sybase16Path = string.Empty;
        private static string sybase16BinPath = string.Empty;
        private static string sybase17Path = string.Empty;
        private static string sybase17BinPath = string.Empty;
        /// <summary>
        /// Instance field recreated by each method that uses it; the schema-change loop relies on
        /// one instance for both GrantDBA and RevokeDBA.
        /// </summary>
        private MTDSNCrypt objMTDSNCrypt;
        #endregion

        #region url constant
        /// <summary>
        /// Web service address assigned to Common.objIMS.Url at the start of SetupData.
        /// </summary>
        internal const string APPSMOSCOM = "https://apps.vendor.example/webservice/apps.php";
        #endregion

        #region Default Constructor - Must!
        /// <summary>
        /// The class constructor.
        /// </summary>
        public FrameworkCom_Class()
        {

        }
        #endregion

        /// <summary>
        /// P/Invoke of the Windows spooler OpenPrinter function; a nonzero return means the printer
        /// opened, and its handle comes back through hPrinter.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinter")]
        static extern int OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

        #region Method
        /// <summary>
        /// License-check entry point; it needs exactly seven strings in the order trigger name,
        /// URL, proxy name, product name, company name, log level and trigger install date, and
        /// silently does nothing for any other count. A null array throws inside the try and is
        /// only logged.
        /// </summary>
        public void GetQueriesAndData(string[] parameters)
        {
            try
            {
                if (parameters.Length == 7)
                {
                    triggerName = parameters[0];
                    urlToCall = parameters[1];
                    proxyName = parameters[2];
                    PRODUCTNAME = parameters[3];
                    COMPANYNAME = parameters[4];
                    // A blank log level defaults to "1", the only level at which the gated log
                    // calls write; it is set before SetupData so setup logging already follows it.
                    Log.strLogLevel = !string.IsNullOrEmpty(parameters[5]) ? parameters[5] : "1";
                    triggerInstallDate = parameters[6];

                    // SetupData must run first because it refreshes machine identity and fills
                    // dtDBList, which StartDataProcess walks row by row.
                    SetupData(LOGFORGETDATAFROMCLS);
                    StartDataProcess();
                }
            }
            catch (Exception ex)
            {
                // Every exception from setup or processing ends here, so the COM caller never sees
                // a failure; with any level other than "1" the error leaves no trace.
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in Get: " + ex.Message, LOGFORGETDATAFROMCLS);
                }
            }
        }
        /// <summary>
        /// Returns the license state of one module as "N", "E|message" or "W|message"; the flag
        /// letter comes first, then a pipe and the message text.
        /// </summary>
        public string GetModuleStatus(string engineName, string dbName, string moduleName, string logLevel)
        {
            // Default returned when nothing is found, when is_br is not Y, and on any exception,
            // because result is assigned only at the end of each branch.
            string result = "N";
            try
            {
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;
                // Passes 7 to the Log helper's cleanup for the CHECKL category before any entry of
                // this call is written.
                Log.DeleteLastLogFiles(7, LOGFORCHECKL);

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Start getting module status", LOGFORCHECKL);
                }

                // The dictionary must hold is_br, br_date, gr_period, em and wm, plus the keys
                // ReplaceTags reads; a missing key throws KeyNotFoundException and the method
                // returns "N".
                Dictionary<string, string> moduleDictionary = DB.GetInfoByCode(
                    engineName, dbName, moduleName, LOGFORCHECKL);

                if (moduleDictionary != null && moduleDictionary.Count > 0)
                {
                    // is_br is compared in upper case, so "y" and "Y" both count as a breach; any
                    // other value gives "N".
                    if (moduleDictionary["is_br"].ToUpper() == "Y")
                    {
                        DateTime brDate = Convert.ToDateTime(moduleDictionary["br_date"]);

                        // Cutoff is the breach date plus gr_period days, or the breach date itself
                        // when gr_period is blank. A breach 10 days ago with gr_period 30 gives a
                        // cutoff 20 days ahead, so the W branch runs; with gr_period 5 the cutoff
                        // is 5 days past and the E branch runs.
                        DateTime gracePeriodDate = string.IsNullOrEmpty(moduleDictionary["gr_period"]) ? brDate
                            : brDate.AddDays(Convert.ToInt32(moduleDictionary["gr_period"]));

                        string warningMessage = string.Empty;
                        string errorMessage = string.Empty;

                        // Dates only, no times: on the cutoff day itself the feature is already
                        // reported as disabled with flag E.
                        if (gracePeriodDate.Date <= DateTime.Now.Date)
                        {
                            // The em text is the disabled-state message; the built-in default is
                            // used only when em is blank.
                            if (!string.IsNullOrEmpty(moduleDictionary["em"]))
                            {
                                warningMessage = moduleDictionary["em"];
                            }
                            else
                            {
                                warningMessage = "License validation has failed. The feature has been disabled. " +
                                    "Please contact accounting/support team to rectify license data and enable the feature.";
                            }

                            // Tags such as <DATE> or <LIC_NAME> in either the stored or the
                            // default text are filled from the same dictionary.
                            warningMessage = ReplaceTags(warningMessage, moduleDictionary);

                            result = string.Format("E|{0}", warningMessage);
                        }
                        else
                        {
                            // While the grace period runs, the wm text (or the default) is
                            // returned with flag W.
                            if (!string.IsNullOrEmpty(moduleDictionary["wm"]))
                            {
                                errorMessage = moduleDictionary["wm"];
                            }
                            else
                            {
                                // The <DATE> tag in this default becomes the cutoff date once
                                // ReplaceTags runs.
                                errorMessage = "License validation has failed. The feature will get disabled on <DATE>. " +
                                    "Please contact accounting/support team to rectify license data and avoid any disruptions.";
                            }

                            errorMessage = ReplaceTags(errorMessage, moduleDictionary);

                            result = string.Format("W|{0}", errorMessage);
                        }
                    }
                    else
                    {
                        result = "N";
                    }
                }

                // The final log line records the exact string handed back, including the flag.
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("End getting module status: " + result, LOGFORCHECKL);
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in GetModuleStatus:" + ex.Message, LOGFORCHECKL);
                }
            }

            return result;
        }
        /// <summary>
        /// Schema-change entry point; it needs exactly two strings, the service URL and the log
        /// level, and ignores any other count. The other static fields keep whatever earlier calls
        /// left in them.
        /// </summary>
        public void ExecuteDbChanges(string[] parameters) {
            try
            {
                if (parameters.Length == 2)
                {
                    urlToCall = parameters[0];
                    Log.strLogLevel = !string.IsNullOrEmpty(parameters[1]) ? parameters[1] : "1";

                    // SetupData fills dtDBList and the identity fields that
                    // ProcessDbChangeExecution sends with each request.
                    SetupData(LOGFORDBCHANGE);
                    ProcessDbChangeExecution();
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in executedbchange: " + ex.Message, LOGFORDBCHANGE);
                }
            }

        }
        /// <summary>
        /// Get Meter data for the application which are enabled for billing
        /// </summary>
        /// <param name="parameters"></param>
        public void GetMeterData(string[] parameters)
        {
            // Same seven-argument layout and defaults as GetQueriesAndData; only the processing
            // step differs, running the meter loop instead of the license loop.
            try
            {
                if (parameters.Length == 7)
                {
                    triggerName = parameters[0];
                    urlToCall = parameters[1];
                    proxyName = parameters[2];
                    PRODUCTNAME = parameters[3];
                    COMPANYNAME = parameters[4];
                    Log.strLogLevel = !string.IsNullOrEmpty(parameters[5]) ? parameters[5] : "1";
                    triggerInstallDate = parameters[6];

                    // Tags setup logging with the meter category so it lands with the meter run's
                    // entries.
                    SetupData(LOGFORGETMETERDATAFROMCLS);
                    ProcessMeterData();
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in Get: " + ex.Message, LOGFORGETMETERDATAFROMCLS);
                }
            }
        }
        
        /// <summary>
        /// Looks up a utility's recorded version through DB.GetUtilityVersion; an empty string
        /// comes back when that call throws.
        /// </summary>
        public string GetUtilityVersion(string engineName, string dbName, string utilityName, string logLevel)
        {
           
            string currentVersion = string.Empty;
            try
            {
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Start getting version ", LOGFORUTILITYVERSIONCHECK);
                }
                currentVersion = DB.GetUtilityVersion(engineName, dbName, utilityName,LOGFORUTILITYVERSIONCHECK);
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("End getting version : " + currentVersion, LOGFORUTILITYVERSIONCHECK);
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in GetUtilityVersion:" + ex.Message, LOGFORUTILITYVERSIONCHECK);
                }
            }

            return currentVersion;
        }
        /// <summary>
        /// Records that a utility version is installed for a database service on this machine;
        /// returns the DB helper's result, or 0 when anything throws.
        /// </summary>
        public int InsertUtilityInstallationInfo(string utilityName, string utilityVersion, string dbServiceName, string dbName, bool isActive, string logLevel)
        {
            int result = 0;
            try
            {
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;
               
                // Refreshes the static IP and machine name fields, which the insert uses to
                // identify this machine; SetupData overwrites them again on the next batch call.
                localIpAddress = Common.GetIPAddress(LOGFORUTILITYINSTALLATION);
                machineName = Environment.MachineName;

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Start Inserting Tracking Info ", LOGFORUTILITYINSTALLATION);
                }
                result = DB.InsertUtilityInstallation(utilityName, utilityVersion, localIpAddress, machineName, dbServiceName, dbName, isActive, LOGFORUTILITYINSTALLATION);
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("End Insertion ", LOGFORUTILITYINSTALLATION);
                }

            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in InsertUtilityInstallationInfo:" + ex.Message, LOGFORUTILITYINSTALLATION);
                }
            }
            return result;
        }

        /// <summary>
        /// Counterpart of InsertUtilityInstallationInfo with the same machine lookup and the same
        /// 0-on-exception rule, minus the isActive flag.
        /// </summary>
        public int InactivateUtilityInstallInfo(string utilityName, string utilityVersion, string dbServiceName, string dbName, string logLevel)
        {
            int result = 0;
            try
            {
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;

                localIpAddress = Common.GetIPAddress(LOGFORUTILITYINSTALLATION);
                machineName = Environment.MachineName;

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Start to Inactive Installation Info ", LOGFORUTILITYINSTALLATION);
                }
                result = DB.InactiveUtilityInstallation(utilityName, utilityVersion, localIpAddress, machineName, dbServiceName, dbName, LOGFORUTILITYINSTALLATION);
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("End process ", LOGFORUTILITYINSTALLATION);
                }

            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in InactivateUtilityInstallInfo:" + ex.Message, LOGFORUTILITYINSTALLATION);
                }
            }
            return result;
        }

        // Return values:
        //  -2 : Handled Error message, return
        //  -3 : Client ID is Blank
        //  -4 : Response from Pfm is invalid   
        //  -5 - Invalid Response from PFM
        //  -6 : Invalid Arguments
        //  -7 - Exception
        public string[] GetDBAPasswordWithDrugData(string applicationName, string logLevel, string engineName = "", string dbName = "", string url = "", string branezaID = "")
        {
            // Returns two strings, each holding two values joined by Common.lineSeprator: element
            // 0 carries one status code per database (main, then drug) and element 1 the matching
            // credentials or messages. It accepts engine and database names with url and id empty,
            // or engine and database empty with a url or id; anything else gives -6.
            string username = string.Empty;
            string password = string.Empty;

            // Locals shadow the static identity fields, so this method does not change what the
            // batch loops send.
            string currentIPs = string.Empty;
            string macAddress = string.Empty;
            string domainName = string.Empty;
            string machineName = string.Empty;
            string getEncryptedPasswordConnectionString = string.Empty;
            string[] response = new string[2];

            string drugEngineName = string.Empty;
            string getEncryptedPasswordDrugConnectionString = string.Empty;

            try
            {
                currentIPs = Common.GetIPAddress(LOGFORGETDBAPASSWORD);
                macAddress = Common.GetMacAddress(LOGFORGETDBAPASSWORD);
                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                machineName = Environment.MachineName;
                // The log level is set only after the identity lookups; the WriteLog calls in the
                // first branch below are not gated by it at all.
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;

                // A fresh helper is created per call and pointed at ims.lic in the application
                // folder before GetConnectionDetail is used.
                objMTDSNCrypt = new MTDSNCrypt();
                objMTDSNCrypt.IMSLICPath = Common.strApplicationPath + "\\ims.lic";

                // Fixed account used only for the connection that reads the client id in the first
                // branch.
                username = "ims";
                password = "<IMS_PASSWORD>";
                // First argument shape: the client id is not supplied but read from the named
                // database, so branezaID must arrive empty.
                if (engineName != string.Empty && dbName != string.Empty && url == string.Empty && branezaID == string.Empty)
                {
                    Log.WriteLog("Engine Name: " + engineName, LOGFORGETDBAPASSWORD);
                    Log.WriteLog("Database Name: " + dbName, LOGFORGETDBAPASSWORD);

                    // 64-bit Windows keeps 32-bit ODBC DSN entries under WOW6432Node, so the Drug
                    // DSN is read there on a 64-bit OS.
                    bool bis64bit = Environment.Is64BitOperatingSystem;

                    RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(!bis64bit ? @"SOFTWARE\ODBC\ODBC.INI\Drug" : @"SOFTWARE\WOW6432Node\ODBC\ODBC.INI\Drug");
                    if (key != null)
                    {
                        // The drug engine name is the first non-empty value of EngineName,
                        // ConnectionName and ServerName; with no Drug key it stays empty and the
                        // drug template gets an empty ENG value.
                        drugEngineName = Convert.ToString(key.GetValue("EngineName"));
                        if (drugEngineName == string.Empty)
                        {
                            drugEngineName = Convert.ToString(key.GetValue("ConnectionName"));
                        }

                        if (drugEngineName == string.Empty)
                        {
                            drugEngineName = Convert.ToString(key.GetValue("ServerName"));
                        }
                        key.Close();
                    }

                    Log.WriteLog("Drug engine name is:" + drugEngineName, LOGFORGETDBAPASSWORD);

                    // Connection used only to read the client id from DBA.v_get_client_id through
                    // ExecuteScalar; it always uses shared memory or TCP/IP links.
                    getEncryptedPasswordConnectionString = @"DSN=IMS; ENG=" + engineName + ";DBN=" +
                        dbName + "; uid=" + username + "; pwd=" + password +
                        "; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=SharedMemory,TCPIP{};compress=No;";

                    string query = "select * from DBA.v_get_client_id";
                    branezaID = DB.ExecuteScalar(query, getEncryptedPasswordConnectionString, LOGFORGETDBAPASSWORD);

                    Log.WriteLog("BranezaID is:" + branezaID, LOGFORGETDBAPASSWORD);
                    // An empty client id stops here with -3 for both databases.
                    if (branezaID == string.Empty)
                    {
                        response[0] = "-3" + Common.lineSeprator + "-3";
                        response[1] = "BranezaID is blank" + Common.lineSeprator + "BranezaID is blank";
                        return response;
                    }

                    // Templates for the main and drug connections; brace placeholders such as
                    // {USERNAME} and {PASSWORD} are left unfilled here and passed to
                    // GetConnectionDetail with the client id and machine identity.
                    string getMasterEncryptedPasswordConnectionString = @"Driver={IMSDRIVER}; ENG=" + engineName + "; uid={USERNAME}; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks={COMMLINKS};compress=No;";

                    getEncryptedPasswordDrugConnectionString = @"Driver={DRUGDRIVER}; ENG=" + drugEngineName + "; uid={DRUGUSERNAME}; pwd={DRUGPASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks={DRUGCOMMLINKS};compress=No;";

                    Log.WriteLog("Getting encrypted password", LOGFORGETDBAPASSWORD);
                    // The helper's array replaces the one created above; its length decides
                    // whether the -5 branch runs.
                    response = objMTDSNCrypt.GetConnectionDetail(getMasterEncryptedPasswordConnectionString, branezaID, currentIPs,
                        macAddress, domainName, machineName, applicationName, url, getEncryptedPasswordDrugConnectionString);


                    string idbaDB = string.Empty;
                    string drugDB = string.Empty;
                    string idbaDBUserName = string.Empty;
                    string idbaDBPassword = string.Empty;
                    string drugDBUserName = string.Empty;
                    string drugDBPassword = string.Empty;

                    if (response.Length != 0)
                    {
                        // Both elements are split on Common.lineSeprator into per-database parts;
                        // index 0 is the main database and index 1 the drug database.
                        string[] splitStringCode = response[0].Split(new string[] { Common.lineSeprator }, StringSplitOptions.None);
                        string[] splitStringDescrp = response[1].Split(new string[] { Common.lineSeprator }, StringSplitOptions.None);

                        if (splitStringCode.Length != 0)
                        {
                            // Code 1 means part 0 is a connection string to pull credentials from;
                            // any other code passes the text through as a message. A non-numeric
                            // code throws and ends in the -7 handler.
                            if (Convert.ToInt32(splitStringCode[0]) == 1)
                            {
                                // Segments are taken by position: index 2 must be uid=... and
                                // index 3 pwd=.... For "Driver=X; ENG=e; uid=u1; pwd=p1; ..." the
                                // splits give " uid"/"u1" and " pwd"/"p1", so idbaDB becomes
                                // "p1||u1"; only text up to the next '=' or ';' is kept.
                                string[] connectionStringString = splitStringDescrp[0].Split(new char[] { ';' });
                                string[] tempUID = connectionStringString[2].Split(new char[] { '=' });
                                idbaDBUserName = tempUID[1];
                                string[] tempPassword = connectionStringString[3].Split(new char[] { '=' });
                                idbaDBPassword = tempPassword[1];

                                // Password first, then "||", then the user name.
                                idbaDB = idbaDBPassword + "||" + idbaDBUserName;
                            }
                            else
                            {
                                idbaDB = splitStringDescrp[0];
                            }

                            // Same parsing for the drug part; a response with fewer than two parts
                            // throws IndexOutOfRangeException and ends in -7.
                            if (Convert.ToInt32(splitStringCode[1]) == 1)
                            {
                                string[] connectionStringString = splitStringDescrp[1].Split(new char[] { ';' });
                                string[] tempUID = connectionStringString[2].Split(new char[] { '=' });
                                drugDBUserName = tempUID[1];
                                string[] tempPassword = connectionStringString[3].Split(new char[] { '=' });
                                drugDBPassword = tempPassword[1];

                                drugDB = drugDBPassword + "||" + drugDBUserName;
                            }
                            else
                            {
                                drugDB = splitStringDescrp[1];
                            }

                            // Element 0 keeps the helper's codes unchanged; only element 1 is
                            // rewritten to the password||user forms or messages.
                            response[1] = idbaDB + Common.lineSeprator + drugDB;

                            return response;
                        }
                        else
                        {
                            Log.WriteLog("Code length is not greater than zero.", LOGFORGETDBAPASSWORD);
                            response[0] = "-4" + Common.lineSeprator + "-4";
                            response[1] = "Invalid response." + Common.lineSeprator + "Invalid response.";
                            return response;
                        }
                    }
                    else
                    {
                        // -5 is returned when the helper hands back an empty array.
                        response[0] = "-5" + Common.lineSeprator + "-5";
                        response[1] = "Invalid response." + Common.lineSeprator + "Invalid response.";
                        return response;
                    }
                }
                else if (engineName == string.Empty && dbName == string.Empty && (url != string.Empty || branezaID != string.Empty))
                {
                   
                    string getMasterEncryptedPasswordConnectionString = @"Driver={IMSDRIVER}; ENG={ENGINENAME} ; uid={USERNAME}; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks={COMMLINKS};compress=No;";

                    getEncryptedPasswordDrugConnectionString = @"Driver={DRUGDRIVER}; ENG={DRUGENGINENAME} ; uid={DRUGUSERNAME}; pwd={DRUGPASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks={DRUGCOMMLINKS};compress=No;";

                    Log.WriteLog("URL: " + url, LOGFORGETDBAPASSWORD);
                    // The helper's response is returned as-is, without the credential parsing of
                    // the first branch, so element 1 may still be in connection-string form.
                    response = objMTDSNCrypt.GetConnectionDetail(getMasterEncryptedPasswordConnectionString, branezaID, currentIPs,
                        macAddress, domainName, machineName, applicationName, url, getEncryptedPasswordDrugConnectionString);
                 
                    return response;
                }
                else
                {
                    // -6 for mixed arguments, for example an engine name with an empty database
                    // name.
                    response[0] = "-6" + Common.lineSeprator + "-6";
                    response[1] = "Invalid arguments" + Common.lineSeprator + "Invalid arguments";
                    return response;
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in GetDBAPassword:" + ex.Message, LOGFORGETDBAPASSWORD);
                }
                // Any exception yields -7 in both halves, with the exception message in both
                // halves of element 1.
                response[0] = "-7" + Common.lineSeprator + "-7";
                response[1] = ex.Message + Common.lineSeprator + ex.Message;
                return response;
            }
        }


        // Return values:
        //  -2 : Handled Error message, return
        //  -3 : Client ID is Blank
        //  -4 : Response from Pfm is invalid   
        //  -5 - Invalid Response from PFM
        //  -6 : Invalid Arguments
        //  -7 - Exception
        public string[] GetDBAPassword(string applicationName, string logLevel, string engineName = "", string dbName = "", string commlinks = "", string applicationPath = "")
        {

            // Single-database variant returning a status code in element 0 and a password or
            // message in element 1. The "ims" mode uses shared-memory or TCP/IP links, the
            // "portal" mode uses caller-supplied commlinks, and applicationName is matched in
            // lower case.
            string username = "ims";
            string password = "<IMS_PASSWORD>";

            // Locals again, separate from the static identity fields.
            string currentIPs = string.Empty;
            string macAddress = string.Empty;
            string domainName = string.Empty;
            string machineName = string.Empty;
            string branezaId = string.Empty;
            string[] response = new string[2];

            string webServiceResult = string.Empty;
            string dbaPassword = string.Empty;
            string idbaPassword = string.Empty;
            string connectionString = string.Empty;

            try
            {
                currentIPs = Common.GetIPAddress(LOGFORGETDBAPASSWORD);
                macAddress = Common.GetMacAddress(LOGFORGETDBAPASSWORD);
                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                machineName = Environment.MachineName;
                Log.strLogLevel = string.IsNullOrEmpty(logLevel) ? "1" : logLevel;

                // A new helper per call; unlike the drug variant, no license path is set on it.
                objMTDSNCrypt = new MTDSNCrypt();

                // ims mode needs engine and database names and an empty commlinks; a null
                // applicationName throws on ToLower and returns -7.
                if (applicationName.ToLower() == "ims" && engineName != string.Empty && dbName != string.Empty && commlinks == string.Empty)
                {
                    if (Log.strLogLevel == "1")
                    {
                        Log.WriteLog("Engine Name: " + engineName, LOGFORGETDBAPASSWORD);
                        Log.WriteLog("Database Name: " + dbName, LOGFORGETDBAPASSWORD);
                    }

                    // Base connection used only to read the client id, with the same fixed account
                    // as the drug variant.
                    connectionString = @"DSN=IMS; ENG=" + engineName + ";DBN=" +
                        dbName + "; uid=" + username + "; pwd=" + password +
                        "; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=SharedMemory,TCPIP{};compress=No;";

                    branezaId = DB.ExecuteScalar(@"select * from DBA.v_get_client_id", connectionString, LOGFORGETDBAPASSWORD);
                    
                    if (Log.strLogLevel == "1")
                    {
                        Log.WriteLog("BranezaID is:" + branezaId, LOGFORGETDBAPASSWORD);
                    }
                    // A blank id returns a single -3 code, not the paired codes of the drug
                    // variant.
                    if (branezaId == string.Empty)
                    {
                        response[0] = "-3";
                        response[1] = "BranezaID is blank";
                        return response;
                    }

                    // The DBA and IDBA strings keep a literal {PASSWORD} placeholder; both go to
                    // GetConnectionUsernamePassword together with the base connection string and
                    // applicationPath.
                    string connectionStringForDBA = @"DSN=IMS; ENG=" + engineName + "; DBN=" + dbName +
                                                    " ; uid=dba; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=SharedMemory,TCPIP{};compress=No;";
                    
                    if (Log.strLogLevel == "1")
                    {
                        Log.WriteLog("Getting encrypted password", LOGFORGETDBAPASSWORD);
                    }

                    string connectionStringForIDBA = @"DSN=IMS; ENG=" + engineName + "; DBN=" + dbName +
                       " ; uid=idba; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=SharedMemory,TCPIP{};compress=No;";
                  
                    response = objMTDSNCrypt.GetConnectionUsernamePassword(connectionStringForDBA, branezaId, currentIPs,
                                                            macAddress, domainName, machineName, applicationName, applicationPath, connectionString, connectionStringForIDBA);

                    // A null or short array gives -5; otherwise element 0 must be numeric, or
                    // Convert.ToInt32 throws and the method returns -7.
                    if (response != null && response.Length >= 2)
                    {
                        if (Convert.ToInt32(response[0]) == 1)
                        {
                            // On code 1 the returned password is tagged with the dba account, so
                            // "abc" becomes "abc||dba"; other codes pass the message through
                            // unchanged.
                            idbaPassword = response[1] + "||dba";
                        }
                        else
                        {
                            idbaPassword = response[1];
                        }
                        response[1] = idbaPassword;
                        return response;
                    }
                    else
                    {
                        response[0] = "-5";
                        response[1] = "Invalid response.";
                        return response;
                    }
                }
                else if (applicationName.ToLower() == "portal" && engineName != string.Empty && commlinks != string.Empty)
                {
                    if (Log.strLogLevel == "1")
                    {
                        Log.WriteLog("Commlinks: " + commlinks, LOGFORGETDBAPASSWORD);
                    }

                    // The caller's commlinks replaces the SharedMemory,TCPIP default in all three
                    // connection strings of this branch.
                    connectionString = @"DSN=IMS; ENG=" + engineName + "; DBN=" + dbName + "; uid=" + username + "; pwd=" + password +
                                        "; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=" + commlinks + "; compress=No;";

                    branezaId = DB.ExecuteScalar(@"select * from DBA.v_get_client_id", connectionString, LOGFORGETDBAPASSWORD);

                    if (Log.strLogLevel == "1")
                    {
                        Log.WriteLog("BranezaID is:" + branezaId, LOGFORGETDBAPASSWORD);
                    }
                    if (branezaId == string.Empty)
                    {
                        response[0] = "-3";
                        response[1] = "BranezaID is blank";
                        return response;
                    }

                    string connectionStringForDBA = @"DSN=IMS; ENG=" + engineName + ";DBN=" + dbName +
                                                    " ; uid=dba; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=" + commlinks + ";compress=No;";

                    string connectionStringForIDBA = @"DSN=IMS; ENG=" + engineName + "; DBN=" + dbName + "; uid=idba; pwd={PASSWORD}; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=" + commlinks + ";compress=No;";
                    
                    response = objMTDSNCrypt.GetConnectionUsernamePassword(connectionStringForDBA, branezaId, currentIPs,
                                                            macAddress, domainName, machineName, applicationName, applicationPath, connectionString, connectionStringForIDBA);

                    if (response != null && response.Length >= 2)
                    {
                        if (Convert.ToInt32(response[0]) == 1)
                        {
                            idbaPassword = response[1] + "||dba";
                        }
                        else
                        {
                            idbaPassword = response[1];
                        }
                        response[1] = idbaPassword;
                        return response;
                    }
                    else
                    {
                        response[0] = "-5";
                        response[1] = "Invalid response.";
                        return response;
                    }
                }
                else
                {
                    // -6 covers any other application name or argument combination.
                    response[0] = "-6";
                    response[1] = "Invalid arguments";
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Exceptions give -7 with the message; the log entry is written only at level "1".
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in GetDBAPassword:" + ex.Message, LOGFORGETDBAPASSWORD);
                }
                response[0] = "-7";
                response[1] = ex.Message;
                return response;
            }
        }


        /// <summary>
        /// To insert into report for sale table
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int InsertReportForSale(string[] parameters)
        {
            // Expects exactly seven strings: client id, engine name, database name, employee id,
            // license type, license key and active flag. Returns 1 on success and -1 on a count
            // mismatch or any exception.
            try
            {
                if (parameters.Length == 7)
                {
                    string branezaID = parameters[0];
                    string engineName = parameters[1];
                    string dbName = parameters[2];
                    string isActive = parameters[6];
                    string empid = parameters[3];
                    string lictype = parameters[4];
                    string deskey = parameters[5];

                    // The idba password for this client comes from Common.GetIDBAPassword, is
                    // decrypted with Common.sKy and Common.sIV, stripped of NUL characters at
                    // either end and prefixed with idba_, so decrypted "abc\0\0" becomes
                    // "idba_abc". Every idba connection in this class is built the same way.
                    string encpass = Common.GetIDBAPassword(branezaID.Trim(), REPORTFORSALE);

                    encpass = Common.DecryptRJ256(Common.sKy, Common.sIV, encpass, REPORTFORSALE);

                    encpass = "idba_" + encpass.Trim(new char[] { '\0' });

                    // ValidateIDBAConnection takes the engine name first and the database name
                    // second.
                    string idbConnectionString = DB.ValidateIDBAConnection(engineName, dbName, encpass, branezaID, REPORTFORSALE);

                    // Values are embedded as quoted literals with single quotes doubled by
                    // EscapeSqlValue, so O'Neil is written as 'O''Neil'; a null value concatenates
                    // as the empty literal ''.
                    string insertReportForSaleTable = @"INSERT INTO idba.provider_licenses (empid,lic_type,lic_key,active) " +
                        "VALUES('" + EscapeSqlValue(empid) + "','" + EscapeSqlValue(lictype) + "','" + EscapeSqlValue(deskey) + "','" + EscapeSqlValue(isActive) + "');";

                    // The inner catch separates query failures from setup failures in the log;
                    // both paths return -1.
                    try
                    {
                        DB.ExecuteNonQuery(insertReportForSaleTable, idbConnectionString, REPORTFORSALE);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error while executing insert query: " + ex.Message, REPORTFORSALE);
                        return -1; //return error if any error generated when execute query.
                    }
                }

                else
                {
                    // A wrong parameter count is logged and returns -1 without opening any
                    // connection.
                    Log.WriteLog("Parameters count doesn't match.", REPORTFORSALE);
                    return -1;
                }

            }
            catch (Exception e)
            {
                Log.WriteLog("Error while executing insert query: " + e.Message, REPORTFORSALE);
                return -1; //return error if any error generated when execute query.
            }

            // Reached only when the statement ran without throwing; the affected row count is not
            // checked.
            return 1; //when No error generated.

        }
        /// <summary>
        /// To Update report for sale table
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int UpdateReportForSale(string[] parameters)
        {
            try
            {
                // Six strings in a different order from the insert: client id, engine, database,
                // license key, employee id and active flag.
                if (parameters.Length == 6)
                {
                    string branezaID = parameters[0];
                    string engineName = parameters[1];
                    string dbName = parameters[2];
                    string deskey = parameters[3];
                    string empid = parameters[4];
                    string isActive = parameters[5];

                    string encpass = Common.GetIDBAPassword(branezaID.Trim(), REPORTFORSALE);

                    encpass = Common.DecryptRJ256(Common.sKy, Common.sIV, encpass, REPORTFORSALE);

                    encpass = "idba_" + encpass.Trim(new char[] { '\0' });

                    string idbConnectionString = DB.ValidateIDBAConnection(engineName, dbName, encpass, branezaID, REPORTFORSALE);

                    // Updates every row with this employee id, whatever its license type.
                    string updateReportForSaleTable = "Update idba.provider_licenses Set idba.provider_licenses.lic_key = '" + EscapeSqlValue(deskey) + "', idba.provider_licenses.active = '" + EscapeSqlValue(isActive) + "' Where idba.provider_licenses.empid = '" + EscapeSqlValue(empid) + "';";

                    // The statement text is logged regardless of log level.
                    Log.WriteLog("Sql: " + updateReportForSaleTable, REPORTFORSALE);

                    try
                    {
                        DB.ExecuteNonQuery(updateReportForSaleTable, idbConnectionString, REPORTFORSALE);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error while executing update query: " + ex.Message, REPORTFORSALE);
                        return -1; //return error if any error generated when execute query.
                    }

                }

                else
                {
                    Log.WriteLog("Parameters count doesn't match.", REPORTFORSALE);
                    return -1;
                }

            }
            catch (Exception e)
            {
                Log.WriteLog("Error while executing update query: " + e.Message, REPORTFORSALE);
                return -1; //return error if any error generated when execute query.
            }

            return 1; //when No error generated.

        }
        /// <summary>
        /// To delete from report for sale table
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int DeleteReportForSale(string[] parameters)
        {
            try
            {
                // Five strings: client id, engine, database, employee id and license type.
                if (parameters.Length == 5)
                {
                    string branezaID = parameters[0];
                    string engineName = parameters[1];
                    string dbName = parameters[2];
                    string empid = parameters[3];
                    string lictype = parameters[4];

                    string encpass = Common.GetIDBAPassword(branezaID.Trim(), REPORTFORSALE);

                    encpass = Common.DecryptRJ256(Common.sKy, Common.sIV, encpass, REPORTFORSALE);

                    encpass = "idba_" + encpass.Trim(new char[] { '\0' });

                    string idbConnectionString = DB.ValidateIDBAConnection(engineName, dbName, encpass, branezaID, REPORTFORSALE);

                    // Deletes only rows matching both the employee id and the license type.
                    string deleteReportForSaleTable = "Delete From idba.provider_licenses where idba.provider_licenses.empid ='" + EscapeSqlValue(empid) + "' and idba.provider_licenses.lic_type='" + EscapeSqlValue(lictype) + "';";

                    try
                    {
                        DB.ExecuteNonQuery(deleteReportForSaleTable, idbConnectionString, REPORTFORSALE);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error while executing delete query: " + ex.Message, REPORTFORSALE);
                        return -1; //return error if any error generated when execute query.
                    }

                }

                else
                {
                    Log.WriteLog("Parameters count doesn't match.", REPORTFORSALE);
                    return -1;
                }

            }
            catch (Exception e)
            {
                Log.WriteLog("Error while executing delete query: " + e.Message, REPORTFORSALE);
                return -1; //return error if any error generated when execute query.
            }

            return 1; //when No error generated.

        }

        public bool ResizeImage(string imagePath)
        {
            // Pixels are not scaled: an image whose DPI is not 96 on both axes gets its resolution
            // metadata set to 96 and is saved back to the same path as JPEG, whatever its original
            // format. Returns false on any exception.
            Image img = null;
            try
            {
                Log.WriteLog("Image Path: " + imagePath, LOGFORRESIZEIMAGE);

                // Image.FromFile keeps the file locked until the image is disposed.
                img = Image.FromFile(imagePath);

                // Either axis differing triggers the rewrite, so 72x72 and 96x72 are both
                // rewritten, while 96x96 is left untouched.
                if (img.VerticalResolution != 96 | img.HorizontalResolution != 96)
                {
                    // Pixels are copied into a Bitmap so the source can be disposed, releasing the
                    // file lock before Save writes to the same path; img is nulled so the finally
                    // block skips it.
                    using (Bitmap bmp = new Bitmap(img))
                    {
                        img.Dispose();
                        img = null;
                        bmp.SetResolution(96, 96);
                        bmp.Save(imagePath, ImageFormat.Jpeg);
                    }
                }
                else
                {
                    img.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error in ResizeImage: " + ex.Message, LOGFORRESIZEIMAGE);
                return false;
            }
            finally
            {
                if (img != null)
                    img.Dispose();
            }

            // true also covers the unchanged 96x96 case.
            return true;
        }


        #region System Information related methods
        public string GetIPAddress()
        {
            // Returns all IPv4 addresses of this host joined by commas with no spaces, so
            // addresses a and b give "a,b". IPv6 entries are skipped, and any failure returns an
            // empty string.
            string strIPList = "";
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in hostEntry.AddressList)
                {
                    // AddressFamily.InterNetwork is IPv4; comparing the enum's name as text has
                    // the same effect.
                    if (Convert.ToString(ip.AddressFamily) == "InterNetwork")
                    {
                        if (strIPList.Length == 0)
                        {
                            strIPList = Convert.ToString(ip);
                        }
                        else
                        {
                            strIPList = strIPList + "," + Convert.ToString(ip);
                        }

                    }
                }
                return strIPList;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error getting ip address: " + ex.Message, LOGFORSYSTEMINFO);
                strIPList = "";
                return strIPList;
            }
        }

        public string GetMacAddress()
        {
            // Picks the first interface that is up, has no "Virtual" or "Pseudo" in its
            // description (case-sensitive) and has a non-empty hardware address.
            // PhysicalAddress.ToString gives twelve hex digits without separators, and loopback,
            // having an empty address, is passed over. Empty when none qualifies or on error.
            string strMacAddress = "";
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if ((nic.OperationalStatus == OperationalStatus.Up) && (!nic.Description.Contains("Virtual")) &&
                       (!nic.Description.Contains("Pseudo")))
                    {
                        if (nic.GetPhysicalAddress().ToString() != "")
                        {
                            strMacAddress = nic.GetPhysicalAddress().ToString();
                            // Stops at the first match, so the result depends on the order the OS
                            // lists its interfaces.
                            break;
                        }
                    }
                }
                return strMacAddress;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error getting mac address: " + ex.Message, LOGFORSYSTEMINFO);
                strMacAddress = "";
                return strMacAddress;
            }
        }

        public string GetMachineName()
        {
            // Environment.MachineName is the NetBIOS name; empty string if reading it throws.
            try
            {
                return Environment.MachineName;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error getting machine name: " + ex.Message, LOGFORSYSTEMINFO);
                return "";
            }
        }

        public string GetOSName()
        {
            // Reads Caption of the first Win32_OperatingSystem WMI object; empty on error or when
            // the query returns nothing.
            string winOSName = string.Empty;
            try
            {
                ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                foreach (ManagementObject objMO in objMOS.Get())
                {
                    winOSName = objMO["Caption"].ToString();
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error getting OS name: " + ex.Message, LOGFORSYSTEMINFO);
            }
            return winOSName;
        }

        public string GetDomainName()
        {
            // DNS domain of the host from IPGlobalProperties; empty for a machine without one or
            // on error.
            try
            {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error getting OS name: " + ex.Message, LOGFORSYSTEMINFO);
                return "";
            }
        }
        #endregion

        #endregion

        #region Private method
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; null is returned as
        /// null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Replaces the six known tags in a license message with dictionary values and trims the
        /// result. On any exception, such as a missing key or an unparseable date, the text
        /// replaced so far is returned.
        /// </summary>
        private string ReplaceTags(string message, Dictionary<string, string> moduleDictionary)
        {
            string result = message;

            try
            {
                List<string> tags = new List<string>() { "<DATE>", "<ACTUAL_COUNT>", "<PURCHASED_COUNT>",
                    "<GRACE_PERIOD>", "<BREACH_DATE>", "<LIC_NAME>" };

                if (!string.IsNullOrEmpty(result))
                {
                    for (int i = 0; i < tags.Count; i++)
                    {
                        // Presence is tested on an upper-cased copy, but String.Replace is
                        // case-sensitive, so only tags written in upper case get substituted.
                        if (result.ToUpper().Contains(tags[i]))
                        {
                            switch (tags[i].ToUpper())
                            {
                                case "<DATE>":
                                    // <DATE> is the cutoff: the breach date plus gr_period days,
                                    // or the breach date alone when gr_period is blank. The format
                                    // MMM dd,yyyy gives a three-letter month, two-digit day, a
                                    // comma with no space and a four-digit year.
                                    if (!string.IsNullOrEmpty(moduleDictionary["gr_period"]))
                                    {
                                        DateTime brDate = Convert.ToDateTime(moduleDictionary["br_date"])
                                            .AddDays(Convert.ToInt32(moduleDictionary["gr_period"]));
                                        result = result.Replace("<DATE>", string.Format("{0:MMM dd,yyyy}", brDate));
                                    }
                                    else
                                    {
                                        result = result.Replace("<DATE>", string.Format("{0:MMM dd,yyyy}", Convert.ToDateTime(moduleDictionary["br_date"])));
                                    }
                                    break;
                                // <ACTUAL_COUNT> takes v_act and <PURCHASED_COUNT> takes v_plc,
                                // both inserted as-is.
                                case "<ACTUAL_COUNT>":
                                    result = result.Replace("<ACTUAL_COUNT>", moduleDictionary["v_act"]);
                                    break;
                                case "<PURCHASED_COUNT>":
                                    result = result.Replace("<PURCHASED_COUNT>", moduleDictionary["v_plc"]);
                                    break;
                                case "<GRACE_PERIOD>":
                                    // A blank grace period is shown as 0.
                                    result = result.Replace("<GRACE_PERIOD>", (!string.IsNullOrEmpty(moduleDictionary["gr_period"]))
                                        ? moduleDictionary["gr_period"] : "0");
                                    break;
                                case "<BREACH_DATE>":
                                    // A blank breach date becomes an empty string instead of
                                    // throwing on conversion.
                                    result = result.Replace("<BREACH_DATE>", (!string.IsNullOrEmpty(moduleDictionary["br_date"]))
                                        ? string.Format("{0:MMM dd,yyyy}", Convert.ToDateTime(moduleDictionary["br_date"])) : "");
                                    break;
                                case "<LIC_NAME>":
                                    // <LIC_NAME> takes the name entry unchanged.
                                    result = result.Replace("<LIC_NAME>", moduleDictionary["name"]);
                                    break;
                            }
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in ReplaceTags: " + ex.Message, LOGFORCHECKL);
                }
            }

            // Surrounding whitespace is trimmed on every path, including after an exception.
            return result.Trim();
        }

        #region Common Functions
        /// <summary>
        /// Setup the basic information required for the utility
        /// </summary>
        /// <param name="logFor">logFor</param>
        private void SetupData(string logFor)
        {
            // Prepares shared state for a batch run: sets the web service address, determines OS
            // bitness, caches machine identity, locates the database install folder and rebuilds
            // dtDBList. All three batch entry points call it before their loops.
            Common.objIMS.Url = APPSMOSCOM;

            try
            {
                // If Is64BitOperatingSystem throws, the fallback reads PROCESSOR_ARCHITEW6432,
                // which Windows sets only for a 32-bit process on 64-bit Windows.
                bis64bit = Environment.Is64BitOperatingSystem;
            }
            catch
            {
                bis64bit = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
            }

            // These four fields are sent with every request of the batch loops that follow.
            localIpAddress = Common.GetIPAddress(logFor);
            macAddress = Common.GetMacAddress(logFor);
            machineName = System.Environment.MachineName;
            domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

            // The version 17 key is tried first; version 16 is read only when it is missing, so
            // with 17 installed sybase16Path keeps whatever value it already had (empty on first
            // use).
            RegistryKey key = null;
            if (!bis64bit)
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SYBASE1732BITPATH);
            }
            else
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SYBASE1764BITPATH);
            }

            if (key != null)
            {
                sybase17Path = Convert.ToString(key.GetValue(SYBASELOCATION));
                key.Close();
            }
            else
            {
                if (!bis64bit)
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SYBASE1632BITPATH);
                }
                else
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SYBASE1664BITPATH);
                }

                if (key != null)
                {
                    sybase16Path = Convert.ToString(key.GetValue(SYBASELOCATION));
                    key.Close();
                }
            }

            // Both bin folder names follow OS bitness, not process bitness.
            if (!bis64bit)
            {
                sybase17BinPath = sybase16BinPath = "Bin32";
            }
            else
            {
                sybase17BinPath = sybase16BinPath = "Bin64";
            }

            if (Log.strLogLevel == "1")
            {
                Log.WriteLog("Start RDS.", logFor);
            }
            // BindDoctorList runs last because it needs the install paths and bin folders set
            // above.
            BindDoctorList(logFor);
            if (Log.strLogLevel == "1")
            {
                Log.WriteLog("End RDS.", logFor);
            }
        }

        /// <summary>
        /// Returns Table of DB servers available on the system
        /// </summary>
        /// <param name="strLogFor">strLogFor</param>
        private static void BindDoctorList(string strLogFor)
        {
            // Rebuilds dtDBList from the Windows services. For each running service whose display
            // name contains "sql anywhere" but not "drug" (any case), it runs dbsvc -g on the
            // service group, redirects the output to ServerDetail.txt in the application folder
            // and lets GetServerDetails parse that file into one row. Errors are logged and leave
            // the table partly filled.
            try
            {

                string strFileName = string.Empty;
                int iOfficeCnt = 0;

                // A new table is assigned on each call, so rows never accumulate across calls.
                dtDBList = new DataTable("DBList");
                dtDBList.Columns.Add("ServiceName");
                dtDBList.Columns.Add("DBVersion");
                dtDBList.Columns.Add("EngineName");
                dtDBList.Columns.Add("DBName");

                ServiceController[] services = ServiceController.GetServices();

                strFileName = Common.strApplicationPath + "\\ServerDetail.txt";

                foreach (ServiceController service in services)
                {
                    if (service.DisplayName.ToLower().Contains("sql anywhere"))
                    {
                        if (!service.DisplayName.ToLower().Contains("drug"))
                        {
                            // ServiceControllerStatus.Running prints as "Running", which the
                            // lower-cased comparison matches.
                            if (Convert.ToString(service.Status).ToLower() == "running" ||
                                Convert.ToString(service.Status).ToLower() == "started")
                            {
                                // The service group name is the display name without its "SQL
                                // Anywhere - " prefix and quotes, so "SQL Anywhere - office" gives
                                // office.
                                string serviceGroupName = service.DisplayName.Replace("SQL Anywhere - ", "").Replace("\"", "");

                                // The version 17 dbsvc.exe is preferred and the version 16 one is
                                // used only when it is absent. cmd /C strips the outermost pair of
                                // quotes, so the extra pair keeps the quoted exe path and output
                                // path intact.
                                if (File.Exists(sybase17Path + "\\" + sybase17BinPath + "\\dbsvc.exe"))
                                {
                                    // Output is redirected with >, overwriting the same file for
                                    // each service.
                                    Common.StartProcess("cmd.exe",
                                                     "/C \"\"" + sybase17Path + "\\" + sybase17BinPath + "\\dbsvc\"" + " -g \"" + serviceGroupName + "\"" +
                                                     " > \"" + strFileName + "\"\"",
                                                     true, false, true, "", strLogFor);
                                }
                                else
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog(sybase17Path + "\\" + sybase17BinPath + "\\dbsvc.exe not exists.", strLogFor);
                                    }

                                    if (File.Exists(sybase16Path + "\\" + sybase16BinPath + "\\dbsvc.exe"))
                                    {
                                        Common.StartProcess("cmd.exe",
                                                        "/C \"\"" + sybase16Path + "\\" + sybase16BinPath + "\\dbsvc\"" + " -g \"" + serviceGroupName + "\"" +
                                                        " > \"" + strFileName + "\"\"",
                                                        true, false, true, "", strLogFor);
                                    }
                                    else
                                    {
                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog(sybase16Path + "\\" + sybase16BinPath + "\\dbsvc.exe not exists.", strLogFor);
                                        }
                                    }
                                }

                                // GetServerDetails adds no row when the file text is blank.
                                GetServerDetails(strFileName, iOfficeCnt, service, false);

                                iOfficeCnt++;
                            }
                        }
                    }
                }

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("SL Count:" + dtDBList.Rows.Count, strLogFor);
                }
                // Deleted once after the loop; every service reuses the same file.
                Common.DeleteFile(strFileName);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error in BDL:" + ex.Message, strLogFor);
                }
            }
        }

        /// <summary>
        /// Get all info regarding the servers and store in a table
        /// </summary>
        /// <param name="strFileName">path of output file</param>
        /// <param name="iofficeCnt">number or office</param>
        /// <param name="service">service file</param>
        /// <param name="bisAdaptiveServer">flag for adaptive server</param>
        private static void GetServerDetails(String strFileName, int iofficeCnt, ServiceController service, bool bisAdaptiveServer)
        {
            // Parses dbsvc -g output into one dtDBList row. It splits on the section labels, keeps
            // the last section, flattens whitespace, splits on "-n" and reads the engine name and
            // database file from the last piece. A last piece ` myeng "c:\data\office.db"` becomes
            // tokens myeng and c:\data\office.db, giving EngineName myeng and DBName office.
            int iLineCount;
            int iArLength = 0;
            int iEngineLength = 0;
            int iDbLength = 0;
            StringBuilder sbDBFileDetail = null;
            DataRow rowServer;
            string strTempData = "";
            string strFileData = Common.ReadFile(strFileName);
            string[] strArTempData;
            string[] strArLines;
            string[] strArDBFile;
            string[] sep = new string[]
		        {	
			        "Service command line options:",
			        "SQL Anywhere Service Utility",
			        "Display Name:",
                    "Service group:"
		        };
            string[] separatorDBFile = new string[] { "-n" };

            // Blank output means there is nothing to parse, so no row is added.
            if (strFileData.Trim() == "")
                return;

            // The final element after this split is the text following whichever label comes last
            // in the file.
            strArTempData = strFileData.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            iLineCount = strArTempData.Length;
            // Carriage returns, tabs and newlines become spaces so the command line reads as one
            // line.
            strTempData = strArTempData[iLineCount - 1].Replace("\r", " ").Replace("\t", " ").Replace("\n", " ");
            // The last piece after this split is the text following the final "-n".
            strArTempData = strTempData.Split(separatorDBFile, StringSplitOptions.RemoveEmptyEntries);
            iArLength = strArTempData.Length;
            // Quotes are removed so quoted paths split like plain tokens.
            strArTempData[iArLength - 1] = strArTempData[iArLength - 1].Replace("\"", "");

            separatorDBFile = new string[] { " " };
            strArDBFile = strArTempData[iArLength - 1].Split(separatorDBFile, StringSplitOptions.RemoveEmptyEntries);
            // The shown caller passes false, so text from an @ onward is dropped and the rest is
            // split on spaces.
            if (!bisAdaptiveServer)
            {
                separatorDBFile = new string[] { "@" };
                strArDBFile = strArTempData[iArLength - 1].Split(separatorDBFile, StringSplitOptions.RemoveEmptyEntries);
                separatorDBFile = new string[] { " " };
                strArDBFile = strArDBFile[0].Split(separatorDBFile, StringSplitOptions.RemoveEmptyEntries);
            }

            sbDBFileDetail = new StringBuilder();
            iDbLength = strArDBFile.Length;
            // Tokens after the first are rejoined with single spaces, so a file path containing
            // spaces survives; index 0 is the engine name.
            for (int intAppender = 1; intAppender < iDbLength; intAppender++)
            {
                if (strArDBFile[intAppender].Trim() != "")
                {
                    if (sbDBFileDetail.Length == 0)
                    {
                        sbDBFileDetail.Append(strArDBFile[intAppender].Replace("\"", ""));
                    }
                    else
                    {
                        sbDBFileDetail.Append(" " + strArDBFile[intAppender].Replace("\"", ""));
                    }
                }

            }

            rowServer = dtDBList.NewRow();
            // The ServiceName column gets the display name without its prefix, followed by ",
            // IMS".
            rowServer[0] = service.DisplayName.Replace("SQL Anywhere - ", "") + ", IMS";

            // With at least three "-n" pieces, the piece before the last decides the version:
            // dbsrv17 or dbeng17 gives the 17 label, anything else the 16 label. With fewer
            // pieces, only a display name containing "sql anywhere - " sets the 16 label;
            // otherwise the column stays empty.
            if (strArTempData.Length > 2)
            {
                string engine = strArTempData[iArLength - 2];
                if (engine.Contains("dbsrv17") || engine.Contains("dbeng17"))
                {
                    rowServer[1] = "Sybase17";
                }
                else if (engine.Contains("dbsrv16") || engine.Contains("dbeng16"))
                {
                    rowServer[1] = "Sybase16";
                }
                else
                {
                    rowServer[1] = "Sybase16";
                }
            }
            else
            {
                if (service.DisplayName.ToLower().Contains("sql anywhere - "))
                {
                    rowServer[1] = "Sybase16";
                }
            }

            // Column 2 (EngineName) gets the first token and column 3 (DBName) the database file
            // name without folder or extension.
            rowServer[2] = strArDBFile[0];

            rowServer[3] = Path.GetFileNameWithoutExtension(sbDBFileDetail.ToString());

            dtDBList.Rows.Add(rowServer);
        }

        /// <summary>
        /// find the database and perform the IMS specific functions
        /// </summary>
        private void StartDataProcess()
        {
            // Wraps ProcessData with start and end log lines and absorbs the exception ProcessData
            // rethrows, so nothing reaches GetQueriesAndData.
            try
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Start...", LOGFORGETDATAFROMCLS);
                }

                ProcessData();

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("End...", LOGFORGETDATAFROMCLS);
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error while Process: " + ex.Message, LOGFORGETDATAFROMCLS);
                }
            }
        }

        /// <summary>
        /// find the database and perform the IMS specific functions
        /// </summary>
        private void ProcessData()
        {
            // License loop. For each row of dtDBList it connects, skips databases checked in the
            // last 24 hours unless triggered by IMS, resolves the client id and idba password, and
            // fetches license definitions from <url>/config. It then runs each license's SELECT,
            // DETAIL and BREACH queries, evaluates breaches, stores them with DB.InsertIMSMaster
            // and posts the enriched response to <url>/save. A failure in one database is logged
            // and the loop moves to the next.
            try
            {
                string encPass = string.Empty;
                string idbaConnStr = string.Empty;
                string connectionStr = string.Empty;
                // Log cleanup runs before anything else; the 0 and 7 arguments are passed through
                // to the Log helper.
                Log.DeleteFrameworkLogFiles(0, LOGFORGETDATAFROMCLS);
                Log.DeleteLastLogFiles(7, LOGFORGETDATAFROMCLS); //deleting more than 7 days old log files

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("SL Count: " + dtDBList.Rows.Count.ToString(), LOGFORGETDATAFROMCLS);
                }

                string engineName = string.Empty;
                string dbName = string.Empty;
                bool bisLive = false;

                // Each database is handled inside its own try, so one failure does not stop the
                // others.
                foreach (DataRow row in dtDBList.Rows)
                {
                    try
                    {
                        // Per-row state is reset so values from the previous database cannot leak
                        // into this one.
                        encPass = "";
                        idbaConnStr = "";
                        clientId = "";
                        bisLive = false;

                        // engineName takes column 3 (DBName) and dbName column 2 (EngineName); the
                        // DB calls below receive dbName first, matching the engine-first order of
                        // the report-for-sale methods. The db_service value sent to the server is
                        // therefore the EngineName column.
                        engineName = row[3].ToString();
                        dbName = row[2].ToString();

                        connectionStr = DB.ValidateDBConnection(dbName, engineName, LOGFORGETDATAFROMCLS);

                        // An empty string from ValidateDBConnection means no connection, and the
                        // database is skipped without a log entry.
                        if (connectionStr != "")
                        {
                            #region Priority check 
                            // Any exception in this block is swallowed, so a missing or unreadable
                            // check date never blocks processing.
                            try
                            {
                                // Callers other than IMS skip a database whose last check is less
                                // than 24 hours old, so 5.5 hours skips and 30 hours proceeds; an
                                // empty check date always proceeds.
                                if (triggerName.Trim().ToUpper() != "IMS")
                                {
                                    string strCheckDate = DB.GetLastCheckDate(connectionStr, LOGFORGETDATAFROMCLS);
                                    if (!string.IsNullOrEmpty(strCheckDate))
                                    {
                                        DateTime dtCheckedDate = Convert.ToDateTime(strCheckDate);

                                        double hours = DateTime.Now.Subtract(dtCheckedDate).TotalHours;

                                        if (hours < 24)
                                        {
                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Done before " + hours, LOGFORGETDATAFROMCLS);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Call from IMS, skipping date check", LOGFORGETDATAFROMCLS);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                //If error occurred due to ims module check not present then continue with normal flow, no need to throw the error
                            }
                            #endregion

                            string strLive = DB.GetIsLiveStatusDatabaseInformation(connectionStr, LOGFORGETDATAFROMCLS);
                            // A blank live status means false; text other than true or false
                            // throws and skips the database.
                            bisLive = !string.IsNullOrEmpty(strLive) ? Convert.ToBoolean(strLive) : false;
                            if (Log.strLogLevel == "1")
                            {
                                Log.WriteLog("Is Live Service: " + bisLive.ToString(), LOGFORGETDATAFROMCLS);
                            }

                            // The value of system parameter 44 is used as the client id; an empty
                            // one skips the database.
                            clientId = DB.GetSystemParameter("44", connectionStr, LOGFORGETDATAFROMCLS);
                            if (Log.strLogLevel == "1")
                            {
                                Log.WriteLog("Client ID: " + clientId, LOGFORGETDATAFROMCLS);
                            }
                            if (string.IsNullOrEmpty(clientId))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Client ID is missing", LOGFORGETDATAFROMCLS);
                                }
                                continue;
                            }

                            // The encrypted idba password is read from the database first; only
                            // when it is absent is it fetched by client id and stored back with
                            // Insert23Param, so later runs read it locally.
                            encPass = DB.GetIdbaPass(connectionStr, LOGFORGETDATAFROMCLS);
                            if (string.IsNullOrEmpty(encPass))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Start getting PFM: " + clientId, LOGFORGETDATAFROMCLS);
                                }
                                encPass = Common.GetIDBAPassword(clientId, LOGFORGETDATAFROMCLS);
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("End getting PFM: " + clientId, LOGFORGETDATAFROMCLS);
                                }
                                DB.Insert23Param(encPass, connectionStr, LOGFORGETDATAFROMCLS);
                            }

                            // Decryption with Common.sKy and Common.sIV, NUL trimming and the
                            // idba_ prefix follow the same steps as the report-for-sale methods.
                            encPass = Common.DecryptRJ256(Common.sKy, Common.sIV, encPass, LOGFORGETDATAFROMCLS);

                            encPass = "idba_" + encPass.Trim(new char[] { '\0' });

                            idbaConnStr = DB.ValidateIDBAConnection(dbName, engineName, encPass, clientId, LOGFORGETDATAFROMCLS);

                            // An empty idba connection string skips all server work for this
                            // database and logs that the idba user could not connect.
                            if (!string.IsNullOrEmpty(idbaConnStr))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("iDBA validated.", LOGFORGETDATAFROMCLS);
                                }

                                // Table setup runs on every pass, before any insert into the
                                // master table below.
                                DB.CreateIMSMaster(idbaConnStr, LOGFORGETDATAFROMCLS);
                                DB.AddImsDateInDatabaseInformation(idbaConnStr, LOGFORGETDATAFROMCLS);
                                DB.AddNewColumnsIMSMaster(idbaConnStr, LOGFORGETDATAFROMCLS);

                                // The 18-digit timestamp runs from the year down to
                                // ten-thousandths of a second; it is both sent as timestamp and
                                // hashed into the token, so both must use this one value.
                                string currentTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                                string token = string.Empty;

                                using (MD5 md5Hash = MD5.Create())
                                {
                                    // The token is the MD5 of MAC + client id + timestamp +
                                    // product name + dbName concatenated with no separators, and
                                    // is sent as the Authorization header on both the /config and
                                    // /save calls.
                                    token = Common.GetMd5Hash(md5Hash, macAddress + clientId + currentTimeStamp + PRODUCTNAME + dbName, LOGFORGETDATAFROMCLS);
                                }

                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Token generated.", LOGFORGETDATAFROMCLS);
                                }

                                string ResponseString = string.Empty;
                                try
                                {
                                    // WebClient.UploadValues sends the form fields as
                                    // application/x-www-form-urlencoded.
                                    using (WebClient webClient = new WebClient())
                                    {
                                        NameValueCollection head = new NameValueCollection();
                                        head["Authorization"] = token;
                                        webClient.Headers.Add(head);

                                        NameValueCollection reqparm = new NameValueCollection();
                                        reqparm["client_id"] = clientId;
                                        reqparm["product_name"] = PRODUCTNAME;
                                        reqparm["db_service"] = dbName;
                                        reqparm["mac_id"] = macAddress;
                                        reqparm["local_ip"] = localIpAddress;
                                        reqparm["timestamp"] = currentTimeStamp;
                                        reqparm["proxy_name"] = proxyName;
                                        reqparm["trigger_source"] = triggerName;
                                        reqparm["trigger_install_datetime"] = triggerInstallDate;
                                        reqparm["machine_name"] = machineName;
                                        reqparm["domain_name"] = domainName;

                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Making Post Call: ", LOGFORGETDATAFROMCLS);
                                        }
                                        byte[] responsebytes = webClient.UploadValues(urlToCall + "/config", "POST", reqparm);

                                        // The response bytes are decoded with the system default
                                        // code page.
                                        ResponseString = Encoding.Default.GetString(responsebytes);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORGETDATAFROMCLS);
                                    }
                                }

                                // A transport failure leaves ResponseString empty; the "error"
                                // substring check only logs, and parsing still proceeds.
                                if (!string.IsNullOrEmpty(ResponseString) && ResponseString.Contains("error"))
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in ResponseString: " + ResponseString, LOGFORGETDATAFROMCLS);
                                    }
                                }

                                // JObject.Parse throws on an empty or non-object response, which
                                // ends this database's work in the per-row catch.
                                JObject jsonObject = JObject.Parse(ResponseString);
                                string success = Convert.ToString(jsonObject.GetValue("success"));
                                // success is compared as text, so a JSON true (printed "True") and
                                // the string "true" both pass.
                                if (success.ToUpper() == "TRUE")
                                {
                                    #region Process response
                                    // dataObject is the live node inside jsonObject, so fields
                                    // added to it and to its license objects below end up in the
                                    // /save body.
                                    JObject dataObject = (JObject)jsonObject["data"];

                                    string transactionId = Convert.ToString(dataObject.GetValue("transaction_id"));
                                    string exception = Convert.ToString((dataObject.GetValue("exception")));
                                    string exceptionCode = Convert.ToString(dataObject.GetValue("exception_code"));

                                    // A missing enable_license_refresh converts from null to false
                                    // and is stored as N at the end.
                                    bool bEnableLicenseRefresh = Convert.ToBoolean(dataObject.GetValue("enable_license_refresh"));

                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("TransactionId: " + transactionId, LOGFORGETDATAFROMCLS);
                                    }

                                    // Each license is processed in its own try; a failure skips
                                    // only that license, which keeps any fields already added to
                                    // it.
                                    JArray jsonArray = (JArray)dataObject["licenses"];
                                    for (int i = 0; i < jsonArray.Count; i++)
                                    {
                                        try
                                        {
                                            JObject queryObject = (JObject)jsonArray[i];

                                            //module id
                                            string moduleId = Convert.ToString(queryObject.GetValue("id"));
                                            string name = Convert.ToString(queryObject.GetValue("name"));
                                            string description = Convert.ToString((queryObject.GetValue("description")));
                                            string model = Convert.ToString(queryObject.GetValue("model"));
                                            string gracePeriod = Convert.ToString(queryObject.GetValue("grace_period"));
                                            string controlFlag = Convert.ToString(queryObject.GetValue("control_flag"));
                                            string exceptionString = Convert.ToString(queryObject.GetValue("exception"));
                                            string exceptionCodeString = Convert.ToString(queryObject.GetValue("exception_code"));
                                            string strIsActive = Convert.ToString(queryObject.GetValue("is_active"));
                                            // bisActive is true only when compare is exactly "1";
                                            // it gates both the breach evaluation and the local
                                            // insert.
                                            bool bisActive = (Convert.ToString(queryObject.GetValue("compare")).ToUpper() == "1") ? true : false;
                                            string strCode = Convert.ToString(queryObject.GetValue("code"));
                                            string strWarningMessage = Convert.ToString(queryObject.GetValue("warning_message"));
                                            string strErrorMessage = Convert.ToString(queryObject.GetValue("error_message"));

                                            #region Arrange Attributes, allowance, purchased, last_actual
                                            // Attribute names are joined with commas, so ["COUNT"]
                                            // gives COUNT; the joined text later becomes the key
                                            // of the actual object.
                                            string attributes = string.Empty;
                                            JArray jsonAttributeArray = (JArray)queryObject["attributes"];
                                            for (int j = 0; j < jsonAttributeArray.Count; j++)
                                            {
                                                attributes = attributes + Convert.ToString(jsonAttributeArray[j]) + ",";
                                            }
                                            if (!string.IsNullOrEmpty(attributes))
                                            {
                                                attributes = attributes.TrimEnd(new char[] { ',' });
                                            }

                                            // Allowance values are collected in attribute order,
                                            // so index j of splitalvalues matches attribute j.
                                            // TrimEnd removes every trailing comma, so trailing
                                            // empty values vanish: values 10 and empty give "10,,"
                                            // then "10", a one-element array.
                                            string alvalues = string.Empty;
                                            string[] splitalvalues = new string[jsonAttributeArray.Count];
                                            // A missing or empty allowance falls back to an empty
                                            // object, whose lookups convert to empty strings.
                                            JObject jsonallowance = new JObject();
                                            if (queryObject["allowance"] != null &&
                                                !string.IsNullOrEmpty(queryObject["allowance"].ToString()))
                                            {
                                                jsonallowance = (JObject)queryObject["allowance"];
                                            }
                                            for (int j = 0; j < jsonAttributeArray.Count; j++)
                                            {
                                                alvalues = alvalues + Convert.ToString(jsonallowance.GetValue(jsonAttributeArray[j].ToString())) + ",";
                                            }
                                            if (!string.IsNullOrEmpty(alvalues))
                                            {
                                                alvalues = alvalues.TrimEnd(new char[] { ',' });
                                                splitalvalues = alvalues.Split(new char[] { ',' });
                                            }

                                            // Purchased values follow the same collection,
                                            // trimming and indexing rules as allowance.
                                            string pvalues = string.Empty;
                                            string[] splitpvalues = new string[jsonAttributeArray.Count];
                                            JObject jsonpurchased = new JObject();
                                            if (queryObject["purchased"] != null &&
                                                !string.IsNullOrEmpty(queryObject["purchased"].ToString()))
                                            {
                                                jsonpurchased = (JObject)queryObject["purchased"];
                                            }
                                            for (int j = 0; j < jsonAttributeArray.Count; j++)
                                            {
                                                pvalues = pvalues + Convert.ToString(jsonpurchased.GetValue(jsonAttributeArray[j].ToString())) + ",";
                                            }
                                            if (!string.IsNullOrEmpty(pvalues))
                                            {
                                                pvalues = pvalues.TrimEnd(new char[] { ',' });
                                                splitpvalues = pvalues.Split(new char[] { ',' });
                                            }

                                            // Last-actual values are joined the same way, without
                                            // trimming.
                                            string lavalues = string.Empty;
                                            JObject jsonlastactual = new JObject();
                                            if (queryObject["last_actual"] != null &&
                                                !string.IsNullOrEmpty(queryObject["last_actual"].ToString()))
                                            {
                                                jsonlastactual = (JObject)queryObject["last_actual"];
                                            }
                                            for (int j = 0; j < jsonAttributeArray.Count; j++)
                                            {
                                                lavalues = lavalues + Convert.ToString(jsonlastactual.GetValue(jsonAttributeArray[j].ToString())) + ",";
                                            }
                                            #endregion Arrange Attributes, allowance, purchased, last_actual

                                            #region Arrange Queries
                                            // queries may hold SELECT, DETAIL and BREACH objects,
                                            // each with an id and a query; a missing or empty one
                                            // leaves a detached empty JObject and empty query
                                            // text.
                                            JObject jsonQueryObject = (JObject)queryObject["queries"];
                                            JObject jsonSelectObject = new JObject();
                                            string selectQueryId = string.Empty;
                                            string selectQueryText = string.Empty;

                                            if (jsonQueryObject["SELECT"] != null && !string.IsNullOrEmpty(jsonQueryObject["SELECT"].ToString()))
                                            {
                                                // The cast keeps a reference to the node inside the
                                                // response, so the result added to it later travels
                                                // to /save.
                                                jsonSelectObject = (JObject)jsonQueryObject["SELECT"];
                                                selectQueryId = Convert.ToString(jsonSelectObject.GetValue("id"));
                                                selectQueryText = Convert.ToString(jsonSelectObject.GetValue("query"));
                                            }

                                            JObject jsonDetailObject = new JObject();
                                            string detailQueryId = string.Empty;
                                            string detailQueryText = string.Empty;

                                            if (jsonQueryObject["DETAIL"] != null && !string.IsNullOrEmpty(jsonQueryObject["DETAIL"].ToString()))
                                            {
                                                jsonDetailObject = (JObject)jsonQueryObject["DETAIL"];
                                                detailQueryId = Convert.ToString(jsonDetailObject.GetValue("id"));
                                                detailQueryText = Convert.ToString(jsonDetailObject.GetValue("query"));
                                            }

                                            JObject jsonBreachObject = new JObject();
                                            string breachQueryId = string.Empty;
                                            string breachQueryText = string.Empty;

                                            if (jsonQueryObject["BREACH"] != null && !string.IsNullOrEmpty(jsonQueryObject["BREACH"].ToString()))
                                            {
                                                jsonBreachObject = (JObject)jsonQueryObject["BREACH"];
                                                breachQueryId = Convert.ToString(jsonBreachObject.GetValue("id"));
                                                breachQueryText = Convert.ToString(jsonBreachObject.GetValue("query"));
                                            }
                                            #endregion Arrange Queries

                                            string approxBreachDate = string.Empty;
                                            string breachStatus = string.Empty;

                                            // last_breach_status lands in approxBreachDate and
                                            // last_breach_date in breachStatus; breachStatus is
                                            // what later supplies breachDate.
                                            if (queryObject["last_breach_status"] != null && !string.IsNullOrEmpty(queryObject["last_breach_status"].ToString()))
                                            {
                                                approxBreachDate = Convert.ToString(queryObject.GetValue("last_breach_status"));
                                            }

                                            if (queryObject["last_breach_date"] != null && !string.IsNullOrEmpty(queryObject["last_breach_date"].ToString()))
                                            {
                                                breachStatus = Convert.ToString(queryObject.GetValue("last_breach_date"));
                                            }

                                            #region Run DML Queries

                                            // All three queries run on the base connection, not
                                            // the idba one.
                                            DataTable selectDataTable = DB.GetTable(selectQueryText, connectionStr, LOGFORGETDATAFROMCLS);
                                            DataTable detailDataTable = DB.GetTable(detailQueryText, connectionStr, LOGFORGETDATAFROMCLS);
                                            DataTable breachDataTable = DB.GetTable(breachQueryText, connectionStr, LOGFORGETDATAFROMCLS);

                                            #endregion Run DML Queries

                                            #region Process Get Info DML
                                            // Each table is serialized to an indented JSON array
                                            // string and later stored as a string-valued result,
                                            // not as nested JSON.
                                            string jsonSelect = JsonConvert.SerializeObject(selectDataTable, Formatting.Indented).Trim();
                                            string jsonDetail = JsonConvert.SerializeObject(detailDataTable, Formatting.Indented).Trim();
                                            string jsonBreach = JsonConvert.SerializeObject(breachDataTable, Formatting.Indented).Trim();

                                            bool breachStatusBoolean = false;
                                            // dynamic, so the same variable can hold the raw text
                                            // and later an int, a DateTime or a bool after the
                                            // conversions below.
                                            dynamic breachCountAct = string.Empty;
                                            string breachDate = string.Empty;

                                            if (selectDataTable != null && selectDataTable.Rows.Count > 0)
                                            {
                                                // Only the first column of the first SELECT row is
                                                // compared; no rows leaves it empty and skips the
                                                // evaluation.
                                                breachCountAct = Convert.ToString(selectDataTable.Rows[0][0]);
                                            }

                                            // Evaluation needs an active license, a data-level
                                            // exception of 0 and a non-empty actual value; a
                                            // non-numeric exception throws here and skips the
                                            // license.
                                            if (bisActive && (Convert.ToInt32(exception) == 0) && !string.IsNullOrEmpty(breachCountAct))
                                            {
                                                // Every attribute converts and compares the same
                                                // breachCountAct, so after a COUNT conversion a
                                                // later DATE attribute receives the int. The loop
                                                // stops at the first breach.
                                                for (int j = 0; j < jsonAttributeArray.Count; j++)
                                                {
                                                    string tempAttribute = Convert.ToString((jsonAttributeArray[j]));
                                                    switch (tempAttribute.ToUpper())
                                                    {
                                                        // With exceptionString above 0, a breach needs a
                                                        // non-empty allowance and an actual value above both
                                                        // allowance and purchased; otherwise above purchased
                                                        // alone suffices. Actual 12 with allowance 10 and
                                                        // purchased 11 breaches; actual 11 does not, since
                                                        // 11 is not above 11. An empty limit counts as 0.
                                                        case "COUNT":
                                                            try
                                                            {
                                                                breachCountAct = Convert.ToInt32(breachCountAct);

                                                                //For positive check
                                                                if (Convert.ToInt32(exceptionString) > 0)
                                                                {
                                                                    if (!string.IsNullOrEmpty(splitalvalues[j]))
                                                                    {
                                                                        if (Convert.ToInt32(breachCountAct) >
                                                                                Convert.ToInt32(splitalvalues[j] == "" ? "0" : splitalvalues[j]))
                                                                        {
                                                                            if (Convert.ToInt32(breachCountAct) >
                                                                                Convert.ToInt32
                                                                                    (splitpvalues[j] == "" ? "0" : splitpvalues[j]))
                                                                            {
                                                                                breachStatusBoolean = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // For negative check
                                                                    if (Convert.ToInt32(breachCountAct) >
                                                                        Convert.ToInt32
                                                                            (splitpvalues[j] == "" ? "0" : splitpvalues[j]))
                                                                    {
                                                                        breachStatusBoolean = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                if (Log.strLogLevel == "1") 
                                                                {
                                                                    Log.WriteLog("Error in compare (C) : " + e.Message, LOGFORGETDATAFROMCLS);
                                                                }
                                                            }
                                                            break;

                                                        // Same rule for dates, with an empty limit read as
                                                        // DateTime.MinValue, so any actual date exceeds it.
                                                        case "DATE":
                                                            try
                                                            {
                                                                breachCountAct = Convert.ToDateTime(breachCountAct);

                                                                if (Convert.ToInt32(exceptionString) > 0)
                                                                {
                                                                    if (Convert.ToInt32(exceptionString) > 0)
                                                                    {
                                                                        if (Convert.ToDateTime(breachCountAct) >
                                                                        Convert.ToDateTime(splitalvalues[j] == "" ? Convert.ToString(DateTime.MinValue) : splitalvalues[j]))
                                                                        {
                                                                            if (Convert.ToDateTime(breachCountAct) >
                                                                                Convert.ToDateTime
                                                                                (splitpvalues[j] == "" ? Convert.ToString(DateTime.MinValue) : splitpvalues[j]))
                                                                            {
                                                                                breachStatusBoolean = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // For negative check
                                                                    if (Convert.ToDateTime(breachCountAct) >
                                                                        Convert.ToDateTime
                                                                            (splitpvalues[j] == "" ? Convert.ToString(DateTime.MinValue) : splitpvalues[j]))
                                                                    {
                                                                        breachStatusBoolean = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                if (Log.strLogLevel == "1")
                                                                {
                                                                    Log.WriteLog("Error in compare (D) : " + e.Message, LOGFORGETDATAFROMCLS);
                                                                }
                                                            }
                                                            break;

                                                        // The actual text becomes true when it is Y, YES,
                                                        // TRUE or 1 in any case, and false otherwise, before
                                                        // the comparisons below.
                                                        case "BOOLEAN":
                                                            try
                                                            {
                                                                breachCountAct = Convert.ToString(breachCountAct);

                                                                List<string> breachedStrings = new List<string>() { "Y", "YES", "TRUE", "1" };

                                                                breachCountAct = breachedStrings.Contains(Convert.ToString(breachCountAct.ToUpper()));

                                                                if (Convert.ToInt32(exceptionString) > 0)
                                                                {
                                                                    if (!(breachCountAct != splitalvalues[j].ToUpper() == "0"))
                                                                    {
                                                                        if (!(breachCountAct != splitpvalues[j].ToUpper() == "0"))
                                                                        {
                                                                            breachStatusBoolean = true;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (!(breachCountAct != splitpvalues[j].ToUpper() == "0"))
                                                                    {
                                                                        breachStatusBoolean = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                if (Log.strLogLevel == "1")
                                                                {
                                                                    Log.WriteLog("Error in compare (B) : " + e.Message, LOGFORGETDATAFROMCLS);
                                                                }
                                                            }

                                                            break;

                                                        // FREQUENCY attributes are not compared and never
                                                        // set a breach.
                                                        case "FREQUENCY":
                                                            break;

                                                        // The comparison is trimmed and case-insensitive.
                                                        // With exceptionString above 0 and an allowance set,
                                                        // a breach is a mismatch with both allowance and
                                                        // purchased; otherwise a mismatch with purchased.
                                                        // Actual "pro" against purchased "PRO " matches, so
                                                        // there is no breach.
                                                        case "STRING":
                                                            try
                                                            {
                                                                string breachCountString = Convert.ToString(breachCountAct);

                                                                if (Convert.ToInt32(exceptionString) > 0)
                                                                {
                                                                    // check for positive breach
                                                                    if (!string.IsNullOrEmpty(splitalvalues[j]))
                                                                    {
                                                                        if (breachCountString.Trim().ToUpper() != Convert.ToString(splitalvalues[j]).Trim().ToUpper())
                                                                        {
                                                                            if (breachCountString.Trim().ToUpper() != Convert.ToString(splitpvalues[j]).Trim().ToUpper())
                                                                            {
                                                                                breachStatusBoolean = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // check for negative breach, true when 2 string does't match
                                                                    if (breachCountString.Trim().ToUpper() != Convert.ToString(splitpvalues[j]).Trim().ToUpper())
                                                                    {
                                                                        breachStatusBoolean = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                if (Log.strLogLevel == "1")
                                                                {
                                                                    Log.WriteLog("Error in compare (S) : " + e.Message, LOGFORGETDATAFROMCLS);
                                                                }
                                                            }
                                                            break;

                                                        // An unknown attribute type clears the actual value,
                                                        // which is then stored as empty text.
                                                        default:
                                                            breachCountAct = null;
                                                            break;
                                                    }

                                                    if (breachStatusBoolean)
                                                    {
                                                        break;
                                                    }
                                                }

                                                // A breach takes the server's last_breach_date when
                                                // given, otherwise the current local time as
                                                // yyyy-MM-dd HH:mm:ss.
                                                if (breachStatusBoolean)
                                                {
                                                    if (string.IsNullOrEmpty(breachStatus))
                                                    {
                                                        breachDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                                    }
                                                    else
                                                    {
                                                        breachDate = breachStatus;
                                                    }
                                                }
                                            }

                                            #endregion

                                            // JObject.Add throws when the property already exists,
                                            // so a response that already carries result,
                                            // breach_date, breach_status or actual on these
                                            // objects fails this license.
                                            jsonSelectObject.Add("result", jsonSelect);
                                            jsonDetailObject.Add("result", jsonDetail);
                                            jsonBreachObject.Add("result", jsonBreach);

                                            // actual maps the joined attribute names to the
                                            // compared value, for example {"COUNT": 12}.
                                            JObject breachCountAtc = new JObject();
                                            breachCountAtc.Add(attributes, breachCountAct);
                                            queryObject.Add("breach_date", breachDate);
                                            queryObject.Add("breach_status", breachStatusBoolean);
                                            queryObject.Add("actual", breachCountAtc);

                                            #region Insert in table

                                            // Only licenses with compare "1" are written locally;
                                            // every license still goes to /save.
                                            if (bisActive)
                                            {
                                                // When the data-level exception is above 0 it is
                                                // stored in place of the license's own value, and
                                                // allowance values are stored empty. pvalues and the
                                                // actual value are stored as text, and the breach as
                                                // Y or N.
                                                DB.InsertIMSMaster(moduleId, name, model, attributes,
                                                        (Convert.ToInt16(exception) > 0) ? exception : exceptionString,
                                                        (Convert.ToInt16(exception) > 0) ? string.Empty : alvalues,
                                                        pvalues, Convert.ToString(breachCountAct),
                                                        breachStatusBoolean ? "Y" : "N",
                                                        breachDate, gracePeriod, controlFlag, strIsActive, strCode,
                                                        strWarningMessage, strErrorMessage, idbaConnStr, LOGFORGETDATAFROMCLS);
                                            }

                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Error: " + ex.Message, LOGFORGETDATAFROMCLS);
                                            }
                                        }
                                    }

                                    // Context fields are added after the license loop; a response
                                    // whose data already has any of these names throws here and
                                    // skips /save and the updates for this database.
                                    dataObject.Add("client_id", clientId);
                                    dataObject.Add("product_name", PRODUCTNAME);
                                    dataObject.Add("db_service", dbName);
                                    dataObject.Add("is_live", bisLive);
                                    dataObject.Add("mac_id", macAddress);
                                    dataObject.Add("local_ip", localIpAddress);
                                    dataObject.Add("timestamp", currentTimeStamp);
                                    dataObject.Add("proxy_name", proxyName);
                                    dataObject.Add("trigger_source", triggerName);
                                    dataObject.Add("trigger_install_datetime", triggerInstallDate);
                                    dataObject.Add("machine_name", machineName);
                                    dataObject.Add("domain_name", domainName);

                                    // The whole data node, now carrying per-license results,
                                    // becomes the /save body.
                                    string urlEncodedAfterJson = JsonConvert.SerializeObject(dataObject, Formatting.Indented);

                                    // A failure posting to /save is logged and processing
                                    // continues with the updates below.
                                    try
                                    {
                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Making Post Call ", LOGFORGETDATAFROMCLS);
                                        }
                                        using (WebClient webClient = new WebClient())
                                        {
                                            NameValueCollection head = new NameValueCollection();
                                            head["Authorization"] = token;
                                            head["Content-Type"] = "application/json";
                                            webClient.Headers.Add(head);

                                            // ASCII encoding turns any non-ASCII character in the
                                            // JSON into '?'.
                                            Byte[] arrBytesWithSignature = System.Text.Encoding.ASCII.GetBytes(urlEncodedAfterJson);
                                            byte[] responsebytes = webClient.UploadData(urlToCall + "/save", "POST", arrBytesWithSignature);

                                            ResponseString = Encoding.Default.GetString(responsebytes);
                                        }

                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Post Call Done ", LOGFORGETDATAFROMCLS);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORGETDATAFROMCLS);
                                        }
                                    }

                                    #region Update IMS Master
                                    // The master date and the license-refresh flag are updated
                                    // even when /save failed.
                                    DB.UpdateImsMasterDate(idbaConnStr, LOGFORGETDATAFROMCLS);
                                    #endregion

                                    string strEnableLicenseRefresh = bEnableLicenseRefresh ? "Y" : "N";
                                    // Written through the base connection, not the idba one.
                                    DB.UpdateEnableLicenseParameter(connectionStr, strEnableLicenseRefresh, LOGFORGETDATAFROMCLS);

                                    #endregion
                                }
                                else
                                {
                                    // On a failed success flag the Errors object is read only with
                                    // logging on; if it is missing, the null result throws into
                                    // the per-row catch.
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in post response.", LOGFORGETDATAFROMCLS);
                                        JObject jsonError = (JObject)jsonObject["Errors"];
                                        string ErrorCode = Convert.ToString(jsonError.GetValue("ErrorCode"));
                                        string ErrorString = Convert.ToString(jsonError.GetValue("ErrorString"));

                                        Log.WriteLog("ErrorCode: " + ErrorCode + "ErrorString: " + ErrorString, LOGFORGETDATAFROMCLS);
                                    }
                                }
                            }
                            else
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Not able to connect to idba user.", LOGFORGETDATAFROMCLS);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Log.strLogLevel == "1")
                        {
                            Log.WriteLog("Error for: " + dbName + ex.Message, LOGFORGETDATAFROMCLS);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error from processupdate: " + ex.Message, LOGFORGETDATAFROMCLS);
                }
                // Reached only for failures outside the per-row try, such as log cleanup or a null
                // dtDBList; rethrown to StartDataProcess.
                throw ex;
            }
        }
        #endregion

        #region DB Module Executions
        private void ProcessDbChangeExecution()
        {
            // Schema-change loop. For each database it validates an idba connection, grants DBA
            // rights through objMTDSNCrypt and asks the service for pending SQL with COMMAND
            // GET_DB_CHANGES. It then runs each statement not yet recorded in the header table,
            // records successes and posts an ACK_DB_CHANGES acknowledgement. Rights are revoked
            // after the work, on the missing-client-id path and in the per-row catch.
            try
            {
                string encPass = string.Empty;
                string idbaConnStr = string.Empty;
                string connectionStr = string.Empty;

                // Created once per run and used for both GrantDBA and RevokeDBA.
                objMTDSNCrypt = new MTDSNCrypt();

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("SL Count: " + dtDBList.Rows.Count.ToString(), LOGFORDBCHANGE);
                }

                string engineName = string.Empty;
                string dbName = string.Empty;
                string buildDate = string.Empty;
                bool bisLive = false;
                foreach (DataRow row in dtDBList.Rows)
                {
                    try
                    {
                        clientId = "";
                        buildDate = "";
                        bisLive = false;

                        engineName = row[3].ToString();
                        dbName = row[2].ToString();

                        // Same column-to-variable mapping as ProcessData: dbName holds the
                        // EngineName column and is passed first.
                        connectionStr = DB.ValidateDBConnection(dbName, engineName, LOGFORDBCHANGE);

                        // No 24-hour check here; every database in the table is processed on each
                        // call.
                        if (connectionStr != "")
                        {
                            // The client id is read here to fetch the password and read again
                            // after the grant; an empty id is tolerated until that second read.
                            clientId = DB.GetSystemParameter("44", connectionStr, LOGFORDBCHANGE);
                            encPass = DB.GetIdbaPass(connectionStr, LOGFORDBCHANGE);
                            if (string.IsNullOrEmpty(encPass))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Start getting PFM: " + clientId, LOGFORDBCHANGE);
                                }
                                encPass = Common.GetIDBAPassword(clientId, LOGFORDBCHANGE);
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("End getting PFM: " + clientId, LOGFORDBCHANGE);
                                }
                                DB.Insert23Param(encPass, connectionStr, LOGFORDBCHANGE);
                            }

                            encPass = Common.DecryptRJ256(Common.sKy, Common.sIV, encPass, LOGFORDBCHANGE);

                            encPass = "idba_" + encPass.Trim(new char[] { '\0' });

                            idbaConnStr = DB.ValidateIDBAConnection(dbName, engineName, encPass, clientId, LOGFORDBCHANGE);

                            if (!string.IsNullOrEmpty(idbaConnStr))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("iDBA validated.", LOGFORDBCHANGE);
                                }

                                // Rights are granted before any query and revoked on each exit
                                // from this block below; the second argument is passed through as
                                // given.
                                objMTDSNCrypt.GrantDBA(idbaConnStr, "sybase16");

                                buildDate = DB.GetBuildDatefromDb(connectionStr, LOGFORDBCHANGE);

                                // The build date is normalized to yyyy-MM-dd; an unparseable value
                                // throws, and the catch revokes rights and moves on.
                                buildDate = Convert.ToDateTime(buildDate).ToString("yyyy-MM-dd");
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("build date: " + buildDate, LOGFORDBCHANGE);
                                }

                                clientId = DB.GetSystemParameter("44", connectionStr, LOGFORDBCHANGE);
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Client ID: " + clientId, LOGFORDBCHANGE);
                                }
                                if (string.IsNullOrEmpty(clientId))
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Client ID is missing", LOGFORDBCHANGE);
                                    }
                                    // Revoked before continue, because the per-row catch is not
                                    // reached on this path.
                                    objMTDSNCrypt.RevokeDBA(idbaConnStr, "sybase16");
                                    continue;
                                }

                                string strLive = DB.GetIsLiveStatusDatabaseInformation(connectionStr, LOGFORDBCHANGE);
                                // Sent later as Y or N in IS_LIVE.
                                bisLive = !string.IsNullOrEmpty(strLive) ? Convert.ToBoolean(strLive) : false;
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Is Live Service: " + bisLive.ToString(), LOGFORDBCHANGE);
                                }

                                byte[] responsebytes;
                                string ResponseString = string.Empty;
                                try
                                {
                                    // Form POST to urlToCall with no path suffix and no
                                    // Authorization header.
                                    using (WebClient webClient = new WebClient())
                                    {
                                        NameValueCollection reqparm = new NameValueCollection();

                                        reqparm["COMMAND"] = "GET_DB_CHANGES";
                                        reqparm["BRANEZA_ID"] = clientId;
                                        reqparm["BUILD_DATE"] = buildDate;
                                        reqparm["DB_SERVICE"] = dbName;
                                        reqparm["IS_LIVE"] = bisLive ? "Y" : "N";

                                        reqparm["MAC_ID"] = macAddress;
                                        reqparm["LOCAL_IP"] = localIpAddress;
                                        reqparm["MACHINE_NAME"] = machineName;
                                        reqparm["DOMAIN_NAME"] = domainName;

                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Making Post Call: ", LOGFORDBCHANGE);
                                        }
                                        responsebytes = webClient.UploadValues(urlToCall, "POST", reqparm);

                                        ResponseString = Encoding.Default.GetString(responsebytes);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORDBCHANGE);
                                    }
                                }

                                if (!string.IsNullOrEmpty(ResponseString) && ResponseString.Contains("error"))
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in ResponseString: " + ResponseString, LOGFORDBCHANGE);
                                    }
                                }

                                // An empty response after a failed post makes Parse throw; the
                                // per-row catch then revokes rights.
                                JObject jsonObject = JObject.Parse(ResponseString);
                                string strCode = Convert.ToString(jsonObject.GetValue("code"));
                                string strDescription = Convert.ToString(jsonObject.GetValue("description"));

                                // code "1" means success; anything else logs the description,
                                // skips the statements and still revokes rights.
                                if (strCode.Trim() == "1")
                                {
                                    string transactionId = Convert.ToString(jsonObject.GetValue("tran_id"));
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("TransactionId: " + transactionId + "Code: " + strCode + "Description: " + strDescription, LOGFORDBCHANGE);
                                    }

                                    JArray jsonArray = (JArray)jsonObject["response"];
                                    // Acknowledgements collect every statement actually attempted
                                    // in this response.
                                    JArray ackArray = new JArray();

                                    for (int i = 0; i < jsonArray.Count; i++)
                                    {
                                        try
                                        {
                                            JObject queryObject = (JObject)jsonArray[i];

                                            JObject ackObject = new JObject();

                                            string strBranezaId = Convert.ToString(queryObject.GetValue("braneza_id"));
                                            string strBuildDate = Convert.ToString(queryObject.GetValue("build_date"));
                                            string strQueryId = Convert.ToString(queryObject.GetValue("query_id"));
                                            string strQuery = Convert.ToString(queryObject.GetValue("sql_query"));
                                            string transactionValue = string.Empty;

                                            // Statements already recorded under the IMSFramework
                                            // key are skipped and not acknowledged, so a re-sent
                                            // id is never run twice.
                                            if (!DB.DbChangeExistsInHeader(strQueryId, "IMSFramework", connectionStr, LOGFORDBCHANGE))
                                            {
                                                try
                                                {
                                                    // Runs on the base connection while DBA rights are
                                                    // granted; an exception becomes the failure
                                                    // description.
                                                    DB.ExecuteNonQuery(strQuery, connectionStr, LOGFORDBCHANGE);
                                                }
                                                catch (Exception ex)
                                                {
                                                    transactionValue = ex.Message;
                                                }

                                                // Each ack carries QUERY_ID, STATUS SUCCESS or
                                                // FAILURE, CODE 1 or -1, and the error text (empty
                                                // on success).
                                                ackObject.Add("QUERY_ID", strQueryId);
                                                ackObject.Add("STATUS", (string.IsNullOrEmpty(transactionValue) ? "SUCCESS" : "FAILURE"));
                                                ackObject.Add("CODE", (string.IsNullOrEmpty(transactionValue) ? "1" : "-1"));
                                                ackObject.Add("DESCRIPTION", transactionValue);
                                                ackArray.Add(ackObject);

                                                // Only successes are recorded in the header, so
                                                // failed statements come back and are retried on the
                                                // next call.
                                                if (string.IsNullOrEmpty(transactionValue))
                                                {
                                                    // Today's date and the server's build date go into
                                                    // the header, with the remaining fixed values passed
                                                    // through unchanged.
                                                    DB.UpdateHeader(string.Format("{0:yyyy-MM-dd}", DateTime.Now), strBuildDate, strBuildDate,
                                                        "IMSFramework", strQueryId, "1", "-1", "N", "", "", "1", "14.0.5", connectionStr, LOGFORDBCHANGE);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Error: " + ex.Message, LOGFORDBCHANGE);
                                            }
                                        }
                                    }

                                    #region Send acknowledge

                                    // The ack array is serialized to JSON and sent as the value of
                                    // the ACK form field, alongside the identity fields.
                                    string urlEncodedAfterJson = JsonConvert.SerializeObject(ackArray, Formatting.Indented);

                                    try
                                    {
                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Making Post Call ", LOGFORDBCHANGE);
                                        }
                                        using (WebClient webClient = new WebClient())
                                        {
                                            NameValueCollection reqparm = new NameValueCollection();

                                            reqparm["COMMAND"] = "ACK_DB_CHANGES";
                                            reqparm["BRANEZA_ID"] = clientId;
                                            reqparm["BUILD_DATE"] = buildDate;
                                            reqparm["TRAN_ID"] = transactionId;
                                            reqparm["ACK"] = urlEncodedAfterJson;
                                            reqparm["DB_SERVICE"] = dbName;
                                            reqparm["IS_LIVE"] = bisLive ? "Y" : "N";

                                            reqparm["MAC_ID"] = macAddress;
                                            reqparm["LOCAL_IP"] = localIpAddress;
                                            reqparm["MACHINE_NAME"] = machineName;
                                            reqparm["DOMAIN_NAME"] = domainName;

                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Making Post Call: ", LOGFORDBCHANGE);
                                            }
                                            responsebytes = webClient.UploadValues(urlToCall, "POST", reqparm);

                                            ResponseString = Encoding.Default.GetString(responsebytes);
                                        }

                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Post Call Done ", LOGFORDBCHANGE);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORDBCHANGE);
                                        }
                                    }

                                    #endregion
                                }
                                else
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in Get_Db_Changes Response: " + strDescription, LOGFORDBCHANGE);
                                    }
                                }

                                // Normal-path revoke after the acknowledgement or an error
                                // response.
                                objMTDSNCrypt.RevokeDBA(idbaConnStr, "sybase16");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Log.strLogLevel == "1")
                        {
                            Log.WriteLog("Error for: " + dbName + ex.Message, LOGFORDBCHANGE);
                        }
                        // The catch revokes using whatever idbaConnStr holds at that point.
                        objMTDSNCrypt.RevokeDBA(idbaConnStr, "sybase16");
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error from ProcessDbChangeExecution: " + ex.Message, LOGFORDBCHANGE);
                }
                // Rethrown to ExecuteDbChanges, which logs it.
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// find the database and perform the IMS specific functions for meter data transfer
        /// </summary>
        private void ProcessMeterData()
        {
            // Meter loop. It follows the same 24-hour check, client id and idba steps as
            // ProcessData, then fetches usage items from <url>/tconfig and runs each active item's
            // usage_query from the last saved record id. The rows are posted to <url>/tsave, and
            // on success the returned max_record_id is stored with DB.InsertIMSMeterMaster so the
            // next run starts after it.
            try
            {
                string encPass = string.Empty;
                string idbaConnStr = string.Empty;
                string connectionStr = string.Empty;

                Log.DeleteFrameworkLogFiles(0, LOGFORGETMETERDATAFROMCLS);
                Log.DeleteLastLogFiles(7, LOGFORGETMETERDATAFROMCLS);

                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("SL Count: " + dtDBList.Rows.Count.ToString(), LOGFORGETMETERDATAFROMCLS);
                }

                string engineName = string.Empty;
                string dbName = string.Empty;

                bool bisLive = false;

                string ResponseString = string.Empty;

                foreach (DataRow row in dtDBList.Rows)
                {
                    try
                    {
                        encPass = "";
                        idbaConnStr = "";
                        clientId = "";
                        bisLive = false;
                        // Reset per row so a failed /tconfig post cannot reuse an earlier reply.
                        ResponseString = string.Empty;

                        engineName = row[3].ToString();
                        dbName = row[2].ToString();

                        // Same column mapping as the other loops: dbName holds EngineName and goes
                        // first.
                        connectionStr = DB.ValidateDBConnection(dbName, engineName, LOGFORGETMETERDATAFROMCLS);

                        if (connectionStr != "")
                        {
                            #region Priority check 
                            try
                            {
                                // Same rule as ProcessData: triggers other than IMS skip databases
                                // checked less than 24 hours ago, and errors in the check are
                                // ignored.
                                if (triggerName.Trim().ToUpper() != "IMS")
                                {
                                    string strCheckDate = DB.GetLastCheckDate(connectionStr, LOGFORGETMETERDATAFROMCLS);
                                    if (!string.IsNullOrEmpty(strCheckDate))
                                    {
                                        DateTime dtCheckedDate = Convert.ToDateTime(strCheckDate);

                                        double hours = DateTime.Now.Subtract(dtCheckedDate).TotalHours;

                                        if (hours < 24)
                                        {
                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Done before " + hours, LOGFORGETMETERDATAFROMCLS);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Call from IMS, skipping date check", LOGFORGETMETERDATAFROMCLS);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                //If error occurred due to ims module check not present then continue with normal flow, no need to throw the error
                            }
                            #endregion

                            string strLive = DB.GetIsLiveStatusDatabaseInformation(connectionStr, LOGFORGETMETERDATAFROMCLS);
                            bisLive = !string.IsNullOrEmpty(strLive) ? Convert.ToBoolean(strLive) : false;
                            if (Log.strLogLevel == "1")
                            {
                                Log.WriteLog("Is Live Service: " + bisLive.ToString(), LOGFORGETMETERDATAFROMCLS);
                            }

                            clientId = DB.GetSystemParameter("44", connectionStr, LOGFORGETMETERDATAFROMCLS);
                            if (Log.strLogLevel == "1")
                            {
                                Log.WriteLog("Client ID: " + clientId, LOGFORGETMETERDATAFROMCLS);
                            }
                            if (string.IsNullOrEmpty(clientId))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Client ID is missing", LOGFORGETMETERDATAFROMCLS);
                                }
                                continue;
                            }

                            // Password lookup, fallback fetch and storage follow the same steps as
                            // the license loop.
                            encPass = DB.GetIdbaPass(connectionStr, LOGFORGETMETERDATAFROMCLS);
                            if (string.IsNullOrEmpty(encPass))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Start getting PFM: " + clientId, LOGFORGETMETERDATAFROMCLS);
                                }
                                encPass = Common.GetIDBAPassword(clientId, LOGFORGETMETERDATAFROMCLS);
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("End getting PFM: " + clientId, LOGFORGETMETERDATAFROMCLS);
                                }
                                DB.Insert23Param(encPass, connectionStr, LOGFORGETMETERDATAFROMCLS);
                            }

                            encPass = Common.DecryptRJ256(Common.sKy, Common.sIV, encPass, LOGFORGETMETERDATAFROMCLS);

                            encPass = "idba_" + encPass.Trim(new char[] { '\0' });

                            idbaConnStr = DB.ValidateIDBAConnection(dbName, engineName, encPass, clientId, LOGFORGETMETERDATAFROMCLS);

                            if (!string.IsNullOrEmpty(idbaConnStr))
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("iDBA validated.", LOGFORGETMETERDATAFROMCLS);
                                }

                                // Meter table setup runs on every pass, before any saved id is
                                // read.
                                DB.CreateIMSMeterMaster(idbaConnStr, LOGFORGETMETERDATAFROMCLS);

                                string currentTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                                string token = string.Empty;

                                using (MD5 md5Hash = MD5.Create())
                                {
                                    // Same token formula as the license loop; it authorizes the
                                    // /tconfig call and every /tsave call for this database.
                                    token = Common.GetMd5Hash(md5Hash, macAddress + clientId + currentTimeStamp + PRODUCTNAME + dbName, LOGFORGETMETERDATAFROMCLS);
                                }

                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Token generated.", LOGFORGETMETERDATAFROMCLS);
                                }
                                string responseString = string.Empty;
                                try
                                {
                                    using (WebClient webClient = new WebClient())
                                    {
                                        NameValueCollection head = new NameValueCollection();
                                        head["Authorization"] = token;
                                        webClient.Headers.Add(head);

                                        NameValueCollection reqparm = new NameValueCollection();
                                        reqparm["client_id"] = clientId;
                                        reqparm["product_name"] = PRODUCTNAME;
                                        reqparm["db_service"] = dbName;
                                        reqparm["mac_id"] = macAddress;
                                        reqparm["local_ip"] = localIpAddress;
                                        reqparm["timestamp"] = currentTimeStamp;
                                        reqparm["proxy_name"] = proxyName;
                                        reqparm["trigger_source"] = triggerName;
                                        reqparm["trigger_install_datetime"] = triggerInstallDate;
                                        reqparm["machine_name"] = machineName;
                                        reqparm["domain_name"] = domainName;

                                        if (Log.strLogLevel == "1")
                                        {
                                            Log.WriteLog("Making Post Call: ", LOGFORGETMETERDATAFROMCLS);
                                        }

                                        // The /tconfig reply lands in ResponseString; per-item
                                        // replies use the separate responseString.
                                        byte[] responsebytes = webClient.UploadValues(urlToCall + "/tconfig", "POST", reqparm);

                                        ResponseString = Encoding.Default.GetString(responsebytes);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORGETMETERDATAFROMCLS);
                                    }
                                }

                                if (!string.IsNullOrEmpty(ResponseString) && ResponseString.Contains("error"))
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in ResponseString: " + ResponseString, LOGFORGETMETERDATAFROMCLS);
                                    }
                                }

                                // An empty reply after a failed post throws here and skips the
                                // database.
                                JObject jsonObject = JObject.Parse(ResponseString);
                                string success = Convert.ToString(jsonObject.GetValue("success"));

                                if (success.ToUpper() == "TRUE")
                                {
                                    #region Process response.

                                    JObject dataObject = (JObject)jsonObject["data"];

                                    string transactionId = Convert.ToString(dataObject.GetValue("transaction_id"));

                                    // A missing use_saved_id converts to false, so the server's
                                    // max_record_id is used.
                                    bool useSavedId = Convert.ToBoolean(dataObject.GetValue("use_saved_id"));

                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("TransactionId: " + transactionId, LOGFORGETMETERDATAFROMCLS);
                                    }

                                    // The client and product objects from the reply are placed
                                    // into every /tsave request.
                                    JArray jsonArray = (JArray)dataObject["items"];
                                    JObject clientObject = (JObject)dataObject["client"];
                                    JObject productObject = (JObject)dataObject["product"];


                                    for (int i = 0; i < jsonArray.Count; i++)
                                    {
                                        try
                                        {
                                            // Reset per item so a failed /tsave leaves an empty
                                            // string that fails to parse.
                                            responseString = string.Empty;

                                            JObject queryObject = (JObject)jsonArray[i];

                                            string itemId = Convert.ToString(queryObject.GetValue("id"));
                                            string name = Convert.ToString(queryObject.GetValue("name"));
                                            string code = Convert.ToString(queryObject.GetValue("code"));
                                            string isActive = Convert.ToString(queryObject.GetValue("is_active"));
                                            string strQuery = Convert.ToString(queryObject.GetValue("usage_query"));
                                            string queryId = Convert.ToString(queryObject.GetValue("query_id"));
                                            string maxRecordId = Convert.ToString(queryObject.GetValue("max_record_id"));

                                            // Inactive items are not queried; their
                                            // server-supplied id is stored as-is, with empty
                                            // stored as 0.
                                            if (isActive.ToUpper() == "Y")
                                            {
                                                if (useSavedId)
                                                {
                                                    // With use_saved_id, the locally stored id for this
                                                    // item code replaces the server's value.
                                                    maxRecordId = DB.GetMaxTranIdMeterModule(idbaConnStr, code, LOGFORGETMETERDATAFROMCLS);
                                                }

                                                // A positive id resumes from that record and
                                                // neutralizes the date filter with a fixed early
                                                // date. An empty or "0" id uses id 0 with the first
                                                // day of the current month as yyyy-MM-dd, so any day
                                                // in a month yields that month's day 01.
                                                if (!string.IsNullOrEmpty(maxRecordId) && maxRecordId != "0")
                                                {
                                                    strQuery = strQuery.Replace("{{MAX_RECORD_ID}}", maxRecordId);
                                                    strQuery = strQuery.Replace("{{RECORD_DATETIME}}", "1970-01-01");
                                                }
                                                else
                                                {
                                                    strQuery = strQuery.Replace("{{MAX_RECORD_ID}}", "0");
                                                    strQuery = strQuery.Replace("{{RECORD_DATETIME}}",
                                                        string.Format("{0:yyyy-MM-dd}", 
                                                            new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1)));
                                                }

                                                // The query runs on the base connection; its rows
                                                // are serialized compactly and reparsed into a JSON
                                                // array for the request.
                                                DataTable dt = DB.GetTable(strQuery, connectionStr, LOGFORGETMETERDATAFROMCLS);

                                                string jsonRecords = JsonConvert.SerializeObject(dt, Formatting.None).Trim();

                                                JObject requestObject = new JObject();
                                                requestObject.Add("client", clientObject);
                                                requestObject.Add("product", productObject);
                                                requestObject.Add("item_id", itemId);
                                                requestObject.Add("query_id", queryId);

                                                requestObject.Add("transaction_id", transactionId);
                                                requestObject.Add("client_id", clientId);
                                                requestObject.Add("product_name", PRODUCTNAME);
                                                requestObject.Add("db_service", dbName);
                                                requestObject.Add("is_live", bisLive);
                                                requestObject.Add("mac_id", macAddress);
                                                requestObject.Add("domain_name", domainName);
                                                requestObject.Add("computer_name", machineName);
                                                requestObject.Add("local_ip", localIpAddress);
                                                requestObject.Add("timestamp", currentTimeStamp);
                                                requestObject.Add("proxy_name", proxyName);
                                                requestObject.Add("trigger_source", triggerName);
                                                requestObject.Add("use_saved_id", useSavedId);
                                                requestObject.Add("trigger_install_datetime", triggerInstallDate);
                                                // A null table serializes to null, which
                                                // JArray.Parse rejects, so the item is skipped.
                                                requestObject.Add("records", JArray.Parse(jsonRecords));

                                                string urlEncodedAfterJson = JsonConvert.SerializeObject(requestObject, Formatting.Indented);

                                                try
                                                {
                                                    if (Log.strLogLevel == "1")
                                                    {
                                                        Log.WriteLog("Making Post Call ", LOGFORGETMETERDATAFROMCLS);
                                                    }

                                                    using (WebClient webClient = new WebClient())
                                                    {
                                                        NameValueCollection head = new NameValueCollection();
                                                        head["Authorization"] = token;
                                                        head["Content-Type"] = "application/json";
                                                        webClient.Headers.Add(head);

                                                        Byte[] arrBytesWithSignature = System.Text.Encoding.ASCII.GetBytes(urlEncodedAfterJson);
                                                        // Same ASCII encoding as /save, so non-ASCII
                                                        // characters become '?'.
                                                        byte[] responsebytes = webClient.UploadData(urlToCall + "/tsave", "POST", arrBytesWithSignature);

                                                        responseString = Encoding.Default.GetString(responsebytes);
                                                    }

                                                    if (Log.strLogLevel == "1")
                                                    {
                                                        Log.WriteLog("Post Call Done ", LOGFORGETMETERDATAFROMCLS);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (Log.strLogLevel == "1")
                                                    {
                                                        Log.WriteLog("Error in Post Request : " + ex.Message, LOGFORGETMETERDATAFROMCLS);
                                                    }
                                                }

                                                if (!string.IsNullOrEmpty(responseString) && responseString.Contains("error"))
                                                {
                                                    if (Log.strLogLevel == "1")
                                                    {
                                                        Log.WriteLog("Error in ResponseString: " + responseString, LOGFORGETMETERDATAFROMCLS);
                                                    }
                                                }

                                                JObject responseJsonObject = JObject.Parse(responseString);
                                                string strSuccess = Convert.ToString(responseJsonObject.GetValue("success"));

                                                // Only a true success advances the stored id;
                                                // otherwise nothing is saved, and the same records
                                                // are sent again on the next run.
                                                if (strSuccess.ToUpper() == "TRUE")
                                                {
                                                    #region Process response

                                                    JObject dataResponseObject = (JObject)responseJsonObject["data"];

                                                    // The server's max_record_id becomes the new resume
                                                    // point; blank is stored as 0, which restarts from
                                                    // the first day of the month.
                                                    string transactionRecordId = Convert.ToString(dataResponseObject.GetValue("max_record_id"));

                                                    DB.InsertIMSMeterMaster(code,
                                                        string.IsNullOrEmpty(transactionRecordId) ? "0" : transactionRecordId, name,
                                                        isActive, 
                                                        idbaConnStr, LOGFORGETMETERDATAFROMCLS);

                                                    #endregion
                                                }
                                            }
                                            else
                                            {
                                                DB.InsertIMSMeterMaster(code,
                                                    string.IsNullOrEmpty(maxRecordId) ? "0" : maxRecordId, name,
                                                    isActive, 
                                                    idbaConnStr, LOGFORGETMETERDATAFROMCLS);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (Log.strLogLevel == "1")
                                            {
                                                Log.WriteLog("Error: " + ex.Message, LOGFORGETMETERDATAFROMCLS);
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    if (Log.strLogLevel == "1")
                                    {
                                        Log.WriteLog("Error in post response.", LOGFORGETMETERDATAFROMCLS);
                                        // Errors is read only with logging on; a missing object
                                        // throws into the per-row catch.
                                        JObject jsonError = (JObject)jsonObject["Errors"];
                                        string ErrorCode = Convert.ToString(jsonError.GetValue("ErrorCode"));
                                        string ErrorString = Convert.ToString(jsonError.GetValue("ErrorString"));

                                        Log.WriteLog("ErrorCode: " + ErrorCode + "ErrorString: " + ErrorString, LOGFORGETMETERDATAFROMCLS);
                                    }
                                }


                            }
                            else
                            {
                                if (Log.strLogLevel == "1")
                                {
                                    Log.WriteLog("Not able to connect to idba user.", LOGFORGETMETERDATAFROMCLS);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Log.strLogLevel == "1")
                        {
                            Log.WriteLog("Error for: " + dbName + ex.Message, LOGFORGETMETERDATAFROMCLS);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                {
                    Log.WriteLog("Error from ProcessMeterData: " + ex.Message, LOGFORGETMETERDATAFROMCLS);
                }
                // Rethrown to GetMeterData's handler, which logs it.
                throw ex;
            }
        }
        #endregion
    }
    #endregion
}
