/*
 * Holds the milling data shared by the Endmill, Facemill, SlotDrill and Taper classes and writes
 * it to the database as soon as an instance is built. The constructor reads the top-level
 * name/value elements and the PartNG children. UpdateTool then opens one connection and runs, in
 * order, a TS_TOOL update keyed by tool description, a TS_MOUNTING update keyed by WinToolID, and
 * one TS_TOOL_CUT_DATA update per entry in _cutDataList. All of this happens inside the base
 * constructor, so derived constructors see the fields only afterwards, with the shank length
 * already reduced by the cutter length.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal abstract class MillTool : CuttingTool
    {
        private int _teethNumber;

        /// <summary>
        /// Read from CenterC. The Endmill, Facemill, SlotDrill and Taper updates write it again.
        /// </summary>
        protected bool _centreCuttingEnabled;
        /// <summary>
        /// Read from SumArcInfluence.
        /// </summary>
        public double OrientationAngle { get; }

        public MillTool(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString)
            : base(xeToolAssembly, connectionString, ToolCategory.Mill)
        {
            // Each attributed child must carry name and value attributes, or a
            // NullReferenceException leaves the constructor. Unknown names are skipped, and a
            // repeated name keeps its last value. CenterC goes through Convert.ToBoolean, so only
            // True or False, in any case, parses.
            foreach (var xeGeometry in (from xse in xeToolAssembly.Elements() where xse.HasAttributes select xse))
            {
                switch (xeGeometry.Attribute("name").Value)
                {
                    case "CenterC":
                        _centreCuttingEnabled = Convert.ToBoolean(xeGeometry.Attribute("value").Value);
                        break;
                    case "CLength":
                        _cutterLength = Convert.ToDouble(xeGeometry.Attribute("value").Value);
                        break;
                    case "DMC":
                        _cutterDiameter = Convert.ToDouble(xeGeometry.Attribute("value").Value);
                        break;
                    case "SumArcInfluence":
                        OrientationAngle = Convert.ToDouble(xeGeometry.Attribute("value").Value);
                        break;
                    case "Teeth":
                        _teethNumber = Convert.ToInt32(xeGeometry.Attribute("value").Value);
                        break;
                }
            }

            // PartNG must exist as a child element. ZInfluence is read as a total length here, and
            // UpdateTool later subtracts the cutter length from it.
            foreach (var xePart in (from xse in xeToolAssembly.Element("PartNG").Elements() where xse.HasAttributes select xse))
            {
                switch (xePart.Attribute("name").Value)
                {
                    case "NeckDia":
                        _shankDiameter = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                    case "ZInfluence":
                        _shankLength = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                }
            }

            if (UpdateTool(connectionString, edgecamUserDirectory))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "MillTool data inserted in the database"));
            }
        }

        /// <summary>
        /// Returns false without touching the database when the connection string is null or empty.
        /// Otherwise, an exception before the cut-data loop skips the remaining statements, and it
        /// is logged with the parameter values substituted and shown once.
        /// </summary>
        private bool UpdateTool(string connectionString, string edgecamUserDirectory)
        {
            var result = true;

            if (string.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                // The result decides which graphic-file columns are written. Dxf sets both the
                // TS_TOOL and TS_MOUNTING files to WinToolID.csv and hides the shank. Stl sets
                // only TS_MOUNTING, to WinToolID.stl. Any other result leaves both columns alone
                // and shows the shank.
                var graphicFileType = GraphicFileManager.hasGraphicFile(edgecamUserDirectory, ToolCategory.Mill, this);

                // Changes the field itself, so the subtraction happens once per call, and the
                // constructor makes the only call. Example: ZInfluence 80 and CLength 30 leave 50,
                // which is written as both TL_SHANK_LENGTH and MNT_Z_OFFSET.
                _shankLength -= _cutterLength;

                // The optional SET fragments and the AddWithValue calls below test the same
                // conditions. Keep them in step, because a fragment without its parameter makes
                // the statement fail.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET " +
                    $"{((graphicFileType == GraphicFileType.Dxf) ? "TL_TOOL_GRAPHIC_FILE=@TL_TOOL_GRAPHIC_FILE," : string.Empty)}" +
                    "TL_TEETH=@TL_TEETH, TL_HAND_OF_THREAD_ID=@TL_HAND_OF_THREAD_ID, TL_SHANK_VISIBILITY=@TL_SHANK_VISIBILITY, TL_SHANK_LENGTH=@TL_SHANK_LENGTH" +
                    $"{((_shankDiameter > 0) ? ", TL_SHANK_WIDTH=@TL_SHANK_WIDTH" : string.Empty)}" +
                    " WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);

                if (graphicFileType == GraphicFileType.Dxf)
                {
                    sqlCommand.Parameters.AddWithValue("@TL_TOOL_GRAPHIC_FILE", WinToolID + ".csv");
                }

                sqlCommand.Parameters.AddWithValue("@TL_TEETH", _teethNumber);
                sqlCommand.Parameters.AddWithValue("@TL_HAND_OF_THREAD_ID", (int)_cuttingDirection);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_VISIBILITY", graphicFileType != GraphicFileType.Dxf);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_LENGTH", _shankLength);
                if (_shankDiameter > 0) { sqlCommand.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter); }
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", this.ToolDescription);

                // The connection is new and still closed here. Once opened, it stays open for the
                // mounting and cut-data commands that share it.
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlCommand.Connection.Open();
                }
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                sqlCommand =
                    new SqlCommand("UPDATE TS_MOUNTING SET " +
                        $"{((graphicFileType == GraphicFileType.Dxf || graphicFileType == GraphicFileType.Stl) ? "MNT_TOOL_GRAPHIC_FILE=@MNT_TOOL_GRAPHIC_FILE," : string.Empty)}" +
                        "MNT_Z_OFFSET=@MNT_Z_OFFSET, MNT_GAUGE_Z=@MNT_GAUGE_Z WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);

                if (graphicFileType == GraphicFileType.Dxf || graphicFileType == GraphicFileType.Stl)
                {
                    sqlCommand.Parameters.AddWithValue("@MNT_TOOL_GRAPHIC_FILE", WinToolID + "." + (graphicFileType == GraphicFileType.Dxf ? "csv" : "stl"));
                }

                sqlCommand.Parameters.AddWithValue("@MNT_Z_OFFSET", _shankLength);
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_Z", _trackingPointDistanceZ);
                // Mounting rows are matched by WinToolID, not by the tool description used for
                // TS_TOOL.
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // Each row's own errors are caught inside UpdateCutData; any failed row makes the
                // return value false.
                foreach (CutData cutdata in _cutDataList)
                {
                    // The &= operator does not short-circuit, so every row is attempted even after
                    // one fails.
                    result &= UpdateCutData(sqlConnection, cutdata);
                }
            }
            catch (Exception ex)
            {
                result = false;
                // sqlCommand is still null if the failure came before the first command was built,
                // for example in hasGraphicFile. The log entry then holds only the message.
                var cmdText = sqlCommand?.CommandText;
                if (sqlCommand != null)
                {
                    foreach (SqlParameter sp in sqlCommand.Parameters)
                    {
                        cmdText = cmdText.Replace(sp.ParameterName, sp.Value.ToString());
                    }
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "MillTool", "UpdateTool", ex.Message + "<BR>" + cmdText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand?.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Close();
                }
                sqlConnection?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Runs on the caller's open connection and leaves it open, because closing it is
        /// UpdateTool's job. TCD_APPLICATION_TYPE_ID is fixed at 3 and TCD_SPEED_RPM_ID at 0. Each
        /// failing row shows its own message box with the raw query, so several bad rows mean
        /// several boxes.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            var result = true;
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=3," +
                    "TCD_FEEDRATE_MILL_ID=@TCD_FEEDRATE_MILL_ID,TCD_FEEDRATE=@TCD_FEEDRATE,TCD_SPEED_RPM_ID=0,TCD_SPEED=@TCD_SPEED," +
                                "TCD_PLUNGE_MILL_ID=@TCD_PLUNGE_MILL_ID,TCD_PLUNGE_FEED=@TCD_PLUNGE_FEED," +
                                "TCD_DEPTH_MILL_ID=@TCD_DEPTH_MILL_ID,TCD_DEPTH=@TCD_DEPTH" +
                                " WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);

                // The Metric unit sets all three unit IDs to 0. Any other unit sets the feed,
                // plunge and depth IDs to 3, 2 and 1.
                sqlCommand.Parameters.AddWithValue("@TCD_FEEDRATE_MILL_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 3);
                sqlCommand.Parameters.AddWithValue("@TCD_FEEDRATE", cd.Feedrate);
                sqlCommand.Parameters.AddWithValue("@TCD_SPEED", cd.Speed);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_MILL_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 2);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_FEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH_MILL_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 1);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                result = false;
                var cmdText = sqlCommand.CommandText;
                foreach (SqlParameter sp in sqlCommand.Parameters)
                {
                    cmdText = cmdText.Replace(sp.ParameterName, sp.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "MillTool", "UpdateCutData", ex.Message + "<BR>" + cmdText));
                MessageBox.Show("Error during update operation. Check the query '" + sqlCommand.CommandText + "'", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return result;
        }
    }
}
