/*
 * Sets a ballnose cutter's type, diameter, flute length and centre-cutting flag in TS_TOOL, using
 * values the MillTool base constructor has already read from the tool-assembly XML. The
 * constructor does no parsing of its own and calls UpdateTool. UpdateTool runs one parameterized
 * UPDATE on its own connection, and the constructor logs an event only when it returns true.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Ballnose : MillTool
    {
        public Ballnose(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Ballnose data inserted in the database"));
        }

        /// <summary>
        /// Returns false only when an exception is caught. The row count from ExecuteNonQuery is
        /// ignored, so a description that matches no row still returns true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Ballnose);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Reached only after a successful execute, so on failure the parameters stay
                // attached for the catch block to inline into the logged text.
                cmd.Parameters.Clear();
            }
            catch(Exception ex)
            {
                bResult = false;
                string commandText = cmd.CommandText;
                foreach(SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Ballnose", "UpdateTool", ex.Message + "<BR>" + commandText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                cmd.Dispose();
                // Skips Close when the connection never opened, for example when Open threw.
                if(SQL.State != System.Data.ConnectionState.Closed)
                    SQL.Close();
                SQL.Dispose();
            }
            return bResult;
        }
    }
}
