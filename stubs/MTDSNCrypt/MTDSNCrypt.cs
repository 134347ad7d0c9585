// Stand-in for the vendor's MTDSNCrypt credential library (a sign-in service that can't be had here).
// It answers the credentials that its own store, MTDSNCrypt.store beside this assembly, holds for a BranezaID.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

public class MTDSNCrypt
{
    #region Const
    /// <summary>
    /// Separator of the IMS and Drug parts of one answer, the same as FrameworkCom's Common.lineSeprator
    /// </summary>
    private const string LINESEPRATOR = "\r\n";
    private static readonly string STOREPATH = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MTDSNCrypt.store");
    #endregion

    /// <summary>
    /// Path of the licence file of the calling program
    /// </summary>
    public string IMSLICPath { get; set; }

    #region Credential Methods
    /// <summary>
    /// Checks the DBA password of the client by opening the DBA connection string with it, answers {"1", password} or {code, reason}
    /// </summary>
    public string[] GetConnectionUsernamePassword(string strDBAConnectionString, string strBranezaID, string strIPs, string strMacAddress, string strDomainName,
        string strMachineName, string strApplicationName, string strApplicationPath, string strIMSConnectionString, string strIDBAConnectionString)
    {
        Dictionary<string, string> dicClient = FindClient(strBranezaID, "");
        if (dicClient == null || !dicClient.ContainsKey("PASSWORD"))
        {
            return new string[] { "-2", "No credentials for BranezaID " + strBranezaID };
        }

        try
        {
            using (OdbcConnection objConnection = new OdbcConnection(strDBAConnectionString.Replace("{PASSWORD}", dicClient["PASSWORD"])))
            {
                objConnection.Open();
            }
            return new string[] { "1", dicClient["PASSWORD"] };
        }
        catch (Exception ex)
        {
            return new string[] { "-2", "DBA login failed: " + ex.Message };
        }
    }

    /// <summary>
    /// Fills the {NAME} fields of the IMS and Drug connection templates from the store, found by BranezaID or else by url;
    /// answers the two codes and the two connection strings (or reasons), each pair joined by the line separator
    /// </summary>
    public string[] GetConnectionDetail(string strIMSTemplate, string strBranezaID, string strIPs, string strMacAddress, string strDomainName,
        string strMachineName, string strApplicationName, string strUrl, string strDrugTemplate)
    {
        Dictionary<string, string> dicClient = FindClient(strBranezaID, strUrl);
        string[] strIMS = FillTemplate(strIMSTemplate, dicClient, "");
        string[] strDrug = FillTemplate(strDrugTemplate, dicClient, "DRUG");
        return new string[] { strIMS[0] + LINESEPRATOR + strDrug[0], strIMS[1] + LINESEPRATOR + strDrug[1] };
    }

    /// <summary>
    /// SQL Anywhere's DBA authority has no counterpart on the stand-in database: nothing to grant
    /// </summary>
    public void GrantDBA(string strConnectionString, string strVersion)
    {
    }

    /// <summary>
    /// SQL Anywhere's DBA authority has no counterpart on the stand-in database: nothing to revoke
    /// </summary>
    public void RevokeDBA(string strConnectionString, string strVersion)
    {
    }
    #endregion

    #region Store
    private static string[] FillTemplate(string strTemplate, Dictionary<string, string> dicClient, string strPrefix)
    {
        if (dicClient == null)
        {
            return new string[] { "-2", "Client not found" };
        }
        if (!dicClient.ContainsKey(strPrefix + "PASSWORD"))
        {
            return new string[] { "-2", "No " + (strPrefix == "" ? "IMS" : "Drug") + " credentials" };
        }
        string strFilled = Regex.Replace(strTemplate, @"\{([A-Z]+)\}", m => dicClient.ContainsKey(m.Groups[1].Value) ? dicClient[m.Groups[1].Value] : m.Value);
        return new string[] { "1", strFilled };
    }

    private static Dictionary<string, string> FindClient(string strBranezaID, string strUrl)
    {
        List<Dictionary<string, string>> lstClients = new List<Dictionary<string, string>>();
        foreach (string strLine in File.ReadAllLines(STOREPATH))
        {
            string strTrimmed = strLine.Trim();
            if (strTrimmed.StartsWith("["))
            {
                lstClients.Add(new Dictionary<string, string>() { { "BRANEZAID", strTrimmed.Trim('[', ']') } });
            }
            else if (lstClients.Count > 0 && strTrimmed.Contains("=") && !strTrimmed.StartsWith("#"))
            {
                lstClients[lstClients.Count - 1][strTrimmed.Substring(0, strTrimmed.IndexOf('='))] = strTrimmed.Substring(strTrimmed.IndexOf('=') + 1);
            }
        }
        return lstClients.Find(dicClient => dicClient["BRANEZAID"] == strBranezaID ||
            (strBranezaID == "" && dicClient.ContainsKey("URL") && dicClient["URL"] == strUrl));
    }
    #endregion
}
