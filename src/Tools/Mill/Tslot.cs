/*
 * Sets a T-slot cutter's type, diameter, corner radius, flute length and centre-cutting flag in
 * TS_TOOL. The constructor does no parsing of its own, so _cutterRadius is whatever value it holds
 * after the MillTool base constructor. It calls UpdateTool, which runs one parameterized UPDATE
 * keyed on the tool description, and logs an event when UpdateTool returns true.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class TSlot : MillTool
    {
        public TSlot(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "TSlot data inserted in the database"));
        }

        /// <summary>
        /// Returns false only when an exception is caught. The row count is ignored, so an
        /// unmatched description still counts as success.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.TSlot);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Reached only after success, leaving the parameters for the catch block to inline
                // into the log.
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                bResult = false;
                // Each parameter name is replaced by its value, so @TL_DIAMETER with a diameter of
                // 16 reads as 16 and the logged statement reads as plain SQL.
                string commandText = cmd.CommandText;
                foreach (SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "TSlot", "UpdateTool", ex.Message + "<BR>" + commandText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                cmd.Dispose();
                if (SQL.State != System.Data.ConnectionState.Closed)
                    SQL.Close();
                // Close runs only when the connection has left the Closed state; Dispose follows
                // in every case.
                SQL.Dispose();
            }
            return bResult;
        }
    }
}
