/*
 * Reads a turning tool's insert, shank, orientation and tracking-point values from tool-assembly
 * XML and writes them to TS_TOOL, TS_MOUNTING and TS_TOOL_CUT_DATA. The constructor gathers values
 * in three passes (direct children, PartCut, PartNG), derives the cutter side and the rotated X/Z
 * offsets, then calls UpdateTool once. UpdateTool replaces the orientation angle and the reverse
 * flag based on the quadrant number and runs the tool and mounting updates on one connection. It
 * then calls UpdateCutData for each cut-data entry over that same open connection before closing
 * it. An event is logged only when every step succeeds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using WT2EC.Tools.Mill;

namespace WT2EC.Tools.Turn
{
    abstract class TurnTool : CuttingTool
    {
        /// <summary>
        /// Set to true when "sumarcinflZ" equals exactly 180; UpdateTool may replace it based on
        /// the quadrant number and cutting direction.
        /// </summary>
        private bool _reverseMounting;
        private double _cutterThickness;
        /// <summary>
        /// Holds the raw "sumarcinflY" angle during construction, where it is used for the offsets.
        /// UpdateTool overwrites it with 0, 90, -90 or 180 for the quadrants it handles.
        /// </summary>
        private double _orientationAngle;
        /// <summary>
        /// The "Orientation" value. UpdateTool acts only on the quadrant numbers listed in its
        /// switches; any other number keeps the values read from the XML.
        /// </summary>
        private int _quadrantNr;
        /// <summary>
        /// Chosen once from the raw angle and not recomputed when UpdateTool rewrites the angle.
        /// </summary>
        private OrientationType _orientationType;

        protected double _cutterIncludedAngle;
        protected double _cutterSideAngle;
        /// <summary>
        /// Tracking-point offsets rotated by the negated orientation angle. They are written to
        /// TS_MOUNTING, negated, only when the graphic file type is Stl.
        /// </summary>
        protected double _xOffset;
        protected double _zOffset;
        
        /// <summary>
        /// Set in UpdateTool from GraphicFileManager.hasGraphicFile; it decides shank visibility
        /// and which mounting columns are updated.
        /// </summary>
        protected GraphicFileType _fileType;
        protected ToolSide _cutterSide;

        /// <summary>
        /// Returns the current field, so a read before UpdateTool runs can give a different value
        /// than a read afterwards.
        /// </summary>
        public double OrientationAngle
        {
            get { return _orientationAngle; }
        }

        public TurnTool(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString, ToolCategory type) : base(xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            foreach (XElement xse in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                switch(xse.Attribute("name").Value)
                {
                    case "CMainArc":
                        _cutterSideAngle = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "Orientation":
                        _quadrantNr = Convert.ToInt32(xse.Attribute("value").Value);
                        break;
                    case "sumarcinflY":
                        _orientationAngle = Convert.ToDouble(xse.Attribute("value").Value);

                        // The angle is truncated toward zero before matching, so 90.7 counts as 90
                        // (Radial) and 45 falls to DefinedAngle; both -90 and 270 mean BackRadial.
                        switch ((int)_orientationAngle)
                        {
                            case 0:
                                _orientationType = OrientationType.Axial;
                                break;
                            case 90:
                                _orientationType = OrientationType.Radial;
                                break;
                            case 180:
                                _orientationType = OrientationType.BackAxial;
                                break;
                            case -90:
                            case 270:
                                _orientationType = OrientationType.BackRadial;
                                break;
                            default:
                                _orientationType= OrientationType.DefinedAngle;
                                break;
                        }
                        break;
                    case "sumarcinflZ":
                        // Exact equality: only a value that parses to 180 sets reverse mounting
                        // here.
                        _reverseMounting = Convert.ToDouble(xse.Attribute("value").Value) == 180d;
                        break;
                    case "ToolShiftX":
                        _trackingPointDistanceX = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            // Expects a PartCut child; its "NeckDia" entry supplies the insert thickness.
            foreach (XElement xse in xeToolAssembly.Element("PartCut").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CLength":
                        _cutterLength = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "CRadius":
                        _cutterRadius = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "NeckDia":
                        _cutterThickness = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            // Starting both values at NaN makes the comparisons below false when an entry is
            // missing, so the cutter side falls to Right.
            double freeArc = Double.NaN, mainArc = Double.NaN;

            foreach (XElement xse in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xse.Attribute("name").Value)
                {
                    case "CFreeArc":
                        freeArc = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "CMainArc":
                        mainArc = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "MatchSize1":
                        _shankDiameter = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "ZInfluence":
                        _shankLength = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            }

            // Left only when "CFreeArc" is positive and "CMainArc" is exactly zero. For example, 5
            // and 0 give Left, while 5 and 3 give Right.
            _cutterSide = freeArc > 0 && mainArc == 0 ? ToolSide.Left : ToolSide.Right;

            // Rotates the tracking point (X, Z) by the negated orientation angle in degrees. With
            // angle 0 this gives _zOffset = -Z and _xOffset = -X. With angle 90, sin(-90°) = -1,
            // giving _zOffset = -X and _xOffset = Z. The raw angle is used here, before UpdateTool
            // rewrites it.
            _zOffset = -(-_trackingPointDistanceX * Math.Sin(-OrientationAngle * (Math.PI / 180)) + _trackingPointDistanceZ * Math.Cos(-OrientationAngle * (Math.PI / 180)));
            _xOffset = -_trackingPointDistanceX * Math.Cos(-OrientationAngle * (Math.PI / 180)) - _trackingPointDistanceZ * Math.Sin(-OrientationAngle * (Math.PI / 180));

            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "TurnTool data inserted in the database"));
        }

        /// <summary>
        /// Returns false when the connection string is null or empty (a message box is shown,
        /// nothing is logged) or when any step throws. Otherwise it returns the combined result of
        /// the cut-data updates.
        /// </summary>
        private bool UpdateTool(string connectionString, string edgecamUserDirectory)
        {
            bool result = true;

            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                // Must run before the TS_TOOL update, because _fileType feeds shank visibility and
                // the optional columns of the mounting query.
                _fileType = GraphicFileManager.hasGraphicFile(edgecamUserDirectory, ToolCategory.Turn, this);

                // Radial orientations map to ±90 and all others to 0 or 180. Example: a Radial
                // tool in quadrant 3 gets 90, with reverse set to true unless its cutting
                // direction is Left. The same quadrant number follows different reverse rules in
                // the two branches.
                if (_orientationType == OrientationType.Radial || _orientationType == OrientationType.BackRadial)
                {
                    switch (_quadrantNr)
                    {
                        case 1:
                            _orientationAngle = -90;
                            _reverseMounting = _cuttingDirection != CuttingDirection.Left;
                            break;
                        case 2:
                        case 6:
                            _orientationAngle = -90;
                            _reverseMounting = _cuttingDirection == CuttingDirection.Left;
                            break;
                        case 3:
                        case 8:
                            _orientationAngle = 90;
                            _reverseMounting = _cuttingDirection != CuttingDirection.Left;
                            break;
                        case 4:
                            _orientationAngle = 90;
                            _reverseMounting = _cuttingDirection == CuttingDirection.Left;
                            break;
                    }
                }
                else
                {
                    // Covers Axial, BackAxial and DefinedAngle; quadrants 2 and 7 share one rule,
                    // as do quadrants 3 and 5.
                    switch (_quadrantNr)
                    {
                        case 1:
                            _orientationAngle = 180;
                            _reverseMounting = _cuttingDirection == CuttingDirection.Left;
                            break;
                        case 2:
                        case 7:
                            _orientationAngle = 0;
                            _reverseMounting = _cuttingDirection != CuttingDirection.Left;
                            break;
                        case 3:
                        case 5:
                            _orientationAngle = 0;
                            _reverseMounting = _cuttingDirection == CuttingDirection.Left;
                            break;
                        case 4:
                            _orientationAngle = 180;
                            _reverseMounting = _cuttingDirection != CuttingDirection.Left;
                            break;
                    }
                }
                
                // TL_SYMBOL_ID is fixed at 0, and the hand of tool is the integer value of the
                // cutting-direction enum.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_HAND_OF_TOOL_ID=@TL_HAND_OF_TOOL_ID, TL_SYMBOL_ID=0, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_INSERT_THICKNESS=@TL_INSERT_THICKNESS, TL_SHANK_VISIBILITY=@TL_SHANK_VISIBILITY, TL_SHANK_LENGTH=@TL_SHANK_LENGTH, TL_SHANK_WIDTH=@TL_SHANK_WIDTH, TL_SHANK_DEPTH=@TL_SHANK_DEPTH WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_HAND_OF_TOOL_ID", (int)_cuttingDirection);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_INSERT_THICKNESS", _cutterThickness);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_VISIBILITY", _fileType != GraphicFileType.Stl);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_LENGTH", _shankLength);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter);
                // The same shank diameter is used for both width and depth.
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_DEPTH", _shankDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Opens the connection only when it is closed; it stays open for the mounting
                // update and the cut-data loop.
                if (sqlConnection.State == ConnectionState.Closed) { sqlCommand.Connection.Open(); }
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // Each optional assignment ends with a comma so that the fixed MNT_REVERSE part
                // follows correctly. Their parameters are added only under the same Stl condition,
                // which keeps placeholders and parameters matched. The row is found by WinToolID
                // rather than by the description.
                sqlCommand = new SqlCommand("UPDATE TS_MOUNTING SET MNT_GAUGE_Z=@MNT_GAUGE_Z, MNT_GAUGE_X=@MNT_GAUGE_X, MNT_LOADING_ANGLE=@MNT_LOADING_ANGLE, MNT_Z_OFFSET=@MNT_Z_OFFSET," + $"{(_fileType == GraphicFileType.Stl ? "MNT_TOOL_GRAPHIC_FILE=@MNT_TOOL_GRAPHIC_FILE," : string.Empty)}" + $"{(_fileType == GraphicFileType.Stl ? "MNT_X_OFFSET=@MNT_X_OFFSET," : string.Empty)}" + "MNT_REVERSE=@MNT_REVERSE, MNT_GAUGE_POINT_ID=@MNT_GAUGE_POINT_ID, MNT_HOLDER_OFFSET_ORIGIN=1 WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_Z", _trackingPointDistanceZ);
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_X", _trackingPointDistanceX);
                sqlCommand.Parameters.AddWithValue("@MNT_LOADING_ANGLE", OrientationAngle);
                // Without an Stl file the Z offset is the shank length; with one it is the negated
                // rotated offset, which at angle 0 equals Z.
                sqlCommand.Parameters.AddWithValue("@MNT_Z_OFFSET", _fileType != GraphicFileType.Stl ? _shankLength : -_zOffset);
                if(_fileType==GraphicFileType.Stl)
                {
                    sqlCommand.Parameters.AddWithValue("@MNT_TOOL_GRAPHIC_FILE", WinToolID + ".stl");
                    sqlCommand.Parameters.AddWithValue("@MNT_X_OFFSET", -_xOffset);
                }
                sqlCommand.Parameters.AddWithValue("@MNT_REVERSE", _reverseMounting);
                // Gauge point 0 for a Neutral tool and 2 for any other direction.
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_POINT_ID", _cuttingDirection == CuttingDirection.Neutral ? 0 : 2);
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // The &= operator evaluates every call, so each cut-data row is tried even after a
                // failure, and any single failure makes the whole result false.
                foreach(CutData cd in _cutDataList)
                    result &= UpdateCutData(sqlConnection, cd);
             }
            catch (Exception ex)
            {
                result = false;

                // Rebuilds the SQL text with values inlined for the log; it stays empty when the
                // failure happens before sqlCommand is created.
                string query_parametrized = sqlCommand?.CommandText;
                if (sqlCommand != null)
                    foreach (SqlParameter param in sqlCommand.Parameters)
                    {
                        query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                    }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "TurnTool", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The connection is closed here, after the cut-data loop, which needs it to be
                // open.
                sqlCommand?.Dispose();

                if (sqlConnection.State != ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Updates one TS_TOOL_CUT_DATA row by its record ID on the caller's connection. It neither
        /// opens nor closes that connection, so it must be called while UpdateTool holds it open.
        /// On an exception it logs the error, shows the query in a message box and returns false.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool result = true;
            SqlCommand sqlCommand = null;

            try
            {                
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_SPEED_TURN_ID=@TCD_SPEED_TURN_ID,TCD_SPEED=@TCD_SPEED WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);               
                // 0 for Metric units, 1 for any other unit.
                sqlCommand.Parameters.AddWithValue("@TCD_SPEED_TURN_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 1);
                // The speed column takes the entry's Plunge value.
                sqlCommand.Parameters.AddWithValue("@TCD_SPEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();                
            }
            catch (Exception ex)
            {
                result = false;

                string query_parametrized = sqlCommand.CommandText;
                foreach (SqlParameter param in sqlCommand.Parameters)
                {
                    query_parametrized = query_parametrized.Replace(param.ParameterName, param.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "TurnTool", "UpdateTool", ex.Message + "<BR>" + query_parametrized));
                MessageBox.Show("Error during update operation. Check the query '"+ sqlCommand.CommandText+"'", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Only the command is disposed; the connection belongs to UpdateTool.
                sqlCommand.Dispose();
            }

            return result;
        }
    }
}
