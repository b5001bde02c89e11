/*
 * Reads a dovetail cutter's corner radius and angle from tool-assembly XML, shifts the angle by 90
 * degrees, and updates the TS_TOOL row that matches the tool description, using the inherited
 * diameter and length. The constructor runs the base constructor, scans only the direct children
 * of the element and calls UpdateTool once, logging an event when it returns true.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    class DoveTail : MillTool
    {
        /// <summary>
        /// Raw "CMainArc" value in degrees; UpdateTool subtracts 90 from it before storing.
        /// </summary>
        private double _IncludedAngle;

        public DoveTail(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Each attributed child must carry "name" and "value" attributes. Names other than the
            // two listed are skipped and leave the fields unchanged. Unlike the other mill tools,
            // this one reads no PartNG values.
            foreach (XElement xse in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CRadius":
                        _cutterRadius = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "CMainArc":
                        _IncludedAngle = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Dovetail data inserted in the database"));
        }

        /// <summary>
        /// Reports success whenever no exception is raised; the row count of the UPDATE is not
        /// checked.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool result = true;

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                string query = "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_INCLUDED_ANGLE=@TL_INCLUDED_ANGLE WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION";

                // Example: a "CMainArc" of 135 is stored as 45, and 60 becomes -30. The field
                // itself is changed, so it holds the shifted value from here on.
                _IncludedAngle -= 90;

                sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Dovetail);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_INCLUDED_ANGLE", _IncludedAngle);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;

                // Replaces each placeholder with its value so the log shows the query as it was
                // sent.
                string query_parametrized = sqlCommand.CommandText;
                foreach (SqlParameter param in sqlCommand.Parameters)
                {
                    query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Dovetail", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Cleanup runs on both paths; Close is called only when the connection is not
                // already closed.
                sqlCommand.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }
    }
}
