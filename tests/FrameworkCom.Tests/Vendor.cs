using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FrameworkCom.Tests
{
    /// <summary>
    /// A VendorServer of the test's own, on its own port and a copy of the stand-in's data files
    /// </summary>
    public sealed class Vendor : IDisposable
    {
        public readonly string strUrl;
        /// <summary>
        /// Each instance gets its own data directory, so posted files never mix between tests.
        /// </summary>
        public readonly string strDataPath = Path.Combine(Path.GetTempPath(), "vendor-" + Guid.NewGuid());
        private readonly Process objProcess;

        public Vendor()
        {
            string strBinPath = Path.GetDirectoryName(typeof(Vendor).Assembly.Location);
            Directory.CreateDirectory(strDataPath);
            // The data files are copied because tests rewrite dbchanges.json and licenses.json.
            foreach (string strFile in Directory.GetFiles(Path.Combine(strBinPath, "data")))
                File.Copy(strFile, Path.Combine(strDataPath, Path.GetFileName(strFile)));

            // Port 0 makes the OS pick a free port. The listener is stopped so the server process
            // can bind that port.
            TcpListener objPort = new TcpListener(IPAddress.Loopback, 0);
            objPort.Start();
            strUrl = "http://127.0.0.1:" + ((IPEndPoint)objPort.LocalEndpoint).Port + "/";
            objPort.Stop();

            objProcess = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(strBinPath, "VendorServer.exe") + "\" " + strUrl + " \"" + strDataPath + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the server writes its first output line, which is taken to mean it
            // is listening.
            objProcess.StandardOutput.ReadLine();
        }

        /// <summary>
        /// What was posted to the named endpoint or command, oldest first
        /// </summary>
        public JObject[] Posted(string strName)
        {
            string strFile = Path.Combine(strDataPath, "posted", strName + ".jsonl");
            // Each line of the file is one JSON object. No file means nothing was posted yet, so
            // the result is an empty array.
            return File.Exists(strFile) ? File.ReadAllLines(strFile).Select(JObject.Parse).ToArray() : new JObject[0];
        }

        public void Dispose()
        {
            // The test waits for exit so the port is released before the next test starts a
            // server.
            objProcess.Kill();
            objProcess.WaitForExit();
        }

        /// <summary>
        /// Runs a run as its public method does, on the stand-in database: service discovery finds none under Mono,
        /// so the database's row is added to dtDBList before the run method is called
        /// </summary>
        public void Run(string strRunMethod, string strTrigger)
        {
            FrameworkCom_Class objCom = new FrameworkCom_Class();
            // These are static fields, so each run overwrites what an earlier test left there.
            SetField("triggerName", strTrigger);
            SetField("urlToCall", strUrl + "ims");
            SetField("PRODUCTNAME", "IMS");
            Log.strLogLevel = "0";
            Call(objCom, "SetupData", "TEST");
            ((DataTable)GetField("dtDBList")).Rows.Add("IMS service, IMS", "Sybase17", StandIn.ENGINE, StandIn.DATABASE);
            Call(objCom, strRunMethod);
        }

        public static object Call(object objTarget, string strMethod, params object[] objArguments)
        {
            // Only non-public methods are found, so a public name or a typo gives null and a
            // NullReferenceException. A static method takes a null target. Exceptions arrive
            // wrapped in TargetInvocationException.
            return typeof(FrameworkCom_Class).GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(objTarget, objArguments);
        }

        public static object GetField(string strField)
        {
            // Only non-public static fields are found, read with a null target.
            return typeof(FrameworkCom_Class).GetField(strField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static void SetField(string strField, object objValue)
        {
            typeof(FrameworkCom_Class).GetField(strField, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, objValue);
        }
    }
}
