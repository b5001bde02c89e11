/*
 * Reads a probe's diameter and neck dimensions from the tool assembly XML and writes them to the
 * tool and mounting rows of the tool database. It also writes a derived holder Z offset and an
 * optional graphic file name. The constructor parses the parts, adjusts the shank length, computes
 * the offset and then calls UpdateTool. UpdateTool asks GraphicFileManager which kind of graphic
 * file exists for this probe and shapes both UPDATE statements around that answer.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools
{
    /// <summary>
    /// Class for probe tool
    /// </summary>
    internal class ProbeTool : BaseTool
    {
        // Tool assembly data
        private double _holderZOffset;
        /// <summary>
        /// Set only from the DMC field, so it stays 0 when the selected parts have none.
        /// </summary>
        public double ProbeDiameter { get; }

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="edgecamUserDirectory">User data directory</param>
        /// <param name="xeToolAssembly">Element containing tool assembly data</param>
        public ProbeTool(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString)
            : base(xeToolAssembly, connectionString, ToolCategory.Probe)
        {
            // Query for supported parameter
            foreach (XElement xePart in xeToolAssembly.Element("PartsArray").Elements().Where(xse => xse.Element("DataField").Attribute("name").Value == "Pos" && xse.Element("DataField").Attribute("value").Value == "0").Elements())
                switch (xePart.Attribute("name").Value)
                {
                    // Only parts whose first DataField is named Pos with value 0 are scanned. From
                    // their children, only DMC, NeckDia and ZInfluence are used.
                    case "DMC":
                        ProbeDiameter = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                    case "NeckDia":
                        _shankDiameter = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                    case "ZInfluence":
                        _shankLength = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                }

            // recalc of shank length
            if (ProbeDiameter != _shankDiameter)
                _shankLength -= ProbeDiameter / 2;
            // When the probe and neck diameters differ, half the probe diameter is taken off the
            // shank length, and the Z offset adds it back. For example, ZInfluence 50, DMC 6 and
            // NeckDia 4 give a shank length of 47 and an offset of 50. With NeckDia 6, the shank
            // stays 50 and the offset becomes 53.
            _holderZOffset = _shankLength + (ProbeDiameter / 2);

            // insert data
            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "ProbeTool data inserted in the database"));
        }

        /// <summary>
        /// Inserts/updates tool data on database
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>Success indicator</returns>
        private bool UpdateTool(string connectionString, string edgecamUserDirectory)
        {
            // control variables declaration
            bool toolDataSaved = true;
            // Returns false without touching the database; the constructor then skips its log
            // entry.
            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // connection to dastabase
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            // Stays null when the graphic file lookup throws; the catch and finally blocks allow for
            // that.
            SqlCommand sqlCommand = null;
            // The graphic file lookup runs inside the try, so an exception from it is logged and
            // shown like a database error, with no command text.
            try
            {
                // file type detection
                GraphicFileType graphicFileType = GraphicFileManager.hasGraphicFile(edgecamUserDirectory, ToolCategory.Probe, this);

                // Tool table
                sqlCommand = new SqlCommand(
                    "UPDATE TS_TOOL SET" +
                    " TL_TOOL_TYPE_PROBE_ID=0, TL_NO_CUT=1, TL_DIAMETER=@TL_DIAMETER" +
                    ", TL_SHANK_VISIBILITY=@TL_SHANK_VISIBILITY, TL_SHANK_LENGTH=@TL_SHANK_LENGTH" +
                    $"{(_shankDiameter > 0 ? ", TL_SHANK_WIDTH=@TL_SHANK_WIDTH" : String.Empty)}" +
                    " WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", ProbeDiameter);
                // The shank is marked visible for every graphic type except Dxf, including when no
                // graphic file was found.
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_VISIBILITY", graphicFileType != GraphicFileType.Dxf);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_LENGTH", _shankLength);
                // TL_SHANK_WIDTH is put in the statement only when a neck diameter above 0 was
                // read, and its parameter is added under the same test. This keeps the
                // placeholders and parameters matched. Otherwise the stored width keeps its
                // current value.
                if (_shankDiameter > 0) sqlCommand.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // run only if the connection is opened
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();
                // Opens the connection here; the mounting update below reuses it.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
                sqlCommand.Dispose();

                // Tool mounting
                sqlCommand = new SqlCommand(
                    "UPDATE TS_MOUNTING SET " +
                    $"{(graphicFileType != GraphicFileType.None ? "MNT_TOOL_GRAPHIC_FILE=@MNT_TOOL_GRAPHIC_FILE," : String.Empty) }" +
                    "MNT_Z_OFFSET=@MNT_Z_OFFSET, MNT_GAUGE_Z=@MNT_GAUGE_Z, MNT_GAUGE_POINT_ID=1" +
                    " WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                // The file name is WinToolID with a csv extension for Dxf graphics and stl for any
                // other detected type. With no graphic, the column is left out of the statement
                // and keeps its current value.
                if (graphicFileType != GraphicFileType.None)
                    sqlCommand.Parameters.AddWithValue("@MNT_TOOL_GRAPHIC_FILE", $"{WinToolID}.{(graphicFileType == GraphicFileType.Dxf ? "csv" : "stl")}");
                sqlCommand.Parameters.AddWithValue("@MNT_Z_OFFSET", _holderZOffset);
                sqlCommand.Parameters.AddWithValue("@MNT_GAUGE_Z", _trackingPointDistanceZ);
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // set the control variable
                toolDataSaved = false;

                // builds the query string debug
                string debugQuery = sqlCommand?.CommandText;
                // The command's parameters are read only if a command was created. After a failed
                // graphic lookup, the log holds just the exception message.
                if (sqlCommand != null)
                    foreach (SqlParameter par in sqlCommand.Parameters)
                        debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "ProbeTool", "UpdateTool", ex.Message + "<BR>" + debugQuery));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand?.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return toolDataSaved;
        }
    }
}
