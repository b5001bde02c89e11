/*
 * Adds thread-insert data of a turning tool assembly to the tool database once the base
 * constructor has run. The constructor defaults the style to End and reads the insert angle,
 * thread value, inscribed circle and style mask codes from PartCut. It checks PartNG for one more
 * mask code, then calls UpdateTool. UpdateTool writes the tool row on a newly opened connection
 * and, on that same connection, sets the depth of every cut data entry through UpdateCutData.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Turn
{
    /// <summary>
    /// Thread tool class
    /// </summary>
    internal class Thread : TurnTool
    {
        // Tool data
        private double _cutterInscribedCircle;
        /// <summary>
        /// Filled from the DMMin field and written unchanged to TL_THREAD.
        /// </summary>
        private double _threadPerInch;

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="edgecamUserDirectory">User data directory</param>
        /// <param name="xeToolAssembly">Element containing tool assembly data</param>
        public Thread(string edgecamUserDirectory, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDirectory, xeToolAssembly, connectionString, ToolCategory.Turn)
        {
            // Tool specific element parameters
            _cutterSide = ToolSide.End;
            // Query for supported parameter
            foreach (XElement xeParameter in xeToolAssembly.Element("PartCut").Elements().Where(xse => xse.HasAttributes))
                switch (xeParameter.Attribute("name").Value)
                {
                    // The angle is stored 90 degrees above the source value, so CMainArc 60
                    // becomes 150. It is sent as TL_ANGLE.
                    case "CMainArc":
                        _cutterSideAngle = Convert.ToDouble(xeParameter.Attribute("value").Value) + 90;
                        break;
                    case "DMMin":
                        _threadPerInch = Convert.ToDouble(xeParameter.Attribute("value").Value);
                        break;
                    case "MasksSubNr":
                        int maskNmbr = Convert.ToInt32(xeParameter.Attribute("value").Value);
                        // Only mask codes 193 and 244 switch the style to Side. For any other
                        // code, continue moves straight to the next parameter and the style stays
                        // as it was.
                        if (maskNmbr != 193 && maskNmbr != 244) continue;
                        _cutterSide = ToolSide.Side;
                        break;
                    case "ZNose":
                        // The ZNose value is what UpdateTool stores as the insert size.
                        _cutterInscribedCircle = Convert.ToDouble(xeParameter.Attribute("value").Value);
                        break;
                }
            // A PartNG mask code of 150 also selects Side. Because this loop runs after the
            // PartCut loop, it can turn End into Side but never back.
            foreach (XElement xeParameter in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
                if (xeParameter.Attribute("name").Value == "MasksSubNr" && Convert.ToInt32(xeParameter.Attribute("value").Value) == 150)
                    _cutterSide = ToolSide.Side;
            
            // insert data
            if (UpdateTool(connectionString, edgecamUserDirectory))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Thread data inserted in the database"));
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
            // Created inside the try, so the catch and finally blocks use the last command built
            // there.
            SqlCommand sqlCommand = null;
            try
            {
                // Tool table
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_TURN_ID=@TL_TOOL_TYPE_TURN_ID, TL_REACH=@TL_REACH, TL_THREAD=@TL_THREAD, TL_ANGLE=@TL_ANGLE" +
                    ", TL_INSERT_SIZE_STORED_ID=1, TL_INSERT_SIZE=@TL_INSERT_SIZE, TL_STYLE_ID=@TL_STYLE_ID, TL_THREAD_STORED_ID=1 " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                // The turn type is always ExternalThread, and the statement text fixes both
                // stored-id columns at 1.
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_TURN_ID", (int)TurnToolType.ExternalThread);
                sqlCommand.Parameters.AddWithValue("@TL_REACH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_THREAD", _threadPerInch);
                sqlCommand.Parameters.AddWithValue("@TL_ANGLE", _cutterSideAngle);
                sqlCommand.Parameters.AddWithValue("@TL_INSERT_SIZE", _cutterInscribedCircle);
                sqlCommand.Parameters.AddWithValue("@TL_STYLE_ID", (int)_cutterSide);
                sqlCommand.Parameters.AddWithValue("@TL_EDGE_ANGLE", _cutterSideAngle);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // run only if the connection is opened
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                    sqlCommand.Connection.Open();
                // Opens the connection once; every UpdateCutData call below reuses it. Their
                // results are combined with &=, so one failed entry makes the method return false
                // while the rest are still written.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // Cut data
                foreach (CutData cd in _cutDataList)
                    toolDataSaved &= UpdateCutData(sqlConnection, cd);
            }
            catch (Exception ex)
            {
                // set the control variable
                toolDataSaved = false;

                // builds the query string debug
                string debugQuery = sqlCommand.CommandText;
                // Substitutes parameter values into the command text so the log shows the
                // statement that failed.
                foreach (SqlParameter par in sqlCommand.Parameters)
                    debugQuery = debugQuery.Replace(par.ParameterName, par.Value.ToString());

                // log exception and show the dialog
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Thread", "UpdateTool", ex.Message + "<BR>" + debugQuery));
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
                    $"UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=2,TCD_DEPTH_TURN_ID=@TCD_DEPTH_TURN_ID,TCD_DEPTH=@TCD_DEPTH WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID",
                    sqlConnection);
                // The depth unit id is 0 for metric and 1 for any other unit setting. The
                // application type written here is 2, where Parting writes 0.
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH_TURN_ID", _unitMeasurement == UnitMeasurement.Metric ? 0 : 1);
                // Depth holds the larger of the level's ap and ae values, as computed when the cut
                // data list was built.
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Turn", "UpdateCutData", ex.Message + "<BR>" + debugQuery));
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
