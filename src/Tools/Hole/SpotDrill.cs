/*
 * Writes a spot drill's inherited diameter, flute length and tip angle to TS_TOOL as soon as an
 * instance is constructed, after the base constructor has handled the XML. It then sets
 * application type, plunge and depth on each cut data record through UpdateCutData. UpdateTool
 * opens the one connection all these statements share and closes it in its finally block. A full
 * success adds one event to Log.LogEvents; any failure adds to Log.LogExceptions and shows a
 * message box.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    internal class SpotDrill : HoleTool
    {
        #region "Constructors"
        /// <summary>
        /// The base constructor runs first, so the inherited fields it sets are in place before
        /// UpdateTool reads them.
        /// </summary>
        public SpotDrill(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Update the database
            bool dbUpdated = this.UpdateTool(connectionString);
            // Only success is logged here; failures were already logged and shown inside
            // UpdateTool or UpdateCutData.
            if (dbUpdated)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "SpotDrill data inserted in the database"));
            }
        }
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Returns true only if the TS_TOOL update and every cut data update succeed. A description
        /// that matches no row updates nothing and still returns true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool isValid = true;

            // Create the conncection
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_HOLE_ID=@TL_TOOL_TYPE_HOLE_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_TIP_ANGLE=@TL_TIP_ANGLE WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                // The spot drill hole type is stored as the integer value of the enum member.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.SpotDrill);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_TIP_ANGLE", _tipAngle);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Open Connection
                if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlCommand.Connection.Open();

                // Execute statement
                sqlCommand.ExecuteNonQuery();
                // After this clear, a failure that still reaches the catch block logs the SQL with
                // its placeholders unreplaced. The loop reuses the connection opened above, which
                // UpdateCutData does not open.
                sqlCommand.Parameters.Clear();

                // Update the tool cut data
                foreach (var cutData in _cutDataList)
                {
                    // &= evaluates UpdateCutData for every record, so a failure makes the result
                    // false but later records are still updated.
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
                    // For example, @TL_TIP_ANGLE holding 90 becomes TL_TIP_ANGLE=90 in the logged
                    // text.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "SpotDrill",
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
        /// Runs on the caller's open connection without closing it and returns false if the
        /// statement throws.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool isValid = true;

            SqlCommand sqlCommand = null;
            try
            {
                
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=5,TCD_PLUNGE_HOLE_ID=@TCD_PLUNGE_HOLE_ID,TCD_PLUNGE_FEED=@TCD_PLUNGE_FEED,TCD_DEPTH_HOLE_ID=@TCD_DEPTH_HOLE_ID,TCD_DEPTH=@TCD_DEPTH WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                // Metric gives unit id 0 for both plunge and depth; anything else gives 3 for
                // plunge and 1 for depth.
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_HOLE_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 3);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_FEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH_HOLE_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 1);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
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
                    // Plain text replacement in parameter order handles @TCD_DEPTH_HOLE_ID before
                    // its prefix @TCD_DEPTH.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "SpotDrill",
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
