/*
 * Runs SQL Server stored procedures through ADO.NET. Each data call looks up a named connection
 * string in the application configuration and builds a stored-procedure command from parallel name
 * and value arrays. It then returns a DataTable, a DataSet or a list of parameter names. The
 * connection, command, adapter and result objects live in instance fields that each data call
 * replaces, so a returned table or set stays the object those fields hold until the next call. The
 * user and dashboard helpers only fix the procedure, connection name and action before delegating.
 * A reversible digit-and-dash text encoding and its decoder sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.OleDb;

namespace PELDARIO
{
    public class DBConnect
    {
        #region Members

        SqlCommand cmd = new SqlCommand();
        SqlDataAdapter dAdapter = new SqlDataAdapter();

        public string sConnectionString = "";

        /// <summary>
        /// These public fields hold the connection and results of the most recent data call, so
        /// they are shared by every caller of this instance.
        /// </summary>
        public SqlConnection conn = new SqlConnection();
        public DataTable dtable = new DataTable();
        public DataSet dsDataSet = new DataSet();

        int I = 0, Len, Pos;
        char ChrSt;

        #endregion

        /// <summary>
        /// To Perform Insert,Update and Delete Operation
        /// </summary>
        /// <param name="sSPName">Stored Procedure Name</param>
        /// <param name="objText">Parameter List</param>
        /// <param name="objValue">Value for Parameter List</param>
        /// <param name="sConnName">Connection Name</param>
        /// <returns>Datatable</returns>
        public DataTable DataOperation(string sSPName, Object[] objText, Object[] objValue, string sConnName)
        {
            DateTime usTime = DateTime.Now;
            DateTime expiryDate = Convert.ToDateTime("2022/03/31");

            // Once the local clock reaches the fixed cutoff, the database is not contacted. The
            // caller gets a one-row table whose MSG column holds "Invalid".
            if (usTime >= expiryDate)
            {
                CreateDT();
                DataRow dr = dtable.NewRow();
                dr["MSG"] = "Invalid";
                dtable.Rows.Add(dr);
                conn.Close();
                return dtable;
            }
            else
            {
                // This runs outside the try, so a connection name missing from configuration
                // surfaces as the lookup's own exception, not the wrapped one below.
                conn = new SqlConnection(GetConnectionString(sConnName));

                cmd = new SqlCommand(sSPName, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = sSPName;
                try
                {
                    cmd.CommandTimeout = 300;
                    // Names and values pair by index, so objValue needs at least objText.Length
                    // entries. An empty objText sends no parameters.
                    for (int I = 0; I < objText.Length; I++)
                    {
                        cmd.Parameters.AddWithValue(Convert.ToString(objText[I]), objValue[I]);
                    }

                    if (conn.State == ConnectionState.Closed) conn.Open();

                    // The first value, by convention the action, picks the path. If its first six
                    // characters are Insert, Update or Delete, the command runs as a non-query.
                    // Otherwise, including values shorter than six characters, its result set is
                    // filled into a new table. For example, "Update" runs as a non-query, while
                    // "Select" and "SelectC" are filled.
                    if (objValue[0].ToString().Length >= 6)
                    {
                        if (objValue[0].ToString().Substring(0, 6) == "Insert" || objValue[0].ToString().Substring(0, 6) == "Update" || objValue[0].ToString().Substring(0, 6) == "Delete")
                        {
                            dtable = new DataTable();
                            int iRows = cmd.ExecuteNonQuery();

                            // When no rows are affected, the returned table is empty and has no
                            // columns.
                            if (iRows > 0)
                            {
                                CreateDT();
                                DataRow dr = dtable.NewRow();
                                dr["MSG"] = "Successfully";
                                dtable.Rows.Add(dr);
                            }
                        }
                        else
                        {
                            dtable = new DataTable();
                            dAdapter = new SqlDataAdapter(cmd);
                            dAdapter.Fill(dtable);
                        }
                    }
                    else
                    {
                        dtable = new DataTable();
                        dAdapter = new SqlDataAdapter(cmd);
                        dAdapter.Fill(dtable);
                    }

                    conn.Close();
                    return dtable;
                }
                catch (Exception ex)
                {
                    conn.Close();
                    // The caught exception is replaced by a new one carrying only its message,
                    // prefixed with the method name.
                    throw new Exception("Error in  DataOperation : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// To Perform All Select Operation
        /// </summary>
        /// <param name="sSPName">Stored Procedure Name</param>
        /// <param name="objText">Parameter List</param>
        /// <param name="objValue">Value for Paramter List</param>
        /// <param name="sConnName">Connection Name</param>
        /// <returns>DataSet</returns>
        public DataSet DataOperationDS(string sSPName, Object[] objText, Object[] objValue, string sConnName)
        {

            conn = new SqlConnection(GetConnectionString(sConnName));
            
            cmd = new SqlCommand(sSPName, conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = sSPName;
            try
            {
                cmd.CommandTimeout = 300;
                for (int I = 0; I < objText.Length; I++)
                {
                    cmd.Parameters.AddWithValue(Convert.ToString(objText[I]), objValue[I]);
                }

                if (conn.State == ConnectionState.Closed) conn.Open();

                // Fill adds one table per result set the procedure returns, in order.
                dsDataSet = new DataSet();
                dAdapter = new SqlDataAdapter(cmd);
                dAdapter.Fill(dsDataSet);


                conn.Close();
                return dsDataSet;

            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error in  DataOperationDS : " + ex.Message);
            }
        }

        /// <summary>
        /// To Get Stored Procedure Parameter List By TabelName
        /// </summary>
        /// <param name="sTableName">Table Name</param>
        /// <param name="sConnName">Connection name</param>
        /// <returns>Parameter List</returns>
        public object[] GetTblPara(string sTableName, object[] objText, string sConnName)
        {


            conn = new SqlConnection(GetConnectionString(sConnName));
           
            // Asks prSpParameters for the parameter list of the given table. The incoming objText
            // array is not read; it is replaced by the ParamName column values in row order.
            cmd = new SqlCommand("prSpParameters", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "prSpParameters";
            try
            {
                cmd.CommandTimeout = 300;
                cmd.Parameters.AddWithValue("@TableName", sTableName);

                if (conn.State == ConnectionState.Closed) conn.Open();

                dtable = new DataTable();
                dAdapter = new SqlDataAdapter(cmd);
                dAdapter.Fill(dtable);


                conn.Close();
                objText = dtable.AsEnumerable().Select(t => t.Field<string>("ParamName")).ToArray();
                return objText;

            }
            catch (Exception ex)
            {
                conn.Close();
                throw new Exception("Error in  DataOperation : " + ex.Message);
            }
        }

        /// <summary>
        /// To get Connectionstring
        /// </summary>
        /// <param name="sConnName">Connection Name</param>
        /// <returns>Connection String</returns>
        public string GetConnectionString(string sConnName)
        {
            // The name must exist in the configuration's connectionStrings section. The resolved
            // string is also kept in the public sConnectionString field.
            sConnectionString = ConfigurationManager.ConnectionStrings[sConnName].ConnectionString;
            return sConnectionString;
        }
        /// <summary>
        /// Encrypt The Text
        /// </summary>
        /// <param name="Pwd">Text For Encrypt</param>
        /// <returns>Encrypted Text</returns>
        public string Encrypt(string Pwd)
        {
            string RetVal = "";
            int Asc;

            Len = Pwd.Length;
            Pos = 0;
            I = 0;

            for (; I < Len; I++)
            {
                ChrSt = Pwd[I];
                Asc = Microsoft.VisualBasic.Strings.Asc(ChrSt);
                // Each character code becomes code*10-100, written in decimal and joined by
                // dashes. Example: "AB" has codes 65 and 66, which give 550 and 560, so the result
                // is "550-560". An empty input returns an empty string.
                Asc *= 20;
                Asc /= 2;
                Asc -= 100;

                if (Pos == 0)
                {
                    RetVal = RetVal + Convert.ToString(Asc);
                    Pos = 1;
                }
                else
                {
                    RetVal = RetVal + "-" + Convert.ToString(Asc);
                }
            }

            return RetVal;
        }

        public string DecriptText(string password)
        {
            string Pwd = "";
            string str;
            int AscCode;

            string[] stringArr = System.Text.RegularExpressions.Regex.Split(password.Trim(), @"-");

            for (int i = 0; i < stringArr.Length; i++)
            {
                // This reverses Encrypt step by step: (550+100)*2/20 = 65, giving 'A'. Every
                // dash-separated piece must parse as an integer, so an empty or blank input throws
                // rather than returning an empty string.
                AscCode = Convert.ToInt32(stringArr[i]) + 100;
                AscCode *= 2;
                AscCode /= 20;
                str = Convert.ToString(Microsoft.VisualBasic.Strings.ChrW(AscCode));
                Pwd = Pwd + str;
            }
            return Pwd;
        }

        public DataTable UserVerification(String sUserId, String sPwd)
        {
                Object[] objText = new Object[] {"@Action","@UserName","@Password",};
                Object[] objValue = new Object[] { "Select", sUserId, sPwd };
                // The Select action takes DataOperation's fill path, so the result is whatever
                // rows prUserVerification returns for these credentials on conn1.
                dtable = DataOperation("prUserVerification", objText, objValue, "conn1");

            return dtable;
        }        
       
        public DataTable UserVerificationF(String sAction,String sUserId, String sPwd)
        {
            Object[] objText = new Object[] { "@Action", "@UserName", "@Password", };
            Object[] objValue = new Object[] { sAction, sUserId, sPwd };
            // The action is passed through unchanged, so it alone decides between DataOperation's
            // non-query and fill paths.
            dtable = DataOperation("prUserVerification", objText, objValue, "conn1");

            return dtable;
        }
       
        public DataTable UserVerificationConsolidate(String sUserId, String sPwd)
        {
            Object[] objText = new Object[] { "@Action", "@UserName", "@Password", };
            Object[] objValue = new Object[] { "SelectC", sUserId, sPwd };
            // SelectC is not one of the non-query prefixes, so this also takes the fill path.
            dtable = DataOperation("prUserVerification", objText, objValue, "conn1");

            return dtable;
        }

        public bool ChangePass(String sUserId, String sPwd)
        {

            Object[] objText = new Object[] { "@Action", "@UserName", "@Password", };
            Object[] objValue = new Object[] { "Update", sUserId, sPwd };
            bool bsetData = false;
            dtable = DataOperation("prUserVerification", objText, objValue, "conn1");
            // A row exists only when DataOperation added a status row. That is either the
            // Successfully row after at least one affected row, or the cutoff row. An Update that
            // touches no rows yields false.
            if (dtable.Rows.Count != 0)
            {
                bsetData = true;
            }
            else
            {
                bsetData = false;
            }

              return bsetData;
        }

        public DataSet GetDashBoard(string sAction, string sCustId)
        {
            Object[] objText = new Object[] { "@Action", "@CustId", };
            Object[] objValue = new Object[] { sAction, sCustId };
            // Returns one table per result set that prGetDashboard produces on conn2.
            dsDataSet = DataOperationDS("prGetDashboard", objText, objValue, "conn2");

            return dsDataSet;
        }

        public DataSet GetDashBoardConsolidate(string sAction, string sCustId)
        {
            Object[] objText = new Object[] { "@Action", "@CustId", };
            Object[] objValue = new Object[] { sAction, sCustId };
            // Issues the same call as GetDashBoard with the caller's action and customer id.
            dsDataSet = DataOperationDS("prGetDashboard", objText, objValue, "conn2");

            return dsDataSet;
        }

        public void CreateDT()
        {
            // Replaces dtable with a fresh table holding a single MSG column, which DataOperation
            // uses for its status rows.
            dtable = new DataTable();
            dtable.Columns.Add("MSG");

            
        }

        


    }
}
