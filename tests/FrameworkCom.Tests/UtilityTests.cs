/*
 * Checks the lookup of a utility's version and the recording of utility installations in
 * DBA.utility_installation, reading the stored results back through StandIn.
 */
using System;
using Xunit;

namespace FrameworkCom.Tests
{
    public class UtilityTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        [Fact]
        public void GivesTheUtilitysVersionAndBlankForAnUnknownOne()
        {
            Assert.Equal("3.2.1", objCom.GetUtilityVersion(StandIn.ENGINE, StandIn.DATABASE, "IMSBackup", "0"));
            // An unknown utility name gives an empty string, not null.
            Assert.Equal("", objCom.GetUtilityVersion(StandIn.ENGINE, StandIn.DATABASE, "NoSuchUtility", "0"));
        }

        [Fact]
        public void InstallationIsRecordedForThisMachineThenInactivatedOnce()
        {
            // Clears earlier rows for this utility so that the insert and the first-row reads
            // below start from a known state.
            StandIn.Sql("DELETE FROM DBA.utility_installation WHERE utility_name = 'IMSScheduler'");

            Assert.Equal(1, objCom.InsertUtilityInstallationInfo("IMSScheduler", "1.0.7", StandIn.ENGINE, StandIn.DATABASE, true, "0"));
            Assert.Equal("Y", StandIn.Rows("SELECT is_active FROM DBA.utility_installation WHERE utility_name = 'IMSScheduler' AND machine_name = ?",
                Environment.MachineName).Rows[0][0]);

            Assert.Equal(1, objCom.InactivateUtilityInstallInfo("IMSScheduler", "1.0.7", StandIn.ENGINE, StandIn.DATABASE, "0"));
            Assert.Equal("N", StandIn.Rows("SELECT is_active FROM DBA.utility_installation WHERE utility_name = 'IMSScheduler'").Rows[0][0]);
            // A second inactivation is expected to return 0 once the row is already inactive.
            Assert.Equal(0, objCom.InactivateUtilityInstallInfo("IMSScheduler", "1.0.7", StandIn.ENGINE, StandIn.DATABASE, "0"));
        }
    }
}
