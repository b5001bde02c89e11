/*
 * Reads the cutting settings of a tool assembly from XML and writes them into the tool database.
 * After the base constructor runs, the constructor picks the coolant mode, the through-coolant
 * flag and the cutting direction from the assembly's named parameters. It then builds one CutData
 * entry per level of the CutDataSet element and calls UpdateTool. UpdateTool opens one
 * SqlConnection and updates the tool and mounting rows. Then, for each entry, it looks up a row by
 * tool id and material and calls either InsertCutData or UpdateCutData. Those two helpers expect
 * the connection to be open already and report failure through their return value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools
{
    /// <summary>
    /// Class for cutting tools
    /// </summary>
    internal abstract class CuttingTool : BaseTool
    {
        // Tool assembly data
        private bool _throughCoolantEnabled;
        /// <summary>
        /// Keeps its default value unless a CoolantType parameter with a non-empty value is found.
        /// It is written to the mounting row as the enum's numeric value.
        /// </summary>
        private CoolantType _coolantType;
        /// <summary>
        /// Set only for Sense values 1, 2 or 3; any other value leaves it as it was before the
        /// loop.
        /// </summary>
        protected CuttingDirection _cuttingDirection;
        protected double _cutterDiameter;
        protected double _cutterLength;
        protected double _cutterRadius;
        protected double _cutterWidth;
        /// <summary>
        /// Holds one entry per child of the CutDataSet element, in document order. UpdateTool fills
        /// in each entry's RecordID and stores the entry back here.
        /// </summary>
        protected List<CutData> _cutDataList;
        public double CutterLength => _cutterLength;

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="xeToolAssembly">Element containing tool assembly data</param>
        public CuttingTool(XElement xeToolAssembly, string connectionString, ToolCategory toolCategory)
            : base(xeToolAssembly, connectionString, toolCategory)
        {
            // Query for supported parameter
            foreach (XElement xseParameter in xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
                switch (xseParameter.Attribute("name").Value)
                {
                    // Source codes 1 to 9 collapse onto three modes: 1 is Air, 3 and 7 are Mist,
                    // and 2, 4, 5, 6, 8 and 9 are Flood. Any other number is Off. An empty value
                    // skips the switch, so the field keeps its default. A non-numeric value makes
                    // Convert.ToInt32 throw out of the constructor.
                    case "CoolantType":
                        if (!String.IsNullOrEmpty(xseParameter.Attribute("value").Value))
                            switch (Convert.ToInt32(xseParameter.Attribute("value").Value))
                            {
                                case 1:
                                    _coolantType = CoolantType.Air;
                                    break;
                                case 2:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                case 3:
                                    _coolantType = CoolantType.Mist;
                                    break;
                                case 4:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                case 5:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                case 6:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                case 7:
                                    _coolantType = CoolantType.Mist;
                                    break;
                                case 8:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                case 9:
                                    _coolantType = CoolantType.Flood;
                                    break;
                                default:
                                    _coolantType = CoolantType.Off;
                                    break;
                            }
                        break;
                    // Parsed with Convert.ToBoolean, so the value must read as true or false in
                    // any letter case; anything else throws out of the constructor.
                    case "Coolent":
                        _throughCoolantEnabled = Convert.ToBoolean(xseParameter.Attribute("value").Value);
                        break;
                    case "Sense":
                        switch (Convert.ToInt32(xseParameter.Attribute("value").Value))
                        {
                            case 1:
                                _cuttingDirection = CuttingDirection.Neutral;
                                break;
                            case 2:
                                _cuttingDirection = CuttingDirection.Right;
                                break;
                            case 3:
                                _cuttingDirection = CuttingDirection.Left;
                                break;
                        }
                        break;
                }

            // Cut data
            _cutDataList = new List<CutData>();
            // The test counts every CutDataSet element, but only the first one is read. With none,
            // the list stays empty and UpdateTool writes no cut data rows.
            if (xeToolAssembly.Elements().Where(xse => xse.Name == "CutDataSet").Count() > 0)
            {
                // The struct and the ap/ae values are declared outside the level loop, so a field
                // missing from one level keeps the value read from an earlier level. For example,
                // if level 1 sets S=1200 and level 2 has no S, both entries carry Speed 1200.
                CutData cutData = new CutData();
                double ap = 0;
                double ae = 0;
                foreach (XElement xeLevel in xeToolAssembly.Element("CutDataSet").Elements())
                {
                    // Only child elements that carry attributes are read, and names not listed in
                    // the switch are ignored.
                    foreach (XElement xeDataField in xeLevel.Elements().Where(xse => xse.HasAttributes))
                        switch (xeDataField.Attribute("name").Value)
                        {
                            case "ae":
                                ae = Convert.ToDouble(xeDataField.Attribute("value").Value);
                                break;
                            case "ap":
                                ap = Convert.ToDouble(xeDataField.Attribute("value").Value);
                                break;
                            case "F":
                                cutData.Plunge = Convert.ToDouble(xeDataField.Attribute("value").Value);
                                break;
                            case "fz":
                                cutData.Feedrate = Convert.ToDouble(xeDataField.Attribute("value").Value);
                                break;
                            case "MatDesc":
                                cutData.Description = xeDataField.Attribute("value").Value;
                                // Square brackets are stripped, so a value like [Steel] is stored
                                // as Steel. That cleaned text is what UpdateTool later matches
                                // against TCD_MATERIAL_DESC.
                                cutData.Description = cutData.Description.Replace("[", "");
                                cutData.Description = cutData.Description.Replace("]", "");
                                break;
                            case "S":
                                cutData.Speed = Convert.ToDouble(xeDataField.Attribute("value").Value);
                                break;
                        }
                    // Depth takes the larger of ap and ae: ap=2 and ae=5 give 5. If no level so
                    // far has supplied either value, both are 0 and Depth is 0.
                    cutData.Depth = ap > ae ? ap : ae;
                    // CutData is a struct, so each entry is a separate copy of the values read.
                    _cutDataList.Add(cutData);
                }
            }

            // insert data
            if (UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "CuttingTool data inserted in the database"));
        }

        /// <summary>
        /// Inserts/updates tool data on database
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>Success indicator</returns>
        private bool UpdateTool(string connectionString)
        {
            // control variables declaration
            bool toolDataSaved = true;
            // Returns false before any connection is created; the constructor then just skips its
            // log entry.
            if (String.IsNullOrEmpty(connectionString))
            {
                MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // connection to dastabase
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            // Reassigned for each statement so the catch block can rebuild the text of whichever
            // command was running when the exception occurred.
            SqlCommand sqlCommand = null;
            try
            {

                // Tool table
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_THROUGH_COOLANT=@TL_THROUGH_COOLANT, TL_NO_CUT=0 WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                
                // add parameters
                sqlCommand.Parameters.AddWithValue("@TL_THROUGH_COOLANT", _throughCoolantEnabled);
                // Rows are matched by description. If none matches, ExecuteNonQuery affects no
                // rows and raises no error, so the method still counts this step as a success.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // run command
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();
                // The connection opens once here. It stays open for the mounting update and for
                // every InsertCutData or UpdateCutData call below, none of which opens it.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // Tool mounting
                sqlCommand = new SqlCommand("UPDATE TS_MOUNTING SET MNT_COOLANT=@MNT_COOLANT WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@MNT_COOLANT", (int)_coolantType);
                // The mounting row is keyed by WinToolID, while the tool row above is keyed by
                // ToolDescription.
                sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // Cut data
                CutData cutData;
                // Uses an index instead of foreach because CutData is a struct: the modified copy
                // must be written back to the list at the end of each pass.
                for (int i = 0; i < _cutDataList.Count; i++)
                {
                    cutData = _cutDataList[i];
                    // -1 means no matching row. It stays -1 when the SELECT finds nothing, because
                    // ExecuteScalar then returns null.
                    cutData.RecordID = -1;
                    // Checks if record exists
                    sqlCommand = new SqlCommand("SELECT TCD_TOOL_CUT_DATA_ID FROM TS_TOOL_CUT_DATA WHERE TCD_TOOL_DESC=@TCD_TOOL_DESC AND TCD_MATERIAL_DESC=@TCD_MATERIAL_DESC", sqlConnection);
                    // Rows are found by WinToolID plus material description. So two levels with
                    // the same description resolve to one row: the first pass inserts it and the
                    // second updates it.
                    sqlCommand.Parameters.AddWithValue("@TCD_TOOL_DESC", WinToolID);
                    sqlCommand.Parameters.AddWithValue("@TCD_MATERIAL_DESC", cutData.Description ?? String.Empty);
                    object cdID = sqlCommand.ExecuteScalar();
                    if (cdID != null)
                        cutData.RecordID = (int)cdID;
                    // Results are combined with &=, so one failed entry makes UpdateTool return
                    // false while later entries are still processed. InsertCutData takes the
                    // struct by ref so it can set RecordID before the write-back below.
                    if (cutData.RecordID == -1)
                        toolDataSaved &= InsertCutData(sqlConnection, ref cutData);
                    else
                        toolDataSaved &= UpdateCutData(sqlConnection, cutData);
                    _cutDataList[i] = cutData;
                    }
                }
            catch (Exception ex)
            {
                // set the control variable
                toolDataSaved = false;

                // builds the query string debug
                string debugQuery = sqlCommand.CommandText;
                // Replaces each parameter name in the command text with its value, so the logged
                // statement shows the actual values. Parameters already cleared after an earlier
                // statement do not appear.
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "CuttingTool", "UpdateTool", ex.Message + "<BR>" + debugQuery));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs whether or not an exception occurred, closing the connection only if it was
                // opened and then disposing it.
                sqlCommand.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return toolDataSaved;
        }

        /// <summary>
        /// Inserts cut data on database
        /// </summary>
        /// <param name="sqlConnection">Connection pointer to database</param>
        /// <param name="cd">Cut data object to be updated</param>
        /// <returns>Success indicator</returns>
        private bool InsertCutData(SqlConnection sqlConnection, ref CutData cd)
        {
            // control variables declaration
            bool cutDataSaved = true;
            SqlCommand sqlCommand = null;
            try
            {
                // Tool Cut Data table
                sqlCommand = new SqlCommand("INSERT INTO TS_TOOL_CUT_DATA (TCD_TOOL_DESC, TCD_MATERIAL_DESC, TCD_SPEED, TCD_JOB_DESC, TCD_APPLICATION_TYPE_ID) VALUES (@TCD_TOOL_DESC, @TCD_MATERIAL_DESC, @TCD_SPEED, '<All Kit>', 0)", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_DESC", WinToolID);
                sqlCommand.Parameters.AddWithValue("@TCD_MATERIAL_DESC", cd.Description ?? String.Empty);
                sqlCommand.Parameters.AddWithValue("@TCD_SPEED", cd.Speed);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
                sqlCommand.Dispose();
                // Takes the largest TCD_TOOL_CUT_DATA_ID in the whole table after the insert as
                // the new row's id. It hands that id back through the ref parameter.
                sqlCommand = new SqlCommand("SELECT MAX(TCD_TOOL_CUT_DATA_ID) FROM TS_TOOL_CUT_DATA", sqlConnection);
                object cdID = sqlCommand.ExecuteScalar();
                if (cdID != null)
                    cd.RecordID = (int)cdID;
            }
            catch (Exception ex)
            {
                // set the control variable
                cutDataSaved = false;

                // build the query string debug
                string debugQuery = sqlCommand.CommandText;
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "CuttingTool", "InsertCutData", ex.Message + "<BR>" + debugQuery));
                MessageBox.Show("Error during insert operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return cutDataSaved;
        }

        /// <summary>
        /// Updates cut data on database
        /// </summary>
        /// <param name="sqlConnection">Connection pointer to database</param>
        /// <param name="cd">Cut data object to be updated</param>
        /// <returns>Success indicator</returns>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            // control variables declaration
            bool cutDataSaved = true;
            SqlCommand sqlCommand = null;
            try
            {
                // Cut Data Table
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_MATERIAL_DESC=@TCD_MATERIAL_DESC,TCD_JOB_DESC='<All Kit>' WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TCD_MATERIAL_DESC", cd.Description ?? String.Empty);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // set the control variable
                cutDataSaved = false;

                // build the query string debug
                string debugQuery = sqlCommand.CommandText;
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "CuttingTool", "UpdateCutData", ex.Message + "<BR>" + debugQuery));
                // Unlike the other dialogs in this file, this one puts the SQL text itself in the
                // message.
                MessageBox.Show("Error during update operation. Check the query '" + sqlCommand.CommandText + "'", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return cutDataSaved;
        }
    }
}
