/*
 * Round-trips one row of q63tmd_tmp through DbMySQL against a local database, and checks that a
 * failing query gives null with the reason kept. xUnit builds a new instance for each test, so the
 * constructor sets the static connection string before every test.
 */
using System;
using System.Collections.Generic;
using WelvoRo.ENTITIES;
using WelvoRo.LIB;
using Xunit;

namespace WelvoRo.Tests
{
    /// <summary> Needs the local MariaDB with the schema and the test account that tests/run.sh sets up. </summary>
    public class DbMySQLTests
    {
        public DbMySQLTests()
        {
            DbMySQL.setConnectString("127.0.0.1", "3306", "welvoro_test", "welvoro_test", "tmd");
        }

        [Fact]
        public void StoredRowReadsBackAsTheUploadLoopReadsIt()
        {
            // five empty values keep the connection
            DbMySQL.setConnectString("", "", "", "", "");
            // The INSERT and SELECT LAST_INSERT_ID() run as one batch, so the scalar is the new
            // row's REC_NO; null means the call failed, and the assertion message then shows
            // mGetLastError.
            object id = DbMySQL.mScalar(@"INSERT INTO q63tmd_tmp (REC_DATE, Q78IP, LAMP_G, LAMP_Y, LAMP_R, CYCLE_TIME, ITEM_COUNT)
                                          VALUES ('2026-03-05 08:30:15', '127.0.0.1', 0, 1, 0, '00:01:05', 1); SELECT LAST_INSERT_ID();");
            Assert.True(id != null, DbMySQL.mGetLastError());

            List<PCOUNT> rows = DbMySQL.mGetList<PCOUNT>("SELECT * FROM q63tmd_tmp WHERE REC_NO = " + id);
            // The row is deleted before any assertion runs, so a failing assertion still leaves
            // the table as it was.
            DbMySQL.mScalar("DELETE FROM q63tmd_tmp WHERE REC_NO = " + id);

            PCOUNT row = Assert.Single(rows);
            Assert.Equal(Convert.ToInt32(id), row.REC_NO);
            Assert.Equal("127.0.0.1", row.Q78IP);
            Assert.Equal((0, 1, 0), (row.LAMP_G, row.LAMP_Y, row.LAMP_R));
            // The TIME value '00:01:05' reads back as 1 minute 5 seconds.
            Assert.Equal(new TimeSpan(0, 1, 5), row.CYCLE_TIME);
            // REC_DATE comes back as a string, so it is parsed before comparing.
            Assert.Equal(new DateTime(2026, 3, 5, 8, 30, 15), DateTime.Parse(row.REC_DATE));
        }

        [Fact]
        public void FailingQueryGivesNullWithTheReason()
        {
            // Both mGetDT and mGetList return null instead of throwing, and the error text names
            // the missing table.
            Assert.Null(DbMySQL.mGetDT("SELECT * FROM no_such_table"));
            Assert.Contains("no_such_table", DbMySQL.mGetLastError());
            Assert.Null(DbMySQL.mGetList<PCOUNT>("SELECT * FROM no_such_table"));
        }
    }
}
