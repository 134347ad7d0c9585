// Stand-in for the vendor's web services, which command the customers' machines and can't be had here.
// VendorServer.exe [prefix] [data folder]: an HttpListener on 127.0.0.1 (http://127.0.0.1:8089/ unless given) that answers
//   .../apps.php      the SOAP call getData: GET_IMS_PASSWORD_FOR_SYBASE gives <password>, the client's idba password from
//                     idba.txt encrypted as FrameworkCom's Common.DecryptRJ256 reads it; a client it doesn't know gets none
//   .../config        the licence items of licenses.json            .../save    takes the licence run's results
//   .../tconfig       the meter items of meters.json                .../tsave   takes meter records, answers their max record id
//   COMMAND=GET_DB_CHANGES (posted to any other path) the changes of dbchanges.json; COMMAND=ACK_DB_CHANGES takes the acknowledgement
// Its data files are read from the data folder (data beside the exe unless given) on every call; each request it takes is
// appended as one JSON line to posted/<name>.jsonl in that folder, where a run or a test can read it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorServer
{
    public static class Program
    {
        private const string KEY = "YOUR-32-CHARACTER-KEY-GOES-HERE!";
        private const string IV = "YOUR-32-CHARACTER-IV--GOES-HERE!";

        private static string strDataPath;
        private static int iTransaction;
        private static readonly Dictionary<string, long> dicMaxRecordId = new Dictionary<string, long>();

        public static void Main(string[] args)
        {
            string strPrefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
            strDataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Directory.CreateDirectory(Path.Combine(strDataPath, "posted"));

            HttpListener objListener = new HttpListener();
            objListener.Prefixes.Add(strPrefix);
            objListener.Start();
            Console.WriteLine("VendorServer at " + strPrefix + " on " + strDataPath);
            while (true)
            {
                HttpListenerContext objContext = objListener.GetContext();
                string strAnswer;
                try
                {
                    strAnswer = Answer(objContext.Request);
                }
                catch (Exception ex)
                {
                    objContext.Response.StatusCode = 500;
                    strAnswer = ex.Message;
                }
                byte[] bAnswer = Encoding.UTF8.GetBytes(strAnswer);
                objContext.Response.ContentType = strAnswer.StartsWith("<") ? "text/xml; charset=utf-8" : "application/json";
                objContext.Response.OutputStream.Write(bAnswer, 0, bAnswer.Length);
                objContext.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest objRequest)
        {
            string strBody;
            using (StreamReader objReader = new StreamReader(objRequest.InputStream, Encoding.UTF8))
                strBody = objReader.ReadToEnd();
            string strPath = objRequest.Url.AbsolutePath.TrimEnd('/');

            if (strPath.EndsWith("apps.php"))
                return GetData(strBody);
            if (objRequest.HttpMethod != "POST")
                return "{\"success\": true}";
            if (strPath.EndsWith("/save") || strPath.EndsWith("/tsave"))
            {
                JObject objPosted = JObject.Parse(strBody);
                Keep(strPath.Substring(strPath.LastIndexOf('/') + 1), objPosted);
                return strPath.EndsWith("/save") ? Success(new JObject()) : Success(new JObject { { "max_record_id", Convert.ToString(SaveMaxRecordId(objPosted)) } });
            }

            NameValueCollection objForm = HttpUtility.ParseQueryString(strBody);
            JObject objFields = new JObject();
            foreach (string strKey in objForm.AllKeys)
                objFields[strKey] = objForm[strKey];

            if (strPath.EndsWith("/config") || strPath.EndsWith("/tconfig"))
            {
                Keep(strPath.Substring(strPath.LastIndexOf('/') + 1), objFields);
                return strPath.EndsWith("/config") ? Success(ReadData("licenses.json")) : Success(MeterItems());
            }

            Keep(objForm["COMMAND"] ?? "unknown", objFields);
            if (objForm["COMMAND"] == "GET_DB_CHANGES")
            {
                JArray objChanges = (JArray)ReadData("dbchanges.json")["changes"];
                foreach (JObject objChange in objChanges)
                    objChange["braneza_id"] = objForm["BRANEZA_ID"];
                return new JObject { { "code", "1" }, { "description", "OK" }, { "tran_id", NextTransaction() }, { "response", objChanges } }.ToString();
            }
            if (objForm["COMMAND"] == "ACK_DB_CHANGES")
                return new JObject { { "code", "1" }, { "description", "Acknowledged" } }.ToString();
            return new JObject { { "success", false }, { "error", "unknown request" }, { "Errors", new JObject { { "ErrorCode", "400" }, { "ErrorString", "unknown request" } } } }.ToString();
        }

        #region apps.php
        private static string GetData(string strEnvelope)
        {
            Match objData = Regex.Match(strEnvelope, @"<(\w+:)?data[^>]*>(.*?)</(\w+:)?data>", RegexOptions.Singleline);
            string strRequest = HttpUtility.HtmlDecode(objData.Groups[2].Value);
            Keep("apps", new JObject { { "request", strRequest } });

            string strResponse = "<Response><error>Unknown request</error></Response>";
            if (Tag(strRequest, "CommandType") == "GET_IMS_PASSWORD_FOR_SYBASE")
            {
                string strPassword = File.ReadAllLines(Path.Combine(strDataPath, "idba.txt"))
                    .Where(strLine => strLine.StartsWith(Tag(strRequest, "BranezaID") + "="))
                    .Select(strLine => strLine.Substring(strLine.IndexOf('=') + 1)).FirstOrDefault();
                strResponse = strPassword == null ? "<Response><error>Unknown client</error></Response>"
                    : "<Response><password>" + Encrypt(strPassword) + "</password></Response>";
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<getDataResponse xmlns=\"urn:apps\"><return>" + SecurityElement.Escape(strResponse) + "</return></getDataResponse></soap:Body></soap:Envelope>";
        }

        private static string Tag(string strXml, string strTag)
        {
            Match objTag = Regex.Match(strXml, "<" + strTag + ">(.*?)</" + strTag + ">", RegexOptions.Singleline);
            return objTag.Success ? HttpUtility.HtmlDecode(objTag.Groups[1].Value) : "";
        }

        /// <summary>
        /// Rijndael with a 256-bit block, zero padding, CBC, the key and IV that Common.DecryptRJ256 decrypts with
        /// </summary>
        private static string Encrypt(string strText)
        {
            RijndaelManaged objRijndael = new RijndaelManaged { Padding = PaddingMode.Zeros, Mode = CipherMode.CBC, KeySize = 256, BlockSize = 256 };
            ICryptoTransform objEncryptor = objRijndael.CreateEncryptor(Encoding.ASCII.GetBytes(KEY), Encoding.ASCII.GetBytes(IV));
            byte[] bText = Encoding.ASCII.GetBytes(strText);
            return Convert.ToBase64String(objEncryptor.TransformFinalBlock(bText, 0, bText.Length));
        }
        #endregion

        #region Licence and meter server
        private static JObject MeterItems()
        {
            JObject objData = ReadData("meters.json");
            foreach (JObject objItem in (JArray)objData["items"])
            {
                long lMax;
                dicMaxRecordId.TryGetValue(Convert.ToString(objItem["id"]), out lMax);
                objItem["max_record_id"] = Convert.ToString(lMax);
            }
            return objData;
        }

        /// <summary>
        /// Keeps the largest record_id of the records posted for the item; answers it, or the one kept when none came
        /// </summary>
        private static long SaveMaxRecordId(JObject objPosted)
        {
            string strItemId = Convert.ToString(objPosted["item_id"]);
            long lMax;
            dicMaxRecordId.TryGetValue(strItemId, out lMax);
            foreach (JToken objRecord in (JArray)objPosted["records"])
                lMax = Math.Max(lMax, Convert.ToInt64(objRecord["record_id"]));
            dicMaxRecordId[strItemId] = lMax;
            return lMax;
        }
        #endregion

        private static JObject ReadData(string strFile)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(strDataPath, strFile)));
        }

        private static string Success(JObject objData)
        {
            objData["transaction_id"] = NextTransaction();
            return new JObject { { "success", true }, { "data", objData } }.ToString();
        }

        private static string NextTransaction()
        {
            return "T" + ++iTransaction;
        }

        private static void Keep(string strName, JObject objPosted)
        {
            File.AppendAllText(Path.Combine(strDataPath, "posted", strName + ".jsonl"), objPosted.ToString(Formatting.None) + "\n");
        }
    }
}
