/*
 * Marks a milling tool's TS_TOOL row as an end mill and writes its diameter, flute length and
 * centre-cutting flag. The MillTool base constructor runs first. It parses the XML and writes the
 * shank, mounting and cut-data columns on its own connection. Only then does this constructor run
 * its own UpdateTool, on a second connection, against the same row found by tool description. The
 * success event is logged only when this second update returns true.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Endmill : MillTool
    {
        public Endmill(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            if (UpdateTool(connectionString))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Endmill data inserted in the database"));
            }
        }

        /// <summary>
        /// A separate private method rather than an override of MillTool's private UpdateTool, so
        /// both run for each tool. Returns false after logging and showing an error box if the
        /// update throws. The affected-row count is ignored, so a description that matches no row
        /// still returns true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            var result = true;
            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand =
                    new SqlCommand(
                        "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION",
                        sqlConnection);

                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Endmill);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;
                var cmdText = sqlCommand.CommandText;
                // Substitutes each parameter's value into the query text by name, so the log shows
                // a readable statement. This works because Parameters.Clear is reached only after
                // a successful run.
                foreach (SqlParameter sp in sqlCommand.Parameters)
                {
                    cmdText = cmdText.Replace(sp.ParameterName, sp.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Endmill", "UpdateTool", ex.Message + "<BR>" + cmdText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand?.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Close();
                }
                sqlConnection?.Dispose();
            }
            return result;
        }
    }
}
