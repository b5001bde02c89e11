/*
 * Reads the reamer's diameter and small diameter from the PartNG section of the tool assembly XML,
 * then writes them to TS_TOOL and updates every cut data record, all during construction. The base
 * constructor runs first; this constructor then sets _cutterDiameter and _cutterSmallDiameter,
 * which UpdateTool reads. UpdateCutData runs on the connection UpdateTool opened and writes only
 * the application type, plunge unit id and plunge feed. Success is logged as an event; failures
 * are logged with the substituted SQL and shown in a message box.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    internal class Ream : HoleTool
    {
        #region "Constructors"
        public Ream(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // The assembly must have a PartNG child whose attributed children carry name and value
            // attributes. Values are parsed with the current culture, and a repeated name keeps
            // its last value.
            foreach (XElement xe in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xe.Attribute("name").Value)
                { 
                    case "CWidth":
                            _cutterSmallDiameter = Convert.ToDouble(xe.Attribute("value").Value);
                        break;
                    case "DMC":
                        // This replaces whatever _cutterDiameter held after the base constructor
                        // ran.
                        _cutterDiameter = Convert.ToDouble(xe.Attribute("value").Value);
                        break;
                }
            }

            // Update the database
            bool dbUpdated = this.UpdateTool(connectionString);
            if (dbUpdated)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Ream data inserted in the database"));
            }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Written to TL_SMALL_DIAMETER; it stays 0 when PartNG has no CWidth entry.
        /// </summary>
        private double _cutterSmallDiameter;
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Updates TS_TOOL by ToolDescription, then every cut data record on one connection. Returns
        /// false if any step failed.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool isValid = true;

            // Create the conncection
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                // Only hole type, diameter and small diameter are set, so flute length and the
                // other columns of every row with this description keep their values.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_HOLE_ID=@TL_TOOL_TYPE_HOLE_ID, TL_DIAMETER=@TL_DIAMETER, TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.Ream);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _cutterSmallDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Open Connection
                if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlCommand.Connection.Open();

                // Execute statement
                sqlCommand.ExecuteNonQuery();
                // After this clear, a failure that still reaches the catch block logs the SQL with
                // its placeholders unreplaced. The loop below needs the connection opened above.
                sqlCommand.Parameters.Clear();

                // Update the tool cut data
                foreach (var cutData in _cutDataList)
                {
                    // &= evaluates UpdateCutData for every record, so one failure makes the result
                    // false without skipping the rest.
                    isValid &= this.UpdateCutData(sqlConnection, cutData);
                }
            }
            catch (Exception e)
            {
                isValid = false;

                // Build the sql so we can debug it
                string sqlDebug = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                {
                    // For example, @TL_SMALL_DIAMETER holding 8 becomes TL_SMALL_DIAMETER=8 in the
                    // logged text.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Ream",
                                                           "UpdateTool", e.Message + "<BR>" + sqlDebug));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName,
                                                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Close the connection
                sqlCommand.Dispose();
                // The state check lets this run whether or not Open succeeded; the connection is
                // disposed either way.
                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return isValid;
        }

        /// <summary>
        /// Runs on the caller's open connection and leaves it open, returning false if the
        /// statement throws.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool isValid = true;

            SqlCommand sqlCommand = null;
            try
            {

                // No depth is written here, so only the plunge unit id is chosen; application type
                // 6 is fixed in the SQL.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=6,TCD_PLUNGE_HOLE_ID=@TCD_PLUNGE_HOLE_ID,TCD_PLUNGE_FEED=@TCD_PLUNGE_FEED WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                // Metric gives plunge unit id 0, anything else 3.
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_HOLE_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 3);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_FEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

            }
            catch (Exception e)
            {
                isValid = false;

                // Build the sql so we can debug it
                string sqlDebug = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                {
                    // Each placeholder is swapped for its value's text, in the order the
                    // parameters were added.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Ream",
                                                           "UpdateCutData", e.Message + "<BR>" + sqlDebug));

                // Show the error
                MessageBox.Show("Error during update operation. Check the query '" + sqlCommand.CommandText + "'", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
            }

            return isValid;
        }
        #endregion
    }
}
