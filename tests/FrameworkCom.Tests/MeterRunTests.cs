using System.Linq;
using Xunit;

namespace FrameworkCom.Tests
{
    public class MeterRunTests
    {
        [Fact]
        public void RunPostsRecordsKeepsTheLastRecordIdAndSendsOnlyNewerOnesNextTime()
        {
            // Dropping the meter master and the claims above 3 gives every run of this test the
            // same three starting claims.
            StandIn.Sql("DROP TABLE IF EXISTS idba.ims_meter_master");
            StandIn.Sql("DELETE FROM DBA.claim WHERE claim_id > 3");
            using (Vendor objVendor = new Vendor())
            {
                objVendor.Run("ProcessMeterData", "IMS");

                Assert.Equal(new[] { 1, 2, 3 }, objVendor.Posted("tsave").Single()["records"].Select(objRecord => (int)objRecord["record_id"]));
                Assert.Equal("3", DB.GetMaxTranIdMeterModule(StandIn.DBACONNECTION, "CLAIMS", "TEST"));
                Assert.Equal(new object[] { "0", "N" }, StandIn.Rows("SELECT max_record_id, is_active FROM idba.ims_meter_master WHERE code = 'FAX'").Rows[0].ItemArray);

                StandIn.Sql("INSERT INTO DBA.claim VALUES (4, 2, NOW(), 60.00)");
                objVendor.Run("ProcessMeterData", "IMS");

                Assert.Equal(new[] { 4 }, objVendor.Posted("tsave")[1]["records"].Select(objRecord => (int)objRecord["record_id"]));
                Assert.Equal("4", DB.GetMaxTranIdMeterModule(StandIn.DBACONNECTION, "CLAIMS", "TEST"));
            }
        }
    }
}
