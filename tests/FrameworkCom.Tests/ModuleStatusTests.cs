/*
 * Checks GetModuleStatus on rows written straight into idba.ims_master. It expects N with no row,
 * W| with the filled warning message before the grace end, and E| with the common error message
 * after it. It also checks that only one row is kept per code.
 */
using System;
using Xunit;

namespace FrameworkCom.Tests
{
    public class ModuleStatusTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        private static void WriteModule(string strCode, DateTime dtBreachDate, string strWarningMessage)
        {
            string strIdba = StandIn.Idba();
            DB.CreateIMSMaster(strIdba, "TEST");
            DB.AddNewColumnsIMSMaster(strIdba, "TEST");
            // As the expected message shows, purchased is 2 and actual is 5, followed by the
            // breach date and 30 grace days.
            DB.InsertIMSMaster("m-" + strCode, "Providers", "COUNT", "COUNT", "0", "", "2", "5", "Y",
                dtBreachDate.ToString("yyyy-MM-dd HH:mm:ss"), "30", "1", "1", strCode, strWarningMessage, "", strIdba, "TEST");
        }

        [Fact]
        public void GivesNWithoutRowWBeforeGraceDateAndEFromIt()
        {
            Assert.Equal("N", objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "NO_SUCH_MODULE", "0"));

            // Worked case: <LIC_NAME> becomes Providers, <DATE> becomes the breach date plus 30
            // days as MMM dd,yyyy, and the counts become 5 and 2.
            WriteModule("WARNED", DateTime.Now, "<LIC_NAME> off on <DATE>: <ACTUAL_COUNT> of <PURCHASED_COUNT>");
            Assert.Equal("W|Providers off on " + DateTime.Now.AddDays(30).ToString("MMM dd,yyyy") + ": 5 of 2",
                objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "WARNED", "0"));

            // A breach 31 days ago is past the 30-day grace, so the module is reported as E|.
            WriteModule("DISABLED", DateTime.Now.AddDays(-31), "");
            Assert.Equal("E|" + Common.COMMONERRORMSG, objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "DISABLED", "0"));
        }

        [Fact]
        public void RowOfAnotherRunReplacesTheModulesRow()
        {
            WriteModule("REPLACED", DateTime.Now.AddDays(-31), "");
            WriteModule("REPLACED", DateTime.Now, "");
            Assert.StartsWith("W|", objCom.GetModuleStatus(StandIn.ENGINE, StandIn.DATABASE, "REPLACED", "0"));
            Assert.Single(StandIn.Rows("SELECT * FROM idba.ims_master WHERE code = 'REPLACED'").Rows);
        }
    }
}
