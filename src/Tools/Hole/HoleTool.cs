/*
 * Base for hole-making tools: parses the tool assembly XML into cutter and holder dimensions, then
 * writes the columns shared by all hole tools into the Edgecam database. The constructor lets
 * CuttingTool handle the common data, reads named parameter elements from the assembly and from
 * its PartNG child, turns a zero tip angle into 180, and calls UpdateTool. UpdateTool checks for a
 * graphic file, runs the TS_TOOL and TS_MOUNTING updates on one connection, then calls
 * UpdateCutData for each cut-data entry on that same connection. Subclass constructors run their
 * own updates only after all of this is done.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    abstract class HoleTool : CuttingTool
    {
        #region Fields

        /// <summary>
        /// Tooth count read from the Teeth element and written to TL_TEETH.
        /// </summary>
        private int _teethNumber;
        /// <summary>
        /// Tip angle from CArc; subclasses write it to TL_TIP_ANGLE, and the constructor replaces 0
        /// with 180.
        /// </summary>
        protected double _tipAngle;

        #endregion

        #region Properties

        /// <summary>
        /// Set from SumArcInfluence; as a get-only auto property it can be assigned only in the
        /// constructor.
        /// </summary>
        public double RotationAngle { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Each child that has attributes must carry a name attribute, and each matched one a value
        /// attribute; unknown names are skipped and a repeated name keeps its last value.
        /// </summary>
        public HoleTool(
                        string edgecamUserDirectory,
                        XElement xeToolAssembly,
                        string connectionString
                        ) : base(
                                    xeToolAssembly,
                                    connectionString,
                                    ToolCategory.Hole
                                    )
        {
            //Get tool parameters
            foreach (XElement xse in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
                switch (xse.Attribute("name").Value)
                {
                    //------------------
                    // Info
                    case "CArc":
                        _tipAngle = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "CLength":
                        _cutterLength = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "DMC":
                        _cutterDiameter = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "SumArcInfluence":
                        RotationAngle = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    case "Teeth":
                        _teethNumber = Convert.ToInt32(xse.Attribute("value").Value);
                        break;
                        //------------------
                }

            //------------------
            // Holder
            foreach (XElement xse in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
                switch (xse.Attribute("name").Value)
                {
                    // Holder values come only from the PartNG child, which must be present;
                    // NeckDia feeds the optional shank width column.
                    case "NeckDia":
                        _shankDiameter = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                    // ZInfluence holds the full length here; UpdateTool subtracts the cutter
                    // length before writing it.
                    case "ZInfluence":
                        _shankLength = Convert.ToDouble(xse.Attribute("value").Value);
                        break;
                }
            //------------------

            //If there is no angle, then set to flat
            if (_tipAngle == 0)
                _tipAngle = 180;

            // This runs during base construction, so it always comes before any subclass
            // constructor body and that subclass's own update.
            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(
                                                DateTime.Now,
                                                "HoleTool data inserted in the database"
                                                ));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false without touching the database when the connection string is null or empty;
        /// otherwise returns true only if the tool, mounting and every cut-data update succeed.
        /// </summary>
        private bool UpdateTool(string connectionString, string edgecamUserDirectory)
        {
            bool result = true;

            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show(
                                "Invalid connection string to Edgecam database. See the debug file.",
                                Application.ProductName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                                );

                return false;
            }

            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;

            try
            {
                //----------------------------
                //Has the graphic file associated to the tool ?
                GraphicFileType graphicFileType = GraphicFileManager.hasGraphicFile(edgecamUserDirectory, ToolCategory.Hole, this);
                // hasGraphicFile is called while _shankLength still holds the untrimmed value. The
                // subtraction changes the field itself: ZInfluence 80 with CLength 30 leaves 50,
                // which is written as both TL_SHANK_LENGTH and MNT_Z_OFFSET.
                _shankLength -= _cutterLength;
                //--------------------------- 

                //----------------------------
                //Define the sql statement
                sqlCommand = new SqlCommand(
                                            "UPDATE TS_TOOL SET " +
                                                $"{(graphicFileType == GraphicFileType.Dxf ? "TL_TOOL_GRAPHIC_FILE=@TL_TOOL_GRAPHIC_FILE," : string.Empty)}" +
                                                    "TL_FLUTE_LENGTH = @TL_FLUTE_LENGTH, " +
                                                        "TL_TEETH=@TL_TEETH, " +
                                                            "TL_HAND_OF_THREAD_ID=@TL_HAND_OF_THREAD_ID, " +
                                                                "TL_SHANK_VISIBILITY=@TL_SHANK_VISIBILITY, " +
                                                                    "TL_SHANK_LENGTH=@TL_SHANK_LENGTH" +
                                                                        $"{(_shankDiameter > 0 ? ", TL_SHANK_WIDTH=@TL_SHANK_WIDTH" : string.Empty)}" +
                                                                            " WHERE " +
                                                                                "TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION",
                                            sqlConnection
                                            );

                // The graphic-file column is in the SQL only for DXF graphics, so its parameter is
                // added under the same condition; the file name is WinToolID with a .csv
                // extension.
                if (graphicFileType == GraphicFileType.Dxf)
                    sqlCommand.Parameters.AddWithValue("@TL_TOOL_GRAPHIC_FILE", $"{WinToolID}.csv");


                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_TEETH", _teethNumber);
                sqlCommand.Parameters.AddWithValue("@TL_HAND_OF_THREAD_ID", (int)_cuttingDirection);
                // True only when graphicFileType is None; a found DXF or STL graphic sets it to
                // false.
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_VISIBILITY", graphicFileType == GraphicFileType.None);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_LENGTH", _shankLength);

                // Matches the conditional shank-width fragment in the SQL; a zero or negative
                // diameter leaves the stored width unchanged.
                if (_shankDiameter > 0)
                    sqlCommand.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter);

                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // The connection is new, so it opens here and stays open for the mounting and
                // cut-data updates.
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
                //--------------------------- 

                //----------------------------
                //Mounting
                sqlCommand = new SqlCommand(
                                            "UPDATE TS_MOUNTING SET " +
                                                $"{(graphicFileType != GraphicFileType.None ? "MNT_TOOL_GRAPHIC_FILE=@MNT_TOOL_GRAPHIC_FILE," : string.Empty)}" +
                                                    "MNT_Z_OFFSET=@MNT_Z_OFFSET, " +
                                                        "MNT_GAUGE_Z=@MNT_GAUGE_Z " +
                                                            "WHERE " +
                                                                "MNT_ID_CODE=@MNT_ID_CODE",
                                            sqlConnection
                                            );

                // Either graphic type sets the mounting file: DXF gives WinToolID plus .csv, STL
                // gives .stl, e.g. T100.stl.
                if (graphicFileType != GraphicFileType.None)
                    sqlCommand.Parameters.AddWithValue("@MNT_TOOL_GRAPHIC_FILE", $"{WinToolID}.{(graphicFileType == GraphicFileType.Dxf ? "csv" : "stl")}");

                // Reuses the trimmed shank length, the same value written to TL_SHANK_LENGTH.
                sqlCommand.Parameters.AddWithValue("@MNT_Z_OFFSET", _shankLength);
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_Z", _trackingPointDistanceZ);
                // Mounting rows are matched by WinToolID, while the tool row is matched by
                // ToolDescription.
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);

                sqlCommand.ExecuteNonQuery();
                // The following loop uses &= so all entries are tried; UpdateCutData handles its
                // own exceptions.
                sqlCommand.Parameters.Clear();
                //---------------------------            

                //----------------------------
                //Database: TOOL CUT DATA
                foreach (CutData cutData in _cutDataList)
                    result &= UpdateCutData(sqlConnection, cutData);
                //--------------------------- 
            }
            catch (Exception ex)
            {
                result = false;
                // sqlCommand is still null when the failure comes before the first command is
                // built, for example in hasGraphicFile, so the logged query is then null.
                string query = sqlCommand?.CommandText;
                if (sqlCommand != null)
                    foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                        query = query.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());

                Log.LogExceptions.Add(new AppException(
                                                        DateTime.Now,
                                                        "HoleTool",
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
                // The null-conditional dispose covers the same early-failure case; the connection
                // is closed and disposed here on every path.
                sqlCommand?.Dispose();

                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Sets speed and plunge unit on the cut-data row keyed by RecordID over the caller's open
        /// connection; subclass updates later write plunge feed and depth to the same rows.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool result = true;
            SqlCommand sqlCommand = null;

            try
            {
                sqlCommand = new SqlCommand(
                                            "UPDATE TS_TOOL_CUT_DATA SET " +
                                                "TCD_SPEED_RPM_ID=0," +
                                                    "TCD_SPEED=@TCD_SPEED," +
                                                        "TCD_PLUNGE_HOLE_ID=@TCD_PLUNGE_HOLE_ID" +
                                                            " WHERE " +
                                                                "TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID",
                                            sqlConnection
                                            );

                sqlCommand.Parameters.AddWithValue("@TCD_SPEED", cd.Speed);
                // Metric gives 0 and inch gives 3, the same mapping the subclasses write.
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_HOLE_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 3);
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
                                                        "HoleTool",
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
                // Only the command is disposed; the connection belongs to UpdateTool.
                sqlCommand.Dispose();
            }

            return result;
        }

        #endregion
    }
}
