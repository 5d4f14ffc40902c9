/*
 * Builds one DBConnect and runs each of its jobs once in a fixed order. Plain strings are printed
 * directly, and result tables go through Print row by row. The encrypted "abc" from the first call
 * is reused as the password passed to UserVerification.
 */
using System;
using System.Data;
using PELDARIO;

namespace Example
{
    /// <summary>
    /// A caller of DBConnect: calls each job once and prints what comes back
    /// </summary>
    static class Program
    {
        static void Main()
        {
            DBConnect db = new DBConnect();

            string sEncrypted = db.Encrypt("abc");
            Console.WriteLine("Encrypt(\"abc\"): " + sEncrypted + ", DecriptText: " + db.DecriptText(sEncrypted));
            Console.WriteLine("GetConnectionString(\"conn2\"): " + db.GetConnectionString("conn2"));
            Console.WriteLine("GetTblPara(\"Dashboard\"): " + string.Join(", ", db.GetTblPara("Dashboard", null, "conn2")));
            // Only the first table of each returned DataSet is printed.
            Print("GetDashBoard(\"Select\", \"C001\")", db.GetDashBoard("Select", "C001").Tables[0]);
            Print("GetDashBoardConsolidate(\"SelectC\", \"C001\")", db.GetDashBoardConsolidate("SelectC", "C001").Tables[0]);
            Print("UserVerification(\"admin\")", db.UserVerification("admin", sEncrypted));
        }

        static void Print(string sCall, DataTable dtable)
        {
            Console.WriteLine(sCall + ":");
            foreach (DataRow dr in dtable.Rows)
            {
                // ItemArray holds every column value of the row in column order, and these are
                // joined with " | ".
                Console.WriteLine("  " + string.Join(" | ", dr.ItemArray));
            }
        }
    }
}
