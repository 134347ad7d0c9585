/*
 * Exercises FrameworkCom_Class's insert, update and delete of report-for-sale licences against
 * idba.provider_licenses, and checks each result by reading the row back through StandIn. xUnit
 * builds a new instance for every test, so the constructor empties the table each time and every
 * test seeds its own rows with a direct INSERT.
 */
using Xunit;

namespace FrameworkCom.Tests
{
    public class ReportForSaleTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        public ReportForSaleTests()
        {
            StandIn.Sql("DELETE FROM idba.provider_licenses");
        }

        /// <summary>
        /// Returns the first matching row's lic_type, lic_key and active joined by spaces, such as
        /// "RPT KEY-1 Y", or "none" when there is no row, so one comparison checks both existence
        /// and content.
        /// </summary>
        private static string Row(string strEmpId)
        {
            System.Data.DataTable dtRows = StandIn.Rows("SELECT lic_type, lic_key, active FROM idba.provider_licenses WHERE empid = ?", strEmpId);
            return dtRows.Rows.Count == 0 ? "none" : string.Join(" ", dtRows.Rows[0].ItemArray);
        }

        [Fact]
        public void InsertWritesTheProviderLicence()
        {
            Assert.Equal(1, objCom.InsertReportForSale(new[] { "CLIENT1", StandIn.ENGINE, StandIn.DATABASE, "E100", "RPT", "KEY-1", "Y" }));
            Assert.Equal("RPT KEY-1 Y", Row("E100"));
        }

        [Fact]
        public void UpdateChangesKeyAndActive()
        {
            StandIn.Sql("INSERT INTO idba.provider_licenses VALUES ('E200', 'RPT', 'KEY-1', 'Y')");
            // Update's parameters differ in order from insert's: the new key comes before the
            // employee id, and the active flag is last.
            Assert.Equal(1, objCom.UpdateReportForSale(new[] { "CLIENT1", StandIn.ENGINE, StandIn.DATABASE, "KEY-2", "E200", "N" }));
            Assert.Equal("RPT KEY-2 N", Row("E200"));
        }

        [Fact]
        public void DeleteRemovesTheProviderLicence()
        {
            StandIn.Sql("INSERT INTO idba.provider_licenses VALUES ('E300', 'RPT', 'KEY-1', 'Y')");
            Assert.Equal(1, objCom.DeleteReportForSale(new[] { "CLIENT1", StandIn.ENGINE, StandIn.DATABASE, "E300", "RPT" }));
            Assert.Equal("none", Row("E300"));
        }

        [Fact]
        public void WrongParameterCountAndUnknownClientGiveMinusOne()
        {
            // Both a four-element array and the unknown client CLIENT9 return -1, and the Row
            // check below confirms that neither call wrote a row.
            Assert.Equal(-1, objCom.InsertReportForSale(new[] { "CLIENT1", StandIn.ENGINE, StandIn.DATABASE, "E400" }));
            Assert.Equal(-1, objCom.InsertReportForSale(new[] { "CLIENT9", StandIn.ENGINE, StandIn.DATABASE, "E400", "RPT", "KEY-1", "Y" }));
            Assert.Equal("none", Row("E400"));
        }
    }
}
