/*
 * Gathers shared helpers: host network identity (IPv4 list, first physical MAC), launching an
 * external process, small file read and delete wrappers, Rijndael-256 decryption, tag extraction
 * from response text, an MD5 hex digest and a password lookup sent through the shared objIMS
 * instance. GetIDBAPassword builds an XML request, passes it to objIMS.getData and cuts the
 * password out with GetTagContent. Most methods catch failures and return an empty string, logging
 * through Log.WriteLog only when Log.strLogLevel is "1"; StartProcess logs regardless of that
 * flag, and GetTagContent rethrows to its caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation; 
using System.Net.Sockets; 
using System.Net;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Runtime.Remoting;
using System.Data.OleDb;
using System.IO.Compression;

namespace FrameworkCom
{
    public static class Common
    {
        /// <summary>
        /// Folder holding the executing assembly, found the same way as the log root in Log.
        /// </summary>
        public static string strApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static string sKy = "YOUR-32-CHARACTER-KEY-GOES-HERE!";
        public static string sIV = "YOUR-32-CHARACTER-IV--GOES-HERE!";

        public const string COMMONERRORMSG = "License validation has failed. The feature has been disabled. Please contact accounting/support team to rectify license data and enable the feature.";
        public const string COMMONWARNINGMSG = "License validation has failed. The feature will get disabled on <DATE>. Please contact accounting/support team to rectify license data and avoid any disruptions.";

        /// <summary>
        /// Created once when the class is first used and shared by every call to GetIDBAPassword.
        /// </summary>
        public static IMS objIMS = new IMS();

        /// <summary>
        /// Separator of two codes or two answers (IMS and Drug) in one string
        /// </summary>
        public const string lineSeprator = "\r\n";

        #region GET IP ADDRESS
        /// <summary>
        /// Method to get the ipaddress of the machine
        /// </summary>
        public static string GetIPAddress(string strLogFor)
        {
            string strLocalIP = "";
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());

                foreach (IPAddress ip in hostEntry.AddressList)
                {
                    // Comparing the enum's name keeps only IPv4 entries and skips IPv6 ones.
                    // Matches are joined with commas in the order DNS returns them, so two IPv4
                    // entries give "first,second"; no match gives an empty string.
                    if (Convert.ToString(ip.AddressFamily) == "InterNetwork")
                    {
                        if (strLocalIP.Length == 0)
                            strLocalIP = Convert.ToString(ip);
                        else
                            strLocalIP = strLocalIP + "," + Convert.ToString(ip);
                    }
                }
                return strLocalIP;
            }
            catch (Exception ex)
            {
                // Errors such as a failed DNS lookup give an empty string, the same result as a
                // host with no IPv4 address.
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error getting ip address: " + ex.Message, strLogFor);
                strLocalIP = "";
                return strLocalIP;
            }
        }
        #endregion GET IP ADDRESS

        #region GET MAC ADDRESS
        public static string GetMacAddress(string strLogFor)
        {
            string physicalAddress = "";

            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only interfaces that are up and whose description contains neither "Virtual"
                    // nor "Pseudo" (case-sensitive) qualify; the first with a non-empty hardware
                    // address wins, so the result depends on enumeration order.
                    if (nic.OperationalStatus == OperationalStatus.Up && !((nic.Description.Contains("Virtual")) || (nic.Description.Contains("Pseudo"))))
                    {
                        if (nic.GetPhysicalAddress().ToString() != "")
                        {
                            // PhysicalAddress.ToString gives the bytes as uppercase hex with no
                            // separators, for example 12 characters for a 6-byte address.
                            physicalAddress = nic.GetPhysicalAddress().ToString();
                            break;
                        }
                    }
                }

                return physicalAddress;
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error getting mac address: " + ex.Message, strLogFor);
                physicalAddress = "";
                return physicalAddress;
            }
        }
        #endregion GET MAC ADDRESS

        #region PROCESS START
        /// <summary>
        /// Method to start some external process
        /// </summary>
        public static void StartProcess(string strFileName, string strArguments, bool bIsWait, bool bEnableRaisingEvents, bool bIsHidden, string strWorkingDirectory, string strLogFor)
        {
            Process objProcess = new Process();
            try
            {
                objProcess.EnableRaisingEvents = bEnableRaisingEvents;
                if (bIsHidden == true)
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                else
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                objProcess.StartInfo.FileName = strFileName;
                objProcess.StartInfo.Arguments = strArguments;
                objProcess.StartInfo.WorkingDirectory = strWorkingDirectory;

                // Without bIsWait the method returns right after starting; disposing in finally
                // releases only this handle and does not stop the child process.
                objProcess.Start();
                if (bIsWait == true)
                    objProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                // Any exception here is logged regardless of Log.strLogLevel, unlike the other
                // helpers in this class.
                Log.WriteLog(ex.Message, strLogFor);
            }
            finally
            {
                objProcess.Dispose();
            }
        }
        #endregion PROCESS START

        #region FILE HANDLING METHODS
        /// <summary>
        /// Method to delete single file
        /// </summary>
        public static void DeleteFile(string strFilePath)
        {
            try
            {
                if (System.IO.File.Exists(strFilePath))
                {
                    try
                    {
                        // The attribute reset has its own catch so a failure there still lets the
                        // delete be tried; a delete error is then swallowed by the outer catch.
                        System.IO.File.SetAttributes(strFilePath, System.IO.FileAttributes.Normal);
                    }
                    catch
                    {
                    }
                    System.IO.File.Delete(strFilePath);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the whole file as text, or an empty string on any failure, so a missing file and
        /// an empty file look the same to the caller. StreamReader honors a byte-order mark and
        /// otherwise reads UTF-8.
        /// </summary>
        public static string ReadFile(string strFilePath)
        {
            try
            {
                StreamReader sr = new StreamReader(strFilePath);
                string strRecord = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                return strRecord;
            }
            catch
            {
                return "";
            }
        }
        #endregion FILE HANDLING METHODS

        #region DECRYPT FUNCTION
        /// <summary>
        /// Function to Decrypt using Rijndael 256 crypto
        /// </summary>
        public static string DecryptRJ256(string prm_key, string prm_iv, string prm_text_to_decrypt, string strLogFor)
        {
            try
            {

                RijndaelManaged myRijndael = new RijndaelManaged();
                // Zeros padding is not stripped on decrypt, so any padding bytes come back as NUL
                // characters at the end of the result.
                myRijndael.Padding = PaddingMode.Zeros;
                myRijndael.Mode = CipherMode.CBC;
                // Both key and block are 256 bits, which is Rijndael rather than AES;
                // CreateDecryptor therefore needs a 32-byte key and a 32-byte IV, meaning 32 ASCII
                // characters each, and other lengths throw and end in the empty-string catch.
                myRijndael.KeySize = 256;
                myRijndael.BlockSize = 256;

                byte[] key = System.Text.Encoding.ASCII.GetBytes(prm_key);
                byte[] IV = System.Text.Encoding.ASCII.GetBytes(prm_iv);

                ICryptoTransform decryptor = myRijndael.CreateDecryptor(key, IV);

                byte[] sEncrypted = Convert.FromBase64String(prm_text_to_decrypt);
                // The buffer is one byte longer than the ciphertext; bytes the read leaves
                // unfilled stay zero and are decoded with the rest, so 64 cipher bytes yield a
                // 65-character string ending in NULs.
                byte[] fromEncrypt = new byte[sEncrypted.Length + 1];

                MemoryStream msDecrypt = new MemoryStream(sEncrypted);
                CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

                csDecrypt.Read(fromEncrypt, 0, fromEncrypt.Length);
                return System.Text.Encoding.ASCII.GetString(fromEncrypt);
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in Decrypt: " + ex.Message, strLogFor);
                return "";
            }
        }
        #endregion

        #region GET TAG CONTENT
        //Function to Get tag content inbetween start and End string exclusive
        public static string GetTagContent(string strParseString, string strStartString, string strEndString, Boolean isDecode = true)
        {
            try
            {
                // Takes the text after the first start marker up to the first end marker searched
                // from the beginning: for "<a>xyz</a>" the start is 0+3=3, the end index 6, the
                // length 3, giving "xyz". A missing end marker, or one before the start, gives a
                // negative length and Substring throws; a missing start marker is not detected and
                // the start falls at the marker length minus one.
                string strFinalStr = strParseString.Substring(strParseString.IndexOf(strStartString) + strStartString.Length, strParseString.IndexOf(strEndString) - (strParseString.IndexOf(strStartString) + strStartString.Length));
                if (isDecode == true)
                {
                    // With isDecode the extracted text is read as Base64 and decoded as ASCII;
                    // invalid Base64 throws FormatException.
                    strFinalStr = Encoding.ASCII.GetString(Convert.FromBase64String(strFinalStr));
                    return strFinalStr;
                }
                return strFinalStr;
            }
            catch (Exception ex)
            {
                // Errors go back to the caller, so callers such as GetIDBAPassword need their own
                // catch.
                throw ex;
            }
        }
        #endregion

        #region GET IDBAPASSWORD
        /// <summary>
        /// Function to get IDBA password
        /// </summary>
        public static string GetIDBAPassword(string strBranezaID, string strLogFor)
        {
            try
            {
                // SecurityElement.Escape replaces XML special characters in the ID so it cannot
                // break the request markup; the user name is fixed.
                string strRequestdata = "<Request><CommandType>GET_IMS_PASSWORD_FOR_SYBASE</CommandType><BranezaID>" + System.Security.SecurityElement.Escape(strBranezaID) + "</BranezaID><UserName>idba</UserName></Request>";
                string strResponse = objIMS.getData(strRequestdata);
                // The password is taken from the response as-is, without Base64 decoding; a
                // response lacking the closing tag throws in GetTagContent and ends in the catch
                // below, returning an empty string.
                if (!string.IsNullOrEmpty(strResponse))
                    return GetTagContent(strResponse, "<password>", "</password>", false);
                else
                    return "";
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in getIdba: " + ex.Message, strLogFor);
                return "";
            }
        }
        #endregion

        #region Get Md5 Hash        
        /// <summary>
        /// The caller supplies and owns the MD5 instance; a null input makes UTF8.GetBytes throw,
        /// which returns an empty string.
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, string inputString, string strLogFor)
        {
            try
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(inputString));

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                // Format "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 digest
                // becomes a 32-character string.
                return sBuilder.ToString();
            }
            catch (Exception ex)
            {
                if (Log.strLogLevel == "1")
                    Log.WriteLog("Error in Md5hash: " + ex.Message, strLogFor);
                return "";
            }
        }
        #endregion
    }
}
