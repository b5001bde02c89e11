using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools
{
    /// <summary>
    /// Base of every tool class. The constructor reads the fields shared by all tool assemblies
    /// and creates the TS_TOOL and TS_MOUNTING rows when they do not exist yet, so that every later
    /// statement of the subclasses can update them.
    /// </summary>
    internal abstract class BaseTool
    {
        // Tool assembly data
        protected double _shankDiameter;
        protected double _shankLength;
        protected double _trackingPointDistanceX;
        protected double _trackingPointDistanceZ;
        /// <summary>
        /// Inch unless the assembly has a "Unit" field with the value Metric.
        /// </summary>
        protected UnitMeasurement _unitMeasurement;

        public string WinToolID { get; }
        public string ToolDescription { get; }
        public double ShankLength => _shankLength;
        public double TrackingPointDistanceX => _trackingPointDistanceX;
        public double TrackingPointDistanceZ => _trackingPointDistanceZ;

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="toolAssembly">Element containing tool assembly data</param>
        public BaseTool(XElement toolAssembly, string connectionString, ToolCategory category)
        {
            string description = string.Empty;
            // Query for supported parameter
            foreach (XElement xseParameter in toolAssembly.Elements().Where(xse => xse.HasAttributes))
                switch (xseParameter.Attribute("name").Value)
                {
                    case "Description":
                        description = xseParameter.Attribute("value").Value;
                        break;
                    case "ID":
                        WinToolID = xseParameter.Attribute("value").Value;
                        break;
                    case "ToolShiftX":
                        _trackingPointDistanceX = Convert.ToDouble(xseParameter.Attribute("value").Value);
                        break;
                    case "ToolShiftZ":
                        _trackingPointDistanceZ = Convert.ToDouble(xseParameter.Attribute("value").Value);
                        break;
                    case "Unit":
                        _unitMeasurement = (UnitMeasurement)Enum.Parse(typeof(UnitMeasurement), xseParameter.Attribute("value").Value);
                        break;
                }
            // Edgecam reserves some characters in tool names, e.g. "D10*30" is stored as "D10{42}30".
            ToolDescription = string.Format(Properties.Settings.Default.ToolDescriptionFormat, EdgecamManager.ConvertSpecialCharacters(description));

            // insert data
            if (InsertTool(connectionString, category, string.Format(Properties.Settings.Default.ToolCommentFormat, WinToolID, description)))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Tool \"" + ToolDescription + "\" found or created in the database"));
        }

        /// <summary>
        /// Creates the tool row (found by description) and the mounting row (found by WinToolID)
        /// when they are missing; existing rows are left as they are.
        /// </summary>
        /// <returns>Success indicator</returns>
        private bool InsertTool(string connectionString, ToolCategory category, string toolComment)
        {
            bool toolDataSaved = true;
            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                // Tool table
                sqlCommand = new SqlCommand("SELECT COUNT(*) FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                sqlCommand.Connection.Open();
                if ((int)sqlCommand.ExecuteScalar() == 0)
                {
                    sqlCommand = new SqlCommand("INSERT INTO TS_TOOL (TL_TOOL_DESCRIPTION, TL_COMMENT, TL_CATEGORY_ID, TL_UNITS_ID) VALUES (@TL_TOOL_DESCRIPTION, @TL_COMMENT, @TL_CATEGORY_ID, @TL_UNITS_ID)", sqlConnection);
                    sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                    sqlCommand.Parameters.AddWithValue("@TL_COMMENT", toolComment);
                    sqlCommand.Parameters.AddWithValue("@TL_CATEGORY_ID", (int)category);
                    sqlCommand.Parameters.AddWithValue("@TL_UNITS_ID", (int)_unitMeasurement);
                    sqlCommand.ExecuteNonQuery();
                }

                // Tool mounting
                sqlCommand = new SqlCommand("SELECT COUNT(*) FROM TS_MOUNTING WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                if ((int)sqlCommand.ExecuteScalar() == 0)
                {
                    sqlCommand = new SqlCommand("INSERT INTO TS_MOUNTING (MNT_ID_CODE, MNT_TOOL_DESCRIPTION) VALUES (@MNT_ID_CODE, @MNT_TOOL_DESCRIPTION)", sqlConnection);
                    sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                    sqlCommand.Parameters.AddWithValue("@MNT_TOOL_DESCRIPTION", ToolDescription);
                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                toolDataSaved = false;
                string debugQuery = sqlCommand.CommandText;
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "BaseTool", "InsertTool", ex.Message + "<BR>" + debugQuery));
                MessageBox.Show("Error during insert operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return toolDataSaved;
        }
    }
}
