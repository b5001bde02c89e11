/*
 * Reads a barrel cutter's profile values from a tool-assembly XML element, derives its large and
 * small diameters from the profile arc, and writes them to the TS_TOOL row that matches the tool
 * description. The constructor runs the base constructor, fills the fields from name/value
 * attributes and then calls UpdateTool once. An event is logged only when the update succeeds;
 * failures are logged and shown in a message box inside UpdateTool.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    class Barrel : MillTool
    {
        /// <summary>
        /// Radius of the profile arc, read from the PartNG "ZNose" value; it serves as the
        /// hypotenuse in both diameter calculations.
        /// </summary>
        private double _ProfileRadius;
        /// <summary>
        /// Read from the PartNG "CWidth" value; UpdateTool squares it and subtracts it from the
        /// squared profile radius.
        /// </summary>
        private double _CWidth;

        public Barrel(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {

            foreach (XElement xse in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CRadius":
                        _cutterRadius = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            // Second pass, over the PartNG child. Names that don't match are ignored, so a missing
            // entry leaves its field at 0.
            foreach (XElement xse in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "ZNose":
                        _ProfileRadius = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "CWidth":
                        _CWidth = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Barrel data inserted in the database"));
        }

        /// <summary>
        /// Returns true whenever the UPDATE runs without throwing; the number of matched rows is
        /// not checked, so an unknown description still returns true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool result = true;

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                string query= "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_PROFILE_RADIUS=@TL_PROFILE_RADIUS WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION";           

                double cd_radius;
                // Example with cutter diameter 20, profile radius 50, CWidth 14 and cutter length
                // 40: cd_radius is 10 and _yOffset is -40. _x is sqrt(2500 - 196) = 48, so the
                // diameter is (-40 + 48) × 2 = 16, and the small diameter is (-40 + sqrt(2500 -
                // 676)) × 2 ≈ 5.42. When CWidth, or the length minus CWidth, is larger in size
                // than the profile radius, Math.Sqrt returns NaN.
                cd_radius = _cutterDiameter / 2;

                double _yOffset = -_ProfileRadius + cd_radius;
                double _x = Math.Sqrt(_ProfileRadius * _ProfileRadius - _CWidth * _CWidth);
                double _toolDiameter = (_yOffset + _x) * 2;
                double _toolSmallDiameter = (_yOffset + Math.Sqrt(_ProfileRadius * _ProfileRadius - (_cutterLength - _CWidth) * (_cutterLength - _CWidth))) * 2;

                sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Barrel);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _toolDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _toolSmallDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_PROFILE_RADIUS", _ProfileRadius);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;

                // Builds a readable copy of the query for the log by replacing each placeholder
                // with the text of its value.
                string query_parametrized = sqlCommand.CommandText;
                foreach (SqlParameter param in sqlCommand.Parameters)
                {
                    query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Barrel", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on both the success and the failure path; the connection is closed first
                // only if it is not already closed.
                sqlCommand.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }
    }
}
