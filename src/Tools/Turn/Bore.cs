/*
 * Reads a boring tool's angles from its XML assembly element and writes them, with its cut data,
 * into existing database rows. The constructor runs after the base TurnTool constructor. It takes
 * the rake and inclination angles from the PartNG children and the included angle from the
 * assembly's own children. It then calls UpdateTool at once, so building a Bore changes the
 * database. UpdateTool opens one connection, updates the TS_TOOL row matched by description, then
 * lends that open connection to UpdateCutData for each cut-data record before closing it.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Turn
{
    class Bore : TurnTool
    {
        /// <summary>
        /// Written to TL_INCLINATION_ANGLE; stays 0 when PartNG has no ArcInfluenceZ entry.
        /// </summary>
        private double _inclinationAngle;
        /// <summary>
        /// Written to TL_RAKE_ANGLE; stays 0 when PartNG has no ArcInfluenceX entry.
        /// </summary>
        private double _rakeAngle;
        public Bore(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString) : base(edgecamUserDirectory, xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            // Only children of PartNG that carry attributes are read, and a name that appears
            // twice overwrites the earlier value.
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
                    default:
                        break;
                }
            }

            // This scans the direct children of the assembly element, not PartNG; if several are
            // named CArc, the last one sets the included angle.
            foreach (XElement xe in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                // Included angle of the cutter
                if (xe.Attribute("name").Value == "CArc")
                {
                    _cutterIncludedAngle = Convert.ToDouble(xe.Attribute("value").Value);
                }
            }

            // The success event is added only when the tool row and every cut-data row updated
            // without exception; failures were already logged inside UpdateTool.
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Bore data inserted in the database"));
        }

        /// <summary>
        /// Returns false if the tool update throws or any cut-data update reports failure. An
        /// UPDATE that matches no row raises no error, so a description absent from TS_TOOL still
        /// yields true.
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
                command.Parameters.AddWithValue("@TL_TOOL_TYPE_TURN_ID", (int)TurnToolType.Bore);
                command.Parameters.AddWithValue("@TL_INSERT_SIZE", _cutterLength);
                command.Parameters.AddWithValue("@TL_ANGLE", _cutterSideAngle);
                command.Parameters.AddWithValue("@TL_INCLUDED_ANGLE", _cutterIncludedAngle);
                // ToolSide.Side is stored as 0 and any other side as 1.
                command.Parameters.AddWithValue("@TL_ANGLE_STORED_ID", _cutterSide == ToolSide.Side ? 0 : 1);
                command.Parameters.AddWithValue("@TL_RAKE_ANGLE", _rakeAngle);
                command.Parameters.AddWithValue("@TL_INCLINATION_ANGLE", _inclinationAngle);
                command.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                // The connection was just created, so it is closed here and gets opened before the
                // first statement.
                if (sqlConnection.State == System.Data.ConnectionState.Closed) command.Connection.Open();
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                // The &= keeps the loop going after a failed record, so every record is tried and
                // a single failure makes the result false; UpdateCutData catches its own
                // exceptions, so nothing here ends the loop early.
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Bore", "UpdateTool", $"{ex.Message}<BR>{sqlQueryText}"));
                MessageBox.Show($"Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Disposes the last command assigned; the connection is closed only if still open,
                // and disposed either way.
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
                // The row is addressed by the record ID held in the CutData, so existing cut-data
                // rows are changed and none are inserted.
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Bore", "UpdateCutData", $"{ex.Message}<BR>{sqlQueryText}"));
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
