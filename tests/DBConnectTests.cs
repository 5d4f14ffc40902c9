/*
 * Exercises DBConnect against TdsServer, which the static constructor starts once. It listens on
 * the port taken from the "conn2" connection string and reads procedures from the db folder next
 * to the test assembly. Each fact makes its own DBConnect and checks strings, tables and
 * exceptions as a caller sees them. Table values come back as strings because the server sends
 * every column as NVARCHAR.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SqlServer;
using Xunit;

namespace PELDARIO.Tests
{
    /// <summary>
    /// DBConnect's jobs as a caller uses them, against the SQL Server stand-in started on the config's port with db/
    /// </summary>
    public class DBConnectTests
    {
        static DBConnectTests()
        {
            string sDataSource = new SqlConnectionStringBuilder(new DBConnect().GetConnectionString("conn2")).DataSource;
            TdsServer.Start(Convert.ToInt32(sDataSource.Split(',')[1]), Path.Combine(AppContext.BaseDirectory, "db"));
        }

        [Fact]
        public void EncryptGivesDashSeparatedCodesAndDecriptTextGivesThePasswordBack()
        {
            DBConnect db = new DBConnect();
            Assert.Equal("870-880-890", db.Encrypt("abc"));
            // Decrypting the encrypted text must give back the original, here a password with a
            // symbol and digits.
            Assert.Equal("Pass@123", db.DecriptText(db.Encrypt("Pass@123")));
        }

        [Fact]
        public void GetConnectionStringGivesTheStringOfTheConfig()
        {
            Assert.Equal("Data Source=127.0.0.1,14330;User ID=sa;Password=sa", new DBConnect().GetConnectionString("conn2"));
        }

        [Fact]
        public void DataOperationAndTheUserJobsAnswerInvalidPastTheExpiryDate()
        {
            DBConnect db = new DBConnect();
            DataTable[] dtables =
            {
                db.UserVerification("admin", db.Encrypt("secret")),
                db.UserVerificationF("Select", "admin", db.Encrypt("secret")),
                db.UserVerificationConsolidate("admin", db.Encrypt("secret")),
                db.DataOperation("prUserVerification", new object[] { "@Action" }, new object[] { "InsertUser" }, "conn1"),
            };
            // Each of the four calls must give exactly one row whose MSG is "Invalid". ChangePass
            // is checked separately because it returns a bool.
            foreach (DataTable dtable in dtables)
            {
                Assert.Single(dtable.Rows);
                Assert.Equal("Invalid", dtable.Rows[0]["MSG"]);
            }
            Assert.True(db.ChangePass("admin", db.Encrypt("secret")));
        }

        [Fact]
        public void GetDashBoardGivesTheRowsOfThatCustomerOnly()
        {
            DataTable dtable = new DBConnect().GetDashBoard("Select", "C001").Tables[0];
            Assert.Equal(2, dtable.Rows.Count);
            Assert.All(dtable.AsEnumerable(), dr => Assert.Equal("C001", dr["CustId"]));
            // Amounts are strings, so string ordering puts "12" before "5".
            Assert.Equal(new[] { "12", "5" }, dtable.AsEnumerable().Select(dr => dr.Field<string>("Amount")).OrderBy(s => s));
        }

        [Fact]
        public void GetDashBoardConsolidateAddsUpEveryCustomer()
        {
            DataTable dtable = new DBConnect().GetDashBoardConsolidate("SelectC", "C001").Tables[0];
            Dictionary<string, string> dictSums = dtable.AsEnumerable().ToDictionary(dr => dr.Field<string>("Item"), dr => dr.Field<string>("Amount"));
            // The two dictionaries are compared by keys and values regardless of order.
            // ToDictionary throws if an Item repeats, so each item must appear once.
            Assert.Equal(new Dictionary<string, string> { ["Orders"] = "19", ["Invoices"] = "8" }, dictSums);
        }

        [Fact]
        public void GetTblParaGivesActionThenTheColumnsOfTheTable()
        {
            object[] objText = new DBConnect().GetTblPara("Dashboard", null, "conn2");
            Assert.Equal(new object[] { "@Action", "@CustId", "@Item", "@Amount" }, objText);
        }

        [Fact]
        public void DataOperationDSOnAnUnknownProcedureThrowsNamingIt()
        {
            Exception ex = Assert.Throws<Exception>(() => new DBConnect().DataOperationDS("prNoSuchProcedure", new object[0], new object[0], "conn2"));
            // The two spaces after "in" are part of the expected prefix.
            Assert.StartsWith("Error in  DataOperationDS : ", ex.Message);
            Assert.Contains("prNoSuchProcedure", ex.Message);
        }
    }
}
