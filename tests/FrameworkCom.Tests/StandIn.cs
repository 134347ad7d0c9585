/*
 * Gives tests the engine and database names, an IDBA connection for CLIENT1, and SQL run over the
 * dba connection with its parameters passed on to DB. Parallel test runs are turned off for the
 * whole assembly, so tests sharing these tables don't interleave.
 */
using System;
using System.Data;
using FrameworkCom;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrameworkCom.Tests
{
    /// <summary>
    /// The stand-in database that stubs/start.sh loads: its connections, and SQL run as its dba
    /// </summary>
    public static class StandIn
    {
        public const string ENGINE = "ims_engine";
        public const string DATABASE = "ims_db";
        public const string DBACONNECTION = "DSN=IMS; uid=dba; pwd=DbaSecret1";

        public static string Idba()
        {
            return DB.ValidateIDBAConnection(ENGINE, DATABASE, "idba_IdbaSecret1", "CLIENT1", "TEST");
        }

        /// <summary>
        /// Returns DB.ExecuteNonQuery's result, and tests use it to clear or seed tables before
        /// calling FrameworkCom_Class.
        /// </summary>
        public static int Sql(string strQuery, params object[] objParameters)
        {
            return DB.ExecuteNonQuery(strQuery, DBACONNECTION, "TEST", objParameters);
        }

        public static DataTable Rows(string strQuery, params object[] objParameters)
        {
            return DB.GetTable(strQuery, DBACONNECTION, "TEST", objParameters);
        }
    }
}
