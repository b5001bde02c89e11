/*
 * Converts a double-angle cutter's angle and maximum diameter from tool-assembly XML into a flute
 * length and an included angle, then updates the TS_TOOL row that matches the tool description.
 * The constructor runs the base constructor, reads the "CMainArc" value and the PartNG "DMNose"
 * value, and calls UpdateTool once, logging an event only on success.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    class DoubleAngle : MillTool
    {
        /// <summary>
        /// Holds the raw "CMainArc" angle in degrees until UpdateTool rewrites it as 180 minus
        /// twice that value.
        /// </summary>
        private double _IncludedAngle;
        /// <summary>
        /// The "DMNose" value from PartNG; it is written as TL_DIAMETER in place of the inherited
        /// cutter diameter.
        /// </summary>
        private double _MaxDiameter;

        public DoubleAngle(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            foreach (XElement xse in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CMainArc":
                        _IncludedAngle = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            foreach (XElement xse in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "DMNose":
                        _MaxDiameter = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "DoubleAngle data inserted in the database"));
        }

        /// <summary>
        /// Returns false only when an exception is thrown; the error is logged with the query text
        /// and shown in a message box.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool result = true;

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                string query = "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_INCLUDED_ANGLE=@TL_INCLUDED_ANGLE WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION";

                // Uses the raw angle, so this step must run before the angle is rewritten below.
                // Example: maximum diameter 30, cutter diameter 10 and angle 45 give (30 - 10) / 2
                // × tan 45° = 10, which is doubled to a flute length of 20.
                _cutterLength = (_MaxDiameter - _cutterDiameter) / 2 * (Math.Tan(_IncludedAngle * Math.PI / 180));
                _cutterLength *= 2;

                // Continuing the example, 180 - 2 × 45 = 90. Both fields are overwritten in place,
                // so running this method a second time would convert values that are already
                // converted.
                _IncludedAngle = 180 - (_IncludedAngle * 2);

                sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.DoubleAngle);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _MaxDiameter);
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

                // Each placeholder is replaced by its value, so the logged query shows the values
                // that were sent.
                string query_parametrized = sqlCommand.CommandText;
                foreach (SqlParameter param in sqlCommand.Parameters)
                {
                    query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "DoubleAngle", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs whether or not the update failed; Close is called only while the connection
                // is still open.
                sqlCommand.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }
    }
}
