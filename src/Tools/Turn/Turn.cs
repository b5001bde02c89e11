/*
 * Reads a turning tool's angles and insert length from its XML assembly element, derives the
 * included angle, and writes the tool and its cut data into existing database rows. The
 * constructor runs after the base TurnTool constructor and reads rake, inclination and insert
 * length from PartNG. It then reads the included angle from the assembly's own children, which
 * depends on the length just read, and calls UpdateTool, so building a Turn changes the database.
 * UpdateTool opens one connection, updates TS_TOOL by description, lends it to UpdateCutData per
 * record, then closes it.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Turn
{
    class Turn : TurnTool
    {
        /// <summary>
        /// Written to TL_INCLINATION_ANGLE; stays 0 when PartNG has no ArcInfluenceZ entry.
        /// </summary>
        private double _inclinationAngle;
        /// <summary>
        /// Written to TL_RAKE_ANGLE; stays 0 when PartNG has no ArcInfluenceX entry.
        /// </summary>
        private double _rakeAngle;
        public Turn(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString) : base(edgecamUserDirectory, xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            // PartNG is read first because the included-angle test below uses _cutterLength, which
            // a CLength entry may replace here.
            foreach (XElement xe in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xe.Attribute("name").Value)
                {
                    case "ArcInfluenceX":
                        _rakeAngle = Convert.ToDouble(xe.Attribute("value").Value);
                        break;
                    case "ArcInfluenceZ":
                        _inclinationAngle = Convert.ToDouble(xe.Attribute("value").Value);
                        break;
                    case "CLength": // It defines the cutting edge width  
                        double insertSize = Convert.ToDouble(xe.Attribute("value").Value);
                        // Only a positive value replaces the inherited length; zero or negative
                        // leaves it unchanged.
                        if (insertSize > 0) _cutterLength = insertSize; 
                        break;
                    default:
                        break;
                }
            }

            // This scans the direct children of the assembly element, not PartNG; if several are
            // named CArc, the last one decides.
            foreach (XElement xe in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                // For C shape tool the included angle of the cutter is calculated. For all other cases there is not this parameter as it is defined bij the inset shape   
                if (xe.Attribute("name").Value == "CArc")
                {
                    // When twice the radius lies within 10% of the length, the angle is forced to
                    // 90 and the CArc value is ignored. Example: radius 6, length 12 gives |12 -
                    // 12| = 0 < 1.2, so 90; radius 5, length 12 gives 2, not below 1.2, so the
                    // CArc value is used. With a length of 0 the bound is 0, the test cannot pass,
                    // and CArc is used.
                    _cutterIncludedAngle = Math.Abs(2 * _cutterRadius - _cutterLength) < 0.1 * _cutterLength ? 90 : Convert.ToDouble(xe.Attribute("value").Value);
                }
            }

            // The success event is added only when all updates succeeded; failures were already
            // logged inside UpdateTool.
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Turn data inserted in the database"));
        }

        /// <summary>
        /// Returns false if the tool update throws or any cut-data update reports failure; a
        /// description matching no TS_TOOL row raises no error and leaves the result true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool succeeded = true;
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand command = null;
            try
            {
                // TL_INSERT_SIZE_STORED_ID is fixed at 0 in the statement text; every other column
                // comes from a parameter.
                command = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_TURN_ID=@TL_TOOL_TYPE_TURN_ID, TL_INSERT_SIZE=@TL_INSERT_SIZE, TL_ANGLE=@TL_ANGLE, TL_INCLUDED_ANGLE=@TL_INCLUDED_ANGLE, TL_ANGLE_STORED_ID=@TL_ANGLE_STORED_ID, TL_RAKE_ANGLE=@TL_RAKE_ANGLE, TL_INCLINATION_ANGLE=@TL_INCLINATION_ANGLE, TL_INSERT_SIZE_STORED_ID=0 WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                command.Parameters.AddWithValue("@TL_TOOL_TYPE_TURN_ID", (int)TurnToolType.Turn);
                command.Parameters.AddWithValue("@TL_INSERT_SIZE", _cutterLength);
                command.Parameters.AddWithValue("@TL_ANGLE", _cutterSideAngle);
                command.Parameters.AddWithValue("@TL_INCLUDED_ANGLE", _cutterIncludedAngle);
                // ToolSide.Side is stored as 0 and any other side as 1.
                command.Parameters.AddWithValue("@TL_ANGLE_STORED_ID", _cutterSide == ToolSide.Side ? 0 : 1);
                command.Parameters.AddWithValue("@TL_RAKE_ANGLE", _rakeAngle);
                command.Parameters.AddWithValue("@TL_INCLINATION_ANGLE", _inclinationAngle);
                command.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                // The connection was just created, so it is closed here and gets opened before the
                // statement.
                if (sqlConnection.State == System.Data.ConnectionState.Closed) command.Connection.Open();
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                // The &= keeps the loop going after a failed record, so every record is tried and
                // a single failure makes the result false; UpdateCutData catches its own
                // exceptions.
                foreach (CutData cd in _cutDataList)
                {
                    succeeded &= UpdateCutData(sqlConnection, cd);
                }
            }
            catch (Exception ex)
            {
                succeeded = false;
                // For the log, each parameter name in the command text is replaced by the string
                // form of its value.
                string sqlQueryText = command.CommandText;
                foreach (SqlParameter sqlParameter in command.Parameters)
                {
                    sqlQueryText = sqlQueryText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Turn", "UpdateTool", $"{ex.Message}<BR>{sqlQueryText}"));
                MessageBox.Show($"Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Disposes the command; the connection is closed only if still open, and disposed
                // either way.
                command.Dispose();
                if (sqlConnection.State == System.Data.ConnectionState.Open)
                {
                    sqlConnection.Close();
                }
                sqlConnection.Dispose();
            }
            return succeeded;
        }

        /// <summary>
        /// Expects sqlConnection to be open already; it neither opens nor closes it, which the
        /// calling UpdateTool does.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool succeeded = true;
            SqlCommand command = null;
            try
            {
                command = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=0," +
                                                                    "TCD_FEEDRATE_TURN_ID=@TCD_FEEDRATE_TURN_ID,TCD_FEEDRATE=@TCD_FEEDRATE," +
                                                                    "TCD_DEPTH_TURN_ID=@TCD_DEPTH_TURN_ID,TCD_DEPTH=@TCD_DEPTH" + 
                                                                    " WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                // Metric units give 0 for both the feedrate and depth unit IDs; any other unit
                // gives 1.
                command.Parameters.AddWithValue("@TCD_FEEDRATE_TURN_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 1);
                command.Parameters.AddWithValue("@TCD_FEEDRATE", cd.Feedrate);
                command.Parameters.AddWithValue("@TCD_DEPTH_TURN_ID", (_unitMeasurement == UnitMeasurement.Metric ? 0 : 1));
                command.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
                // The row is addressed by the CutData's record ID, so existing cut-data rows are
                // changed and none are inserted.
                command.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception ex)
            {
                succeeded = false;
                string sqlQueryText = command.CommandText;
                foreach (SqlParameter sqlParameter in command.Parameters)
                {
                    sqlQueryText = sqlQueryText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Turn", "UpdateCutData", $"{ex.Message}<BR>{sqlQueryText}"));
                // Each failing record shows its own message box, so several failures mean several
                // dialogs.
                MessageBox.Show($"Error during update operation. Check the query '{command.CommandText}'", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                command.Dispose();
            }
            return succeeded;
        }
    }
}
