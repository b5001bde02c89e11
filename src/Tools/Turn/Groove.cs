/*
 * Reads a groove tool's width and side angle from its XML assembly element, shifts the Z offset
 * for neutral tools, then writes the tool, its mounting and its cut data into existing database
 * rows. The constructor runs after the base TurnTool constructor and ends by calling UpdateTool,
 * so building a Groove changes the database. UpdateTool opens one connection and runs two
 * statements in order: TS_TOOL matched by description, then TS_MOUNTING matched by WinToolID. It
 * then lends the open connection to UpdateCutData for each cut-data record before closing it.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Turn
{
    class Groove : TurnTool
    {
        public Groove(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString) : base(edgecamUserDirectory, xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            // The width comes from the PartCut children and the side angle below from PartNG; a
            // name that repeats keeps its last value.
            foreach (XElement xe in xeToolAssembly.Element("PartCut").Elements().Where(xse => xse.HasAttributes))
            {
                if (xe.Attribute("name").Value == "CWidth")
                {
                    _cutterWidth = Convert.ToDouble(xe.Attribute("value").Value);
                }
            }

            foreach (XElement xe in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                if (xe.Attribute("name").Value == "CFreeArc")
                {
                    _cutterSideAngle = Convert.ToDouble(xe.Attribute("value").Value);
                }
            }

            // For a neutral cutting direction the Z offset grows by half the cutting edge: half
            // the length for an End-side tool, half the width otherwise. Example: a Side tool of
            // width 4 with a Z offset of 10 ends at 12.
            if (_cuttingDirection == CuttingDirection.Neutral)
            {
                _zOffset += _cutterSide == ToolSide.End ? _cutterLength / 2 : _cutterWidth / 2;
            }

            // The success event is added only when all updates succeeded; failures were already
            // logged inside UpdateTool.
            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Groove data inserted in the database"));
        }

        /// <summary>
        /// Returns false if either statement throws or any cut-data update reports failure; an
        /// UPDATE that matches no row is not an error and leaves the result true.
        /// </summary>
        private bool UpdateTool(string connectionString, string edgecamUserDirectory)
        {
            bool succeeded = true;
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand command = null;
            try
            {
                // The tool type is always ExternalGroove here, and TL_STYLE_ID stores the integer
                // value of the ToolSide enum.
                command = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_TURN_ID=@TL_TOOL_TYPE_TURN_ID, TL_REACH=@TL_REACH, TL_WIDTH=@TL_WIDTH, TL_STYLE_ID=@TL_STYLE_ID WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                command.Parameters.AddWithValue("@TL_TOOL_TYPE_TURN_ID", (int)TurnToolType.ExternalGroove);
                command.Parameters.AddWithValue("@TL_REACH", _cutterLength);
                command.Parameters.AddWithValue("@TL_WIDTH", _cutterWidth);
                command.Parameters.AddWithValue("@TL_STYLE_ID", (int)_cutterSide);
                command.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                // The connection was just created, so it is opened here; the mounting statement
                // below reuses it.
                if (sqlConnection.State == System.Data.ConnectionState.Closed) command.Connection.Open();
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                // Only for a Side tool does the statement also set MNT_GAUGE_POINT_ID to 0; the
                // interpolated piece is one of two fixed literals chosen by the side.
                command = new SqlCommand($"UPDATE TS_MOUNTING SET {(_cutterSide == ToolSide.Side ? "MNT_GAUGE_POINT_ID=0, " : string.Empty)}MNT_HOLDER_OFFSET_ORIGIN=@MNT_HOLDER_OFFSET_ORIGIN, MNT_Z_OFFSET=@MNT_Z_OFFSET WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                // A neutral direction stores origin 0, any other direction 1.
                command.Parameters.AddWithValue("@MNT_HOLDER_OFFSET_ORIGIN", _cuttingDirection == CuttingDirection.Neutral ? 0 : 1);
                // For an STL graphic file the negated Z offset is stored, including the neutral
                // adjustment made in the constructor; for other file types the shank length is
                // stored instead. Example: a Z offset of 12 is stored as -12.
                command.Parameters.AddWithValue("@MNT_Z_OFFSET", _fileType == GraphicFileType.Stl ? -_zOffset : _shankLength);
                command.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                // The &= keeps the loop going after a failed record, so every record is tried and
                // a single failure makes the result false.
                foreach (CutData cd in _cutDataList)
                {
                    succeeded &= UpdateCutData(sqlConnection, cd);
                }
            }
            catch (Exception ex)
            {
                succeeded = false;
                // command is whichever statement was assigned last, so the log shows that
                // statement with its parameter names replaced by their values as text.
                string sqlQueryText = command.CommandText;
                foreach (SqlParameter sqlParameter in command.Parameters)
                {
                    sqlQueryText = sqlQueryText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Groove", "UpdateTool", $"{ex.Message}<BR>{sqlQueryText}"));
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
        /// Expects sqlConnection to be open already; the calling UpdateTool opens and closes it.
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
                // The row is addressed by the CutData's record ID, so existing rows are changed
                // and none are inserted.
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Groove", "UpdateCutData", $"{ex.Message}<BR>{sqlQueryText}"));
                // Each failing record shows its own message box.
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
