using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkCom.Tests
{
    public class DbChangesRunTests
    {
        [Fact]
        public void ChangeIsAppliedRecordedAndAcknowledgedOnceAndAFailedOneIsNotRecorded()
        {
            // Clearing the header and the IMSFax version makes every change look new, and lets the
            // version check prove that a change ran.
            StandIn.Sql("DELETE FROM DBA.db_change_header");
            StandIn.Sql("DELETE FROM DBA.utility_version WHERE utility_name = 'IMSFax'");
            using (Vendor objVendor = new Vendor())
            {
                string strChangesFile = Path.Combine(objVendor.strDataPath, "dbchanges.json");
                JObject objChanges = JObject.Parse(File.ReadAllText(strChangesFile));
                ((JArray)objChanges["changes"]).Add(new JObject { { "build_date", "2026-06-01" }, { "query_id", "Q101" }, { "sql_query", "INSERT INTO DBA.no_such_table VALUES (1)" } });
                File.WriteAllText(strChangesFile, objChanges.ToString());

                objVendor.Run("ProcessDbChangeExecution", "");

                Assert.Equal("1.0.0", DB.GetUtilityVersion(StandIn.ENGINE, StandIn.DATABASE, "IMSFax", "TEST"));
                Assert.True(DB.DbChangeExistsInHeader("Q100", "IMSFramework", StandIn.DBACONNECTION, "TEST"));
                Assert.False(DB.DbChangeExistsInHeader("Q101", "IMSFramework", StandIn.DBACONNECTION, "TEST"));
                // A single ACK is expected, listing the applied Q100 with code 1 and the failed
                // Q101 with -1, so failures are acknowledged too.
                JArray objAck = JArray.Parse((string)objVendor.Posted("ACK_DB_CHANGES").Single()["ACK"]);
                Assert.Equal(new[] { "Q100 SUCCESS 1", "Q101 FAILURE -1" }, objAck.Select(objItem => objItem["QUERY_ID"] + " " + objItem["STATUS"] + " " + objItem["CODE"]));
                Assert.Equal("CLIENT1", (string)objVendor.Posted("GET_DB_CHANGES").Single()["BRANEZA_ID"]);

                objVendor.Run("ProcessDbChangeExecution", "");

                // On the second run Q100 is not sent again because the header holds it, while the
                // unrecorded Q101 is tried and acknowledged once more.
                objAck = JArray.Parse((string)objVendor.Posted("ACK_DB_CHANGES")[1]["ACK"]);
                Assert.Equal(new[] { "Q101" }, objAck.Select(objItem => (string)objItem["QUERY_ID"]));
            }
        }

        [Fact]
        public void WithoutIdbaPasswordTheRunAsksAppsPhpWithTheClientIdKeepsItAndAppliesTheChange()
        {
            string strIdbaPassword = DB.GetIdbaPass(StandIn.DBACONNECTION, "TEST");
            StandIn.Sql("DELETE FROM DBA.db_change_header");
            StandIn.Sql("DELETE FROM DBA.utility_version WHERE utility_name = 'IMSFax'");
            // With parameter 23 gone, the run is expected to get the password back from apps.php,
            // keep it and still apply the change; the finally block restores the row either way.
            StandIn.Sql("DELETE FROM DBA.system_parameter WHERE param_id = '23'");
            try
            {
                using (Vendor objVendor = new Vendor())
                {
                    objVendor.Run("ProcessDbChangeExecution", "");
                }

                Assert.Equal(strIdbaPassword, DB.GetIdbaPass(StandIn.DBACONNECTION, "TEST"));
                Assert.Equal("1.0.0", DB.GetUtilityVersion(StandIn.ENGINE, StandIn.DATABASE, "IMSFax", "TEST"));
            }
            finally
            {
                DB.Insert23Param(strIdbaPassword, StandIn.DBACONNECTION, "TEST");
            }
        }
    }
}
