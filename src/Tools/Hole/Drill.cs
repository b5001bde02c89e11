/*
 * Completes a drill's record in the Edgecam tool database after HoleTool has parsed the tool XML
 * and written the shared columns during base construction. The constructor calls UpdateTool, which
 * updates the TS_TOOL row matched by ToolDescription with the drill type, diameter and tip angle.
 * It then reuses its open connection to call UpdateCutData for each item in _cutDataList. Unlike
 * Countersink, it does not write the flute length, so TL_FLUTE_LENGTH keeps the value HoleTool
 * stored. Errors are logged with the parameter-filled query and shown in a message box instead of
 * being thrown.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    class Drill : HoleTool
    {
        #region Constructors

        public Drill(
                        string edgecamUserDir,
                        XElement xeToolAssembly,
                        string connectionString
                        ) : base(
                                edgecamUserDir,
                                xeToolAssembly,
                                connectionString
                                )
        {
            // Base construction has already run HoleTool's update; this event is logged only when
            // the drill-specific update also succeeds.
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(
                                                DateTime.Now,
                                                "Drill data inserted in the database"
                                                ));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true only if the TS_TOOL update and every cut-data update succeed; the
        /// connection is created here and always closed and disposed in finally.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool result = true;

            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                sqlCommand = new SqlCommand(
                                            "UPDATE TS_TOOL SET " +
                                                "TL_TOOL_TYPE_HOLE_ID=@TL_TOOL_TYPE_HOLE_ID, " +
                                                    "TL_DIAMETER=@TL_DIAMETER, " +
                                                        "TL_TIP_ANGLE=@TL_TIP_ANGLE " +
                                                            "WHERE " +
                                                                "TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION",
                                            sqlConnection
                                            );

                // Drill is 0, the first value after Undefined -1.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.Drill);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                // A tool with no CArc value, or a zero one, arrives here as 180, set by the
                // HoleTool constructor.
                sqlCommand.Parameters.AddWithValue("@TL_TIP_ANGLE", _tipAngle);
                // Every row with this description is updated; a description matching no row
                // changes nothing and still counts as success.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // The new connection starts closed, so it opens here and stays open for the
                // cut-data loop.
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();

                sqlCommand.ExecuteNonQuery();
                // The loop below uses &= so all entries run even after one fails; UpdateCutData
                // swallows its own exceptions, so only the TS_TOOL update can reach this catch.
                sqlCommand.Parameters.Clear();

                //----------------------------
                //Database: TOOL CUT DATA
                foreach (CutData cutData in _cutDataList)
                    result &= UpdateCutData(sqlConnection, cutData);
                //--------------------------- 
            }
            catch (Exception ex)
            {
                result = false;
                // For the log, each parameter name in the command text is swapped for its value,
                // e.g. @TL_TIP_ANGLE becomes 118.
                string query = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                    query = query.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());

                Log.LogExceptions.Add(new AppException(
                                                        DateTime.Now,
                                                        "Drill",
                                                        "UpdateTool",
                                                        ex.Message + "<BR>" + query
                                                        ));

                MessageBox.Show(
                                    "Error during update operation. See the debug file.",
                                    Application.ProductName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error
                                    );
            }
            finally
            {
                sqlCommand.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Updates the cut-data row keyed by cd.RecordID over the connection UpdateTool opened; it
        /// must be called while that connection is open, and it returns false after logging any
        /// error.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool result = true;
            SqlCommand sqlCommand = null;

            try
            {
                sqlCommand = new SqlCommand(
                                            "UPDATE TS_TOOL_CUT_DATA SET " +
                                                "TCD_APPLICATION_TYPE_ID=5," +
                                                        "TCD_PLUNGE_HOLE_ID=@TCD_PLUNGE_HOLE_ID," +
                                                            "TCD_PLUNGE_FEED=@TCD_PLUNGE_FEED," +
                                                                "TCD_DEPTH_HOLE_ID=@TCD_DEPTH_HOLE_ID," +
                                                                    "TCD_DEPTH=@TCD_DEPTH " +
                                                                        "WHERE " +
                                                                            "TCD_TOOL_CUT_DATA_ID=" +
                                                                                "@TCD_TOOL_CUT_DATA_ID",
                                            sqlConnection
                                            );

                // Metric writes 0 for both unit IDs; inch writes 3 for plunge and 1 for depth.
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_HOLE_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 3);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_FEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH_HOLE_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 1);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;
                string query = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                    query = query.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());

                Log.LogExceptions.Add(new AppException(
                                                        DateTime.Now,
                                                        "Drill",
                                                        "UpdateCutData",
                                                        ex.Message + "<BR>" + query
                                                        ));

                MessageBox.Show(
                                "Error during update operation. Check the query '" + sqlCommand.CommandText + "'",
                                Application.ProductName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                                );
            }
            finally
            {
                // Disposes the command only; UpdateTool closes the shared connection.
                sqlCommand.Dispose();
            }

            return result;
        }

        #endregion
    }
}
