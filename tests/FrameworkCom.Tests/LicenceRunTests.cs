using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Reflection;
using System.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkCom.Tests
{
    public class LicenceRunTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test and
        /// removes the master table, the ims_date column and parameter 57 that an earlier run
        /// leaves.
        /// </summary>
        public LicenceRunTests()
        {
            StandIn.Sql("DROP TABLE IF EXISTS idba.ims_master");
            StandIn.Sql("ALTER TABLE DBA.database_information DROP COLUMN IF EXISTS ims_date");
            StandIn.Sql("DELETE FROM DBA.system_parameter WHERE param_id = '57'");
        }

        [Fact]
        public void RunJudgesBreachesWritesTheIMSMasterPostsResultsAndIsSkippedWithin24Hours()
        {
            using (Vendor objVendor = new Vendor())
            {
                objVendor.Run("StartDataProcess", "SCHEDULER");

                // PROV is expected breached, with a warning status, and BIGCLAIM not breached,
                // giving N; the config request is expected to carry the client id.
                Assert.StartsWith("W|", objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "PROV", "0"));
                Assert.Equal("N", objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "BIGCLAIM", "0"));
                Assert.Equal("CLIENT1", objVendor.Posted("config").Single()["client_id"]);
                JObject objSaved = objVendor.Posted("save").Single();
                // Per licence, the save body carries the breach flag, the actual value of each
                // attribute and each query's result.
                JObject objProviders = objSaved["licenses"].Cast<JObject>().Single(objLicense => (string)objLicense["code"] == "PROV");
                Assert.True((bool)objProviders["breach_status"]);
                Assert.Equal(2, (int)objProviders["actual"]["COUNT"]);
                Assert.Contains("Dr. Adams", (string)objProviders["queries"]["DETAIL"]["result"]);
                Assert.Equal("Y", DB.GetSystemParameter("57", StandIn.DBACONNECTION, "TEST"));
                Assert.NotEqual("", DB.GetLastCheckDate(StandIn.DBACONNECTION, "TEST"));

                // A second SCHEDULER run right after the first is expected to post no new config
                // request, while an IMS run still goes through and posts a second save.
                objVendor.Run("StartDataProcess", "SCHEDULER");
                Assert.Single(objVendor.Posted("config"));

                objVendor.Run("StartDataProcess", "IMS");
                Assert.Equal(2, objVendor.Posted("save").Length);
                // The rerun replaces PROV's row in ims_master instead of adding a second one.
                Assert.Single(StandIn.Rows("SELECT * FROM idba.ims_master WHERE code = 'PROV'").Rows);
            }
        }

        [Fact]
        public void BreachRulesCompareTheActualValueWithAllowanceAndPurchased()
        {
            using (Vendor objVendor = new Vendor())
            {
                JObject objLicenses = JObject.Parse(File.ReadAllText(Path.Combine(objVendor.strDataPath, "licenses.json")));
                JArray objItems = new JArray();
                // code, attribute, exception (over 0: allowance checked first), allowance, purchased, SELECT query, breach expected
                object[][] objCases =
                {
                    new object[] { "COUNT_UNPAID", "COUNT", "0", "", "0", "SELECT COUNT(*) FROM DBA.provider", "Y" },
                    new object[] { "COUNT_PAID", "COUNT", "0", "", "3", "SELECT COUNT(*) FROM DBA.provider", "N" },
                    new object[] { "COUNT_ALLOWED", "COUNT", "1", "5", "0", "SELECT COUNT(*) FROM DBA.provider", "N" },
                    new object[] { "COUNT_OVER_ALLOWANCE", "COUNT", "1", "2", "0", "SELECT COUNT(*) FROM DBA.provider", "Y" },
                    new object[] { "DATE_AFTER", "DATE", "0", "", "2026-01-01", "SELECT MAX(claim_date) FROM DBA.claim", "Y" },
                    new object[] { "DATE_ALLOWED", "DATE", "1", "2999-01-01", "2026-01-01", "SELECT MAX(claim_date) FROM DBA.claim", "N" },
                    new object[] { "STRING_OTHER", "STRING", "0", "", "Standard", "SELECT 'Enterprise'", "Y" },
                    new object[] { "STRING_SAME", "STRING", "0", "", "enterprise", "SELECT 'Enterprise'", "N" },
                    new object[] { "STRING_ALLOWED", "STRING", "1", "Enterprise", "Standard", "SELECT 'Enterprise'", "N" },
                    new object[] { "BOOLEAN_UNUSED", "BOOLEAN", "0", "", "0", "SELECT 'N'", "N" },
                };
                // Each case clones the first licence of licenses.json and overrides only the
                // fields under test; its single SELECT query gives the actual value.
                foreach (object[] objCase in objCases)
                {
                    JObject objItem = (JObject)objLicenses["licenses"][0].DeepClone();
                    objItem["id"] = objItem["code"] = objItem["name"] = (string)objCase[0];
                    objItem["attributes"] = new JArray(objCase[1]);
                    objItem["exception"] = (string)objCase[2];
                    objItem["allowance"] = new JObject { { (string)objCase[1], (string)objCase[3] } };
                    objItem["purchased"] = new JObject { { (string)objCase[1], (string)objCase[4] } };
                    objItem["queries"] = new JObject { { "SELECT", new JObject { { "id", "1" }, { "query", (string)objCase[5] } } } };
                    objItems.Add(objItem);
                }
                objLicenses["licenses"] = objItems;
                File.WriteAllText(Path.Combine(objVendor.strDataPath, "licenses.json"), objLicenses.ToString());

                // Expected by the cases: the same provider count breaches purchased 0 and
                // allowance 2 but not purchased 3 or allowance 5; STRING compares without regard
                // to case; a BOOLEAN answer of N is no breach.
                objVendor.Run("StartDataProcess", "IMS");

                // The code is put on both sides so that a failing assertion names its case.
                foreach (object[] objCase in objCases)
                    Assert.Equal(objCase[0] + " " + objCase[6], objCase[0] + " " + StandIn.Rows("SELECT is_br FROM idba.ims_master WHERE code = ?", objCase[0]).Rows[0][0]);
            }
        }

        [Fact]
        public void ServerDetailsOfDbsvcOutputWrittenInTheWorkingDirectoryGiveTheEngineAndDatabase()
        {
            // A fresh temporary directory serves as the working directory where the dbsvc output
            // is written and then read.
            string strDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(strDirectory);
            File.WriteAllText(Path.Combine(strDirectory, "dbsvc.txt"), "SQL Anywhere Service Utility Version 17.0.10.6285\r\n" +
                "  Service Name: SQLANYs_IMS\r\n  Display Name: SQL Anywhere - IMS\r\n  Service Type: Network server\r\n" +
                "  Service group: SQLANYServer\r\n  Start Type: Automatic\r\n  Service command line options:\r\n" +
                "    -n ims_engine -x tcpip -c 25p \"C:/IMS/Data/ims_db.db\"\r\n");
            ServiceController objService = new ServiceController("SQLANYs_IMS");
            // Mono's ServiceController has no service to ask for its display name: it is set as Windows would answer it
            typeof(ServiceController).GetField("_displayName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(objService, "SQL Anywhere - IMS");
            Log.strLogLevel = "0";
            Vendor.Call(objCom, "SetupData", "TEST");

            // cp stands in for cmd.exe running dbsvc: it writes the output file under the working directory given
            Common.StartProcess("cp", "dbsvc.txt ServerDetail.txt", true, false, true, strDirectory, "TEST");

            Vendor.Call(null, "GetServerDetails", Path.Combine(strDirectory, "ServerDetail.txt"), 0, objService, false);

            DataRow rowServer = ((DataTable)Vendor.GetField("dtDBList")).Rows[0];
            // The expected row holds the engine named after -n and the database file's name
            // without folder or .db extension.
            Assert.Equal(new object[] { "IMS, IMS", "Sybase16", "ims_engine", "ims_db" }, rowServer.ItemArray);
        }
    }
}
