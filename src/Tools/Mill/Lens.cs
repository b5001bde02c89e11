/*
 * Copies a lens cutter's radii and length from tool-assembly XML into the TS_TOOL row that matches
 * the tool description, without deriving any geometry. The constructor runs the base constructor,
 * reads "CRadius" from the direct children and "CLength" and "ZNose" from the PartNG child, then
 * calls UpdateTool once and logs an event only when it succeeds.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    class Lens : MillTool
    {
        /// <summary>
        /// The PartNG "ZNose" value, stored as TL_CORNER_RADIUS; the "CRadius" value goes to
        /// TL_CONVEX_TIP_RADIUS instead.
        /// </summary>
        private double _CornerRadius;

        public Lens(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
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

            // A "CLength" entry here replaces the inherited _cutterLength. Missing entries leave
            // the earlier values in place.
            foreach (XElement xse in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CLength":
                        _cutterLength = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "ZNose":
                        _CornerRadius = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Lens data inserted in the database"));
        }

        /// <summary>
        /// Runs a single UPDATE and returns true unless it throws; failures are logged with the
        /// query text and reported in a message box.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool result = true;

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                string query = "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER, TL_CONVEX_TIP_RADIUS=@TL_CONVEX_TIP_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CORNER_RADIUS=@TL_CORNER_RADIUS WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION";

                sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Lens);
                // The inherited cutter diameter is written as the small diameter; this query does
                // not set TL_DIAMETER.
                sqlCommand.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_CONVEX_TIP_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _CornerRadius);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;

                // The logged text is the query with each parameter name replaced by its value.
                string query_parametrized = sqlCommand.CommandText;
                foreach (SqlParameter param in sqlCommand.Parameters)
                {
                    query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Lens", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Disposes the command and closes the connection, on success and on failure alike.
                sqlCommand.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }
    }
}
