/*
 * Finishes a countersink's record in the Edgecam tool database after HoleTool's constructor has
 * parsed the tool XML and written the shared columns. The constructor calls UpdateTool, which
 * opens one connection and updates the TS_TOOL row matched by ToolDescription with the countersink
 * type, diameter, flute length and tip angle. It then passes that open connection to UpdateCutData
 * once for each entry in _cutDataList. HoleTool's own private UpdateTool runs first, during base
 * construction, so the values written here are applied on top of it. Failures are logged with the
 * parameter-filled query and shown in a message box instead of being thrown.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    class Countersink : HoleTool
    {
        #region Constructors

        public Countersink(
                            string edgecamUserDir,
                            XElement xeToolAssembly,
                            string connectionString
                            ) : base(
                                        edgecamUserDir,
                                        xeToolAssembly,
                                        connectionString
                                        )
        {
            // By now base construction has parsed every field and run HoleTool's update; the event
            // is logged only when this class's update fully succeeds.
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(
                                                DateTime.Now,
                                                "Countersink data inserted in the database"
                                                ));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true only if the TS_TOOL update and every cut-data update succeed; this method
        /// owns the connection and closes and disposes it in finally on every path.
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
                                                        "TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, " +
                                                            "TL_TIP_ANGLE=@TL_TIP_ANGLE " +
                                                                "WHERE " +
                                                                    "TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION",
                                            sqlConnection
                                            );

                // Stores the enum's integer: Countersink is 4, counting from Drill 0 after
                // Undefined -1.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.Countersink);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_TIP_ANGLE", _tipAngle);
                // Rows are matched by description; if none match, nothing changes, the zero row
                // count is not checked, and result stays true.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // The connection was just created, so it is opened here and stays open for the
                // cut-data updates below.
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();

                sqlCommand.ExecuteNonQuery();
                // The loop below uses &= so every cut-data entry is attempted even after one
                // fails; UpdateCutData catches its own errors, so a failure there lowers result
                // without reaching this catch.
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
                // Builds a readable query for the log by replacing each parameter name with its
                // value, e.g. @TL_DIAMETER becomes 12.5 for a 12.5 diameter.
                string query = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                    query = query.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());

                Log.LogExceptions.Add(new AppException(
                                                        DateTime.Now,
                                                        "Countersink",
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
        /// Updates one TS_TOOL_CUT_DATA row identified by cd.RecordID over the caller's already
        /// open connection, which it neither opens nor closes; returns false after logging any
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

                // The unit IDs depend only on the unit setting: metric writes 0 for both, inch
                // writes 3 for plunge and 1 for depth.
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
                                                        "Countersink",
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
                // Only the command is disposed; the shared connection stays open for the next
                // entry.
                sqlCommand.Dispose();
            }

            return result;
        }

        #endregion
    }
}
