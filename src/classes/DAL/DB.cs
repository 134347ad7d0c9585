/*
 * Builds ODBC connection strings for the IMS data source, checks them by opening a connection
 * once, and runs parameterised queries through ExecuteScalar, ExecuteNonQuery and GetTable, each
 * opening and closing its own connection. Callers get a connection string from
 * ValidateDBConnection or ValidateIDBAConnection, where "" means it could not be opened, and pass
 * that string to the other methods. The three executors log and rethrow, while most public methods
 * catch, log only when Log.strLogLevel is "1", and fall back to "", 0 or an empty result, so their
 * failures look like missing data. Schema methods probe a table or column with a query that
 * returns no rows and create or add it when the probe fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace FrameworkCom
{
    /// <summary>
    /// Data layer of FrameworkCom: the IMS and idba connections of a local database, through the IMS ODBC data source
    /// </summary>
    public static class DB
    {
        #region Const
        private const string IMSUSERNAME = "ims";
        private const string IMSPASSWORD = "<IMS_PASSWORD>";
        private const string IDBAUSERNAME = "idba";
        /// <summary>
        /// Both are param_id values of DBA.system_parameter, kept as strings because they are bound
        /// as the parameter of the lookup and update queries.
        /// </summary>
        private const string PARAMIDBAPASSWORD = "23";
        private const string PARAMENABLELICENSEREFRESH = "57";
        #endregion

        #region Connection
        /// <summary>
        /// Connection string of a local database in the form the IMS programs use
        /// </summary>
        private static string GetConnectionString(string strEngineName, string strDBName, string strUserName, string strPassword)
        {
            // The options after pwd are fixed; only engine, database, user and password vary, e.g.
            // engine E, database D and user ims give "DSN=IMS; ENG=E;DBN=D; uid=ims; pwd="
            // followed by the password and the fixed options.
            return @"DSN=IMS; ENG=" + strEngineName + ";DBN=" + strDBName + "; uid=" + strUserName + "; pwd=" + strPassword +
                "; autostop=No;integrated=No;commbuffersize=5000;debug=Yes;disablemultirowfetch=No;commlinks=SharedMemory,TCPIP{};compress=No;";
        }

        /// <summary>
        /// Opens the connection string once to check it; returns it, or "" when it can't be opened
        /// </summary>
        private static string ValidateConnection(string strConnectionString, string strUserName, string strLogFor)
        {
            try
            {
                // The connection is opened only to prove the string works and is disposed at once;
                // callers keep the string, and every later query opens a new connection from it.
                using (OdbcConnection objConnection = new OdbcConnection(strConnectionString))
                {
                    objConnection.Open();
                }
                return strConnectionString;
            }
            catch (Exception ex)
            {
                // Any exception, not only an ODBC one, yields "", the failure value each caller
                // compares against; strUserName only shapes the log line.
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error connecting as " + strUserName + ": " + ex.Message, strLogFor);
                return "";
            }
        }

        /// <summary>
        /// Returns the ims connection string of the database, or "" when it can't be opened
        /// </summary>
        public static string ValidateDBConnection(string strEngineName, string strDBName, string strLogFor)
        {
            // Uses the ims user with its fixed password, so the engine and database names are the
            // only inputs that vary.
            return ValidateConnection(GetConnectionString(strEngineName, strDBName, IMSUSERNAME, IMSPASSWORD), IMSUSERNAME, strLogFor);
        }

        /// <summary>
        /// Returns the idba connection string of the database with the password given, or "" when it can't be opened
        /// </summary>
        public static string ValidateIDBAConnection(string strEngineName, string strDBName, string strPassword, string strClientId, string strLogFor)
        {
            // strClientId appears only in the log text of a failed open; the password reaches the
            // connection string as given.
            return ValidateConnection(GetConnectionString(strEngineName, strDBName, IDBAUSERNAME, strPassword), IDBAUSERNAME + " of " + strClientId, strLogFor);
        }
        #endregion

        #region Execute
        private static OdbcCommand CreateCommand(string strQuery, OdbcConnection objConnection, object[] objParameters)
        {
            OdbcCommand objCommand = new OdbcCommand(strQuery, objConnection);
            for (int i = 0; i < objParameters.Length; i++)
            {
                // ODBC binds parameters by position to the ? markers, so the p0, p1 names don't
                // matter and objParameters must follow the marker order; a null becomes
                // DBNull.Value so it is sent as SQL NULL.
                objCommand.Parameters.AddWithValue("p" + i, objParameters[i] ?? DBNull.Value);
            }
            return objCommand;
        }

        /// <summary>
        /// Returns the first value of the query as string, "" when none; errors go to the caller
        /// </summary>
        public static string ExecuteScalar(string strQuery, string strConnectionString, string strLogFor, params object[] objParameters)
        {
            try
            {
                using (OdbcConnection objConnection = new OdbcConnection(strConnectionString))
                {
                    objConnection.Open();
                    // Convert.ToString turns both no row (null) and a NULL value (DBNull) into "",
                    // so callers can't tell them apart from an empty string in the column.
                    return Convert.ToString(CreateCommand(strQuery, objConnection, objParameters).ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in ExecuteScalar: " + ex.Message, strLogFor);
                // throw; rethrows the same exception with its stack trace, so the caller's own
                // catch decides the fallback; at log level 1 a failure is then usually logged
                // twice, here and by that caller.
                throw;
            }
        }

        /// <summary>
        /// Runs the statement and returns the rows changed; errors go to the caller
        /// </summary>
        public static int ExecuteNonQuery(string strQuery, string strConnectionString, string strLogFor, params object[] objParameters)
        {
            try
            {
                using (OdbcConnection objConnection = new OdbcConnection(strConnectionString))
                {
                    objConnection.Open();
                    // Returns the rows affected as reported by the driver; SetSystemParameter and
                    // InsertUtilityInstallation decide on this count.
                    return CreateCommand(strQuery, objConnection, objParameters).ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in ExecuteNonQuery: " + ex.Message, strLogFor);
                throw;
            }
        }

        /// <summary>
        /// Returns the rows of the query; an empty query gives an empty table; errors go to the caller
        /// </summary>
        public static DataTable GetTable(string strQuery, string strConnectionString, string strLogFor, params object[] objParameters)
        {
            DataTable dtResult = new DataTable();
            // A null or empty query returns the empty table without opening a connection.
            if (string.IsNullOrEmpty(strQuery))
                return dtResult;
            try
            {
                using (OdbcConnection objConnection = new OdbcConnection(strConnectionString))
                {
                    objConnection.Open();
                    // Fill uses the already open connection and leaves it open; the using block
                    // closes it.
                    new OdbcDataAdapter(CreateCommand(strQuery, objConnection, objParameters)).Fill(dtResult);
                }
                return dtResult;
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetTable: " + ex.Message, strLogFor);
                throw;
            }
        }

        /// <summary>
        /// Adds the column to the table when the table lacks it
        /// </summary>
        private static void AddColumnIfMissing(string strTable, string strColumn, string strDefinition, string strConnectionString, string strLogFor)
        {
            // The WHERE 1 = 0 probe reads no rows but fails when the table or column is missing;
            // the names are concatenated into the SQL, so they must be plain identifiers. If the
            // ALTER fails, its exception reaches the caller.
            if (!Exists("SELECT " + strColumn + " FROM " + strTable + " WHERE 1 = 0", strConnectionString))
                ExecuteNonQuery("ALTER TABLE " + strTable + " ADD " + strColumn + " " + strDefinition, strConnectionString, strLogFor);
        }

        /// <summary>
        /// Whether the query over a table or column runs, that is whether they exist
        /// </summary>
        private static bool Exists(string strQuery, string strConnectionString)
        {
            try
            {
                using (OdbcConnection objConnection = new OdbcConnection(strConnectionString))
                {
                    objConnection.Open();
                    // ExecuteNonQuery is used only to learn whether the statement runs; no rows
                    // are read.
                    new OdbcCommand(strQuery, objConnection).ExecuteNonQuery();
                }
                return true;
            }
            catch (OdbcException)
            {
                return false;
            }
        }

        private static object NullIfEmpty(string strValue)
        {
            // Together with CreateCommand's null handling, an empty date or grace period is stored
            // as NULL rather than as an empty string.
            return string.IsNullOrEmpty(strValue) ? null : strValue;
        }
        #endregion

        #region Licence Status
        /// <summary>
        /// Returns the IMS master row of the licence code: name, is_br, br_date, gr_period, wm, em, v_act, v_plc; empty when none
        /// </summary>
        public static Dictionary<string, string> GetInfoByCode(string strEngineName, string strDBName, string strCode, string strLogFor)
        {
            Dictionary<string, string> dicModule = new Dictionary<string, string>();
            try
            {
                // Validates with the ims user, then GetTable opens a second connection from the
                // same string.
                string strConnectionString = ValidateDBConnection(strEngineName, strDBName, strLogFor);
                if (strConnectionString == "")
                    return dicModule;

                DataTable dtModule = GetTable("SELECT name, is_br, br_date, gr_period, wm, em, v_act, v_plc FROM idba.ims_master WHERE code = ?",
                    strConnectionString, strLogFor, strCode);
                // Only the first row is read when several share the code; keys are the column
                // names the driver returns, and NULL values become "".
                if (dtModule.Rows.Count > 0)
                {
                    foreach (DataColumn dcModule in dtModule.Columns)
                        dicModule[dcModule.ColumnName] = Convert.ToString(dtModule.Rows[0][dcModule]);
                }
            }
            catch (Exception ex)
            {
                // A query error leaves the dictionary empty, the same as an unknown code or a
                // failed connection.
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetInfoByCode: " + ex.Message, strLogFor);
            }
            return dicModule;
        }
        #endregion

        #region Utility
        /// <summary>
        /// Returns the current version of the utility, "" when unknown
        /// </summary>
        public static string GetUtilityVersion(string strEngineName, string strDBName, string strUtilityName, string strLogFor)
        {
            try
            {
                string strConnectionString = ValidateDBConnection(strEngineName, strDBName, strLogFor);
                if (strConnectionString == "")
                    return "";
                // Returns "" for a failed connection, no row, a NULL version or an error alike.
                return ExecuteScalar("SELECT version FROM DBA.utility_version WHERE utility_name = ?", strConnectionString, strLogFor, strUtilityName);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetUtilityVersion: " + ex.Message, strLogFor);
                return "";
            }
        }

        /// <summary>
        /// Records the installation of the utility on this machine; 1 written, 0 not
        /// </summary>
        public static int InsertUtilityInstallation(string strUtilityName, string strUtilityVersion, string strIPAddress, string strMachineName,
            string strDBServiceName, string strDBName, bool bIsActive, string strLogFor)
        {
            try
            {
                string strConnectionString = ValidateDBConnection(strDBServiceName, strDBName, strLogFor);
                if (strConnectionString == "")
                    return 0;
                // isActive is stored as "Y" or "N", and install_date is the local clock time; the
                // eight values follow the column list in order.
                int iRows = ExecuteNonQuery("INSERT INTO DBA.utility_installation (utility_name, utility_version, ip_address, machine_name, db_service_name, db_name, is_active, install_date) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?)", strConnectionString, strLogFor,
                    strUtilityName, strUtilityVersion, strIPAddress, strMachineName, strDBServiceName, strDBName, bIsActive ? "Y" : "N", DateTime.Now);
                // Any positive count is reported as 1.
                return iRows > 0 ? 1 : 0;
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in InsertUtilityInstallation: " + ex.Message, strLogFor);
                return 0;
            }
        }

        /// <summary>
        /// Marks this machine's installation of the utility inactive; returns the rows changed
        /// </summary>
        public static int InactiveUtilityInstallation(string strUtilityName, string strUtilityVersion, string strIPAddress, string strMachineName,
            string strDBServiceName, string strDBName, string strLogFor)
        {
            try
            {
                string strConnectionString = ValidateDBConnection(strDBServiceName, strDBName, strLogFor);
                if (strConnectionString == "")
                    return 0;
                // Only rows still marked 'Y' that match all six values change, so a second call
                // returns 0; if several rows match, all change and the count says how many.
                return ExecuteNonQuery("UPDATE DBA.utility_installation SET is_active = 'N' WHERE utility_name = ? AND utility_version = ? " +
                    "AND ip_address = ? AND machine_name = ? AND db_service_name = ? AND db_name = ? AND is_active = 'Y'", strConnectionString, strLogFor,
                    strUtilityName, strUtilityVersion, strIPAddress, strMachineName, strDBServiceName, strDBName);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in InactiveUtilityInstallation: " + ex.Message, strLogFor);
                return 0;
            }
        }
        #endregion

        #region System Parameters
        /// <summary>
        /// Returns the value of the system parameter, "" when none
        /// </summary>
        public static string GetSystemParameter(string strParamId, string strConnectionString, string strLogFor)
        {
            try
            {
                // Returns "" when the parameter has no row or a NULL value.
                return ExecuteScalar("SELECT param_value FROM DBA.system_parameter WHERE param_id = ?", strConnectionString, strLogFor, strParamId);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetSystemParameter " + strParamId + ": " + ex.Message, strLogFor);
                return "";
            }
        }

        private static void SetSystemParameter(string strParamId, string strValue, string strConnectionString, string strLogFor)
        {
            try
            {
                // Update first; only when it changes no row is the parameter inserted, e.g. a
                // fresh database gets the row on the first call and later calls overwrite it. The
                // two statements run on separate connections.
                if (ExecuteNonQuery("UPDATE DBA.system_parameter SET param_value = ? WHERE param_id = ?", strConnectionString, strLogFor, strValue, strParamId) == 0)
                    ExecuteNonQuery("INSERT INTO DBA.system_parameter (param_id, param_value) VALUES (?, ?)", strConnectionString, strLogFor, strParamId, strValue);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Insert23Param and UpdateEnableLicenseParameter give
                // their callers no sign of failure.
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in SetSystemParameter " + strParamId + ": " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Returns the encrypted idba password kept in system parameter 23
        /// </summary>
        public static string GetIdbaPass(string strConnectionString, string strLogFor)
        {
            // Returns the stored text as Insert23Param wrote it, with no decryption here.
            return GetSystemParameter(PARAMIDBAPASSWORD, strConnectionString, strLogFor);
        }

        /// <summary>
        /// Keeps the encrypted idba password in system parameter 23
        /// </summary>
        public static void Insert23Param(string strEncryptedPassword, string strConnectionString, string strLogFor)
        {
            SetSystemParameter(PARAMIDBAPASSWORD, strEncryptedPassword, strConnectionString, strLogFor);
        }

        /// <summary>
        /// Sets the licence refresh parameter (Y/N)
        /// </summary>
        public static void UpdateEnableLicenseParameter(string strConnectionString, string strEnableLicenseRefresh, string strLogFor)
        {
            // The connection string comes before the value in this method's parameters, unlike
            // SetSystemParameter, so check the order when calling.
            SetSystemParameter(PARAMENABLELICENSEREFRESH, strEnableLicenseRefresh, strConnectionString, strLogFor);
        }
        #endregion

        #region Database Information
        /// <summary>
        /// Returns "True" or "False" for the live flag of the database, "" when none
        /// </summary>
        public static string GetIsLiveStatusDatabaseInformation(string strConnectionString, string strLogFor)
        {
            try
            {
                string strLive = ExecuteScalar("SELECT is_live FROM DBA.database_information", strConnectionString, strLogFor);
                // Case-insensitive: "y" or "Y" gives "True", any other non-empty value gives
                // "False", e.g. "N" gives "False"; no row or NULL gives "".
                return strLive == "" ? "" : Convert.ToString(strLive.ToUpper() == "Y");
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetIsLiveStatusDatabaseInformation: " + ex.Message, strLogFor);
                return "";
            }
        }

        /// <summary>
        /// Returns the build date of the database
        /// </summary>
        public static string GetBuildDatefromDb(string strConnectionString, string strLogFor)
        {
            try
            {
                // The value comes through Convert.ToString, so a date-typed column is formatted by
                // the current culture, and no row gives "".
                return ExecuteScalar("SELECT build_date FROM DBA.database_information", strConnectionString, strLogFor);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetBuildDatefromDb: " + ex.Message, strLogFor);
                return "";
            }
        }

        /// <summary>
        /// Adds the column of the last licence run to the database information when missing
        /// </summary>
        public static void AddImsDateInDatabaseInformation(string strConnectionString, string strLogFor)
        {
            try
            {
                // Run this before UpdateImsMasterDate and GetLastCheckDate, which both fail while
                // the column is missing.
                AddColumnIfMissing("DBA.database_information", "ims_date", "DATETIME NULL", strConnectionString, strLogFor);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in AddImsDateInDatabaseInformation: " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Sets the date of the last licence run
        /// </summary>
        public static void UpdateImsMasterDate(string strConnectionString, string strLogFor)
        {
            try
            {
                // There is no WHERE clause: every row of DBA.database_information gets the local
                // current time.
                ExecuteNonQuery("UPDATE DBA.database_information SET ims_date = ?", strConnectionString, strLogFor, DateTime.Now);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in UpdateImsMasterDate: " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Returns the date of the last licence run; errors (no such column yet) go to the caller
        /// </summary>
        public static string GetLastCheckDate(string strConnectionString, string strLogFor)
        {
            // Not wrapped in a catch, so callers must handle the error raised before
            // AddImsDateInDatabaseInformation has added ims_date; a NULL date gives "".
            return ExecuteScalar("SELECT ims_date FROM DBA.database_information", strConnectionString, strLogFor);
        }
        #endregion

        #region IMS Master
        /// <summary>
        /// Creates idba's IMS master when missing
        /// </summary>
        public static void CreateIMSMaster(string strConnectionString, string strLogFor)
        {
            try
            {
                // The created table lacks is_active, code, wm and em, which InsertIMSMaster writes
                // and GetInfoByCode reads, so AddNewColumnsIMSMaster must run after this.
                if (!Exists("SELECT m_id FROM idba.ims_master WHERE 1 = 0", strConnectionString))
                    ExecuteNonQuery("CREATE TABLE idba.ims_master (m_id VARCHAR(50) NOT NULL, name VARCHAR(255), model VARCHAR(50), attr VARCHAR(255), " +
                        "v_exc VARCHAR(50), v_alw VARCHAR(255), v_plc VARCHAR(255), v_act VARCHAR(255), is_br CHAR(1), br_date DATETIME NULL, " +
                        "gr_period INTEGER NULL, c_flag VARCHAR(10))", strConnectionString, strLogFor);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in CreateIMSMaster: " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Adds the later columns of the IMS master when missing
        /// </summary>
        public static void AddNewColumnsIMSMaster(string strConnectionString, string strLogFor)
        {
            try
            {
                // Each column is probed on its own, so a rerun adds only what is still missing; an
                // ALTER that throws skips the columns after it until the next call.
                AddColumnIfMissing("idba.ims_master", "is_active", "VARCHAR(5) NULL", strConnectionString, strLogFor);
                AddColumnIfMissing("idba.ims_master", "code", "VARCHAR(50) NULL", strConnectionString, strLogFor);
                AddColumnIfMissing("idba.ims_master", "wm", "VARCHAR(1000) NULL", strConnectionString, strLogFor);
                AddColumnIfMissing("idba.ims_master", "em", "VARCHAR(1000) NULL", strConnectionString, strLogFor);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in AddNewColumnsIMSMaster: " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Writes the module's row of the IMS master, replacing the one of an earlier run
        /// </summary>
        public static void InsertIMSMaster(string strModuleId, string strName, string strModel, string strAttributes, string strException,
            string strAllowance, string strPurchased, string strActual, string strIsBreach, string strBreachDate, string strGracePeriod,
            string strControlFlag, string strIsActive, string strCode, string strWarningMessage, string strErrorMessage,
            string strConnectionString, string strLogFor)
        {
            try
            {
                // Replaces by m_id: the old row is deleted first, then the sixteen values are
                // inserted in column-list order, each statement on its own connection.
                ExecuteNonQuery("DELETE FROM idba.ims_master WHERE m_id = ?", strConnectionString, strLogFor, strModuleId);
                ExecuteNonQuery("INSERT INTO idba.ims_master (m_id, name, model, attr, v_exc, v_alw, v_plc, v_act, is_br, br_date, gr_period, c_flag, " +
                    "is_active, code, wm, em) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", strConnectionString, strLogFor,
                    strModuleId, strName, strModel, strAttributes, strException, strAllowance, strPurchased, strActual, strIsBreach,
                    NullIfEmpty(strBreachDate), NullIfEmpty(strGracePeriod), strControlFlag, strIsActive, strCode, strWarningMessage, strErrorMessage);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in InsertIMSMaster: " + ex.Message, strLogFor);
            }
        }
        #endregion

        #region Database Changes
        /// <summary>
        /// Whether the change was applied and recorded before; errors go to the caller
        /// </summary>
        public static bool DbChangeExistsInHeader(string strQueryId, string strModuleName, string strConnectionString, string strLogFor)
        {
            // COUNT(*) always yields one row, so the value converts to an integer; a query error
            // propagates from ExecuteScalar.
            return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM DBA.db_change_header WHERE query_id = ? AND module_name = ?",
                strConnectionString, strLogFor, strQueryId, strModuleName)) > 0;
        }

        /// <summary>
        /// Records an applied change in the change history
        /// </summary>
        public static void UpdateHeader(string strExecDate, string strFromBuildDate, string strToBuildDate, string strModuleName, string strQueryId,
            string strStatus, string strErrorCode, string strIsRollback, string strErrorDescription, string strRemarks, string strExecCount,
            string strAppVersion, string strConnectionString, string strLogFor)
        {
            try
            {
                // strExecDate is bound as given, while empty build dates become NULL; other empty
                // strings are stored as empty strings.
                ExecuteNonQuery("INSERT INTO DBA.db_change_header (exec_date, from_build_date, to_build_date, module_name, query_id, status, error_code, " +
                    "is_rollback, error_desc, remarks, exec_count, app_version) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", strConnectionString, strLogFor,
                    strExecDate, NullIfEmpty(strFromBuildDate), NullIfEmpty(strToBuildDate), strModuleName, strQueryId, strStatus, strErrorCode,
                    strIsRollback, strErrorDescription, strRemarks, strExecCount, strAppVersion);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in UpdateHeader: " + ex.Message, strLogFor);
            }
        }
        #endregion

        #region Meter Master
        /// <summary>
        /// Creates idba's meter master when missing
        /// </summary>
        public static void CreateIMSMeterMaster(string strConnectionString, string strLogFor)
        {
            try
            {
                // Same probe-then-create pattern as CreateIMSMaster, probing the code column.
                if (!Exists("SELECT code FROM idba.ims_meter_master WHERE 1 = 0", strConnectionString))
                    ExecuteNonQuery("CREATE TABLE idba.ims_meter_master (code VARCHAR(50) NOT NULL, max_record_id VARCHAR(50), name VARCHAR(255), " +
                        "is_active VARCHAR(5), updated_on DATETIME)", strConnectionString, strLogFor);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in CreateIMSMeterMaster: " + ex.Message, strLogFor);
            }
        }

        /// <summary>
        /// Returns the last record id sent for the meter code, "" when none
        /// </summary>
        public static string GetMaxTranIdMeterModule(string strConnectionString, string strCode, string strLogFor)
        {
            try
            {
                // max_record_id comes back as text; "" means no row for the code, a NULL value or
                // an error.
                return ExecuteScalar("SELECT max_record_id FROM idba.ims_meter_master WHERE code = ?", strConnectionString, strLogFor, strCode);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in GetMaxTranIdMeterModule: " + ex.Message, strLogFor);
                return "";
            }
        }

        /// <summary>
        /// Keeps the last record id sent for the meter code
        /// </summary>
        public static void InsertIMSMeterMaster(string strCode, string strMaxRecordId, string strName, string strIsActive, string strConnectionString, string strLogFor)
        {
            try
            {
                // Replaces the code's row by delete then insert, stamping updated_on with the
                // local current time.
                ExecuteNonQuery("DELETE FROM idba.ims_meter_master WHERE code = ?", strConnectionString, strLogFor, strCode);
                ExecuteNonQuery("INSERT INTO idba.ims_meter_master (code, max_record_id, name, is_active, updated_on) VALUES (?, ?, ?, ?, ?)",
                    strConnectionString, strLogFor, strCode, strMaxRecordId, strName, strIsActive, DateTime.Now);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in InsertIMSMeterMaster: " + ex.Message, strLogFor);
            }
        }
        #endregion
    }
}
