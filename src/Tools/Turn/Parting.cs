/*
 * Adds the parting-specific data of a turning tool assembly to the tool database after the base
 * constructor has run. The constructor reads the cutter width from PartCut and an angle from
 * PartNG, then calls UpdateTool. UpdateTool sets the turn type, reach, width and style on the tool
 * row and resets the mounting gauge point for side-style tools. It then writes the feedrate of
 * every cut data entry through UpdateCutData on the same open connection.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Turn
{
    /// <summary>
    /// Parting tool class
    /// </summary>
    internal class Parting : TurnTool
    {
        /// <summary>
        /// Object creation
        /// </summary>
        /// <param name="edgecamUserDirectory">User data directory</param>
        /// <param name="xeToolAssembly">Element containing tool assembly data</param>
        public Parting(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString) :
            base(edgecamUserDirectory, xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            // Query for supported parameter
            foreach (XElement xeParameter in xeToolAssembly.Element("PartCut").Elements().Where(xse => xse.HasAttributes))
                if (xeParameter.Attribute("name").Value == "CWidth")
                    _cutterWidth = Convert.ToDouble(xeParameter.Attribute("value").Value);
            // Query for supported parameter
            foreach (XElement xeParameter in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
                if (xeParameter.Attribute("name").Value == "CFreeArc")
                    _cutterSideAngle = Convert.ToDouble(xeParameter.Attribute("value").Value);

            // insert data
            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Parting data inserted in the database"));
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

            // connection to dastabase
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            // Created inside the try, so the catch and finally blocks work with the last command
            // built there.
            SqlCommand sqlCommand = null;
            try
            {
                // Tool table
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_TURN_ID=@TL_TOOL_TYPE_TURN_ID, TL_REACH=@TL_REACH, TL_WIDTH=@TL_WIDTH, TL_STYLE_ID=@TL_STYLE_ID" +
                    " WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                // The turn type is always ExternalParting. Reach comes from _cutterLength and
                // style from _cutterSide, both inherited fields that this class does not set.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_TURN_ID", (int)TurnToolType.ExternalParting);
                sqlCommand.Parameters.AddWithValue("@TL_REACH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_WIDTH", _cutterWidth);
                sqlCommand.Parameters.AddWithValue("@TL_STYLE_ID", (int)_cutterSide);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // run only if the connection is opened
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();
                // Opens the connection once. The optional mounting update and every UpdateCutData
                // call reuse it, and UpdateCutData does not open it. Each UpdateCutData result is
                // combined with &=, so one failure makes this method return false without stopping
                // the loop.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // if tool is side, set point tracking
                if(_cutterSide == ToolSide.Side)
                {
                    // Tool mounting
                    sqlCommand = new SqlCommand("UPDATE TS_MOUNTING SET MNT_GAUGE_POINT_ID=0 WHERE MNT_ID_CODE=@MNT_ID_CODE", sqlConnection);
                    // Only side-style tools get gauge point 0 on their mounting row. For any other
                    // style, the mounting row is left untouched.
                    sqlCommand.Parameters.AddWithValue("@MNT_ID_CODE", WinToolID);
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Parameters.Clear();
                }

                // Cut data
                foreach (CutData cd in _cutDataList)
                    toolDataSaved &= UpdateCutData(sqlConnection,cd);
            }
            catch (Exception ex)
            {
                // set the control variable
                toolDataSaved = false;

                // builds the query string debug
                string debugQuery = sqlCommand.CommandText;
                // Substitutes parameter values into the command text for the log. A failure in
                // UpdateCutData is handled there, so it never reaches this block.
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Parting", "UpdateTool", ex.Message + "<BR>" + debugQuery));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Closes the connection only if it was opened, then disposes it, whether or not an
                // exception occurred.
                sqlCommand.Dispose();
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                sqlConnection.Dispose();
            }
            return toolDataSaved;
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
                sqlCommand = new SqlCommand(
                    $"UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=0,TCD_FEEDRATE_TURN_ID=@TCD_FEEDRATE_TURN_ID,TCD_FEEDRATE=@TCD_FEEDRATE WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID",
                    sqlConnection);
                // The feedrate unit id is 0 for metric and 1 for any other unit setting, and the
                // application type is set to 0.
                sqlCommand.Parameters.AddWithValue("@TCD_FEEDRATE_TURN_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 1);
                // The feedrate value comes from the fz field of the cut data level it was read
                // from.
                sqlCommand.Parameters.AddWithValue("@TCD_FEEDRATE", cd.Feedrate);
                // Rows are addressed only by RecordID. An entry whose RecordID matches no row
                // updates nothing, and the call still reports success.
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Parting", "UpdateCutData", ex.Message + "<BR>" + debugQuery));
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
