/*
 * Sets a lollipop cutter's type, diameter, flute length and centre-cutting flag in TS_TOOL from
 * values the MillTool base constructor has already set. The constructor calls UpdateTool directly.
 * UpdateTool runs one parameterized UPDATE keyed on the tool description and returns true unless
 * an exception was caught; on true the constructor logs an event.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Lollipop : MillTool
    {
        public Lollipop(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Lollipop data inserted in the database"));
        }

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
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Lollipop);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Closes the connection after a successful run. The parameters are not cleared
                // here, and the finally block checks State so Close is not called twice.
                cmd.Connection.Close();
            }
            catch (Exception ex)
            {
                bResult = false;
                // The parameters are still attached after a failure, so each name is swapped for
                // its value to log a readable statement.
                string commandText = cmd.CommandText;
                foreach (SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Lollipop", "UpdateTool", ex.Message + "<BR>" + commandText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                cmd.Dispose();
                // Also covers the case where Open threw and the connection never opened.
                if (SQL.State != System.Data.ConnectionState.Closed)
                    SQL.Close();
                SQL.Dispose();
            }
            return bResult;
        }
    }
}
