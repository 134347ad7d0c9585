using System;
using Xunit;

namespace FrameworkCom.Tests
{
    public class CredentialTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        [Fact]
        public void DBAPasswordOfTheDatabasesClientForImsAndPortal()
        {
            Assert.Equal(new[] { "1", "DbaSecret1||dba" }, objCom.GetDBAPassword("ims", "0", StandIn.ENGINE, StandIn.DATABASE));
            // The portal kind takes a fifth, link argument and is expected to give the same answer
            // as ims.
            Assert.Equal(new[] { "1", "DbaSecret1||dba" }, objCom.GetDBAPassword("portal", "0", StandIn.ENGINE, StandIn.DATABASE, "TCPIP{HOST=127.0.0.1}"));
        }

        [Fact]
        public void IMSAndDrugCredentialsByDatabaseAndByBranezaID()
        {
            Assert.Equal(new[] { "1" + Common.lineSeprator + "1", "DbaSecret1||dba" + Common.lineSeprator + "DrugSecret1||dba" },
                objCom.GetDBAPasswordWithDrugData("ims", "0", StandIn.ENGINE, StandIn.DATABASE));

            // With engine and database blank and a BranezaID given, the second element holds the
            // two filled connection strings rather than passwords; splitting on the separator
            // gives IMS first and Drug second.
            string[] strAnswers = objCom.GetDBAPasswordWithDrugData("ims", "0", "", "", "", "CLIENT1")[1].Split(new[] { Common.lineSeprator }, StringSplitOptions.None);
            Assert.StartsWith("Driver=MariaDB Unicode; ENG=ims_engine ; uid=dba; pwd=DbaSecret1;", strAnswers[0]);
            Assert.StartsWith("Driver=MariaDB Unicode; ENG=drug_engine ; uid=dba; pwd=DrugSecret1;", strAnswers[1]);
        }

        [Fact]
        public void ErrorCodesForBlankClientIdArgumentsOfNoBranchAndAnException()
        {
            Assert.Equal("-6", objCom.GetDBAPassword("other", "0", StandIn.ENGINE, StandIn.DATABASE)[0]);
            Assert.Equal("-6" + Common.lineSeprator + "-6", objCom.GetDBAPasswordWithDrugData("ims", "0", StandIn.ENGINE, "")[0]);
            Assert.Equal("-7", objCom.GetDBAPassword(null, "0", StandIn.ENGINE, StandIn.DATABASE)[0]);

            // Renaming parameter 44 out of the way is expected to give -3 with "BranezaID is
            // blank"; the finally block renames it back so later tests still find the row.
            StandIn.Sql("UPDATE DBA.system_parameter SET param_id = '44-moved' WHERE param_id = '44'");
            try
            {
                Assert.Equal(new[] { "-3", "BranezaID is blank" }, objCom.GetDBAPassword("ims", "0", StandIn.ENGINE, StandIn.DATABASE));
                Assert.Equal("-3" + Common.lineSeprator + "-3", objCom.GetDBAPasswordWithDrugData("ims", "0", StandIn.ENGINE, StandIn.DATABASE)[0]);
            }
            finally
            {
                StandIn.Sql("UPDATE DBA.system_parameter SET param_id = '44' WHERE param_id = '44-moved'");
            }
        }
    }
}
