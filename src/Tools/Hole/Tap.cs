/*
 * Reads a tap's thread pitch from the PartNG section of the tool assembly XML during construction.
 * It writes that pitch, with the inherited diameter and tip angle, to the TS_TOOL row matched by
 * ToolDescription. Each cut data record then gets only its application type set, through
 * UpdateCutData on the connection UpdateTool opened and later closes. Success is logged as an
 * event; failures are logged with the substituted SQL and shown in a message box.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    internal class Tap : HoleTool
    {
        #region "Constructors"
        public Tap(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
           // The assembly must have a PartNG child whose attributed children carry name and value
           // attributes. CWidth is read as the pitch with the current culture's number format; if
           // it is repeated, the last value wins.
           foreach (XElement xe in xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xe.Attribute("name").Value)
                { 
                    case "CWidth":
                            _threadPitch = Convert.ToDouble(xe.Attribute("value").Value);
                        break;
                }
            }
            // Update the database
            bool dbUpdated = this.UpdateTool(connectionString);
            if (dbUpdated)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Tap data inserted in the database"));
            }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Stays 0 when PartNG has no CWidth entry, and 0 is then written to TL_THREAD.
        /// </summary>
        private double _threadPitch;
        #endregion

        #region "Private Methods"
        private System.Reflection.MethodBase methodBase = System.Reflection.MethodBase.GetCurrentMethod();
        /// <summary>
        /// Returns true only if the TS_TOOL update and every cut data update succeed, with &amp;=
        /// making sure no record is skipped after a failure.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool isValid = true;

            // Create the conncection
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                // TL_THREAD_STORED_ID is always set to 1; flute length is not written for taps.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_HOLE_ID=@TL_TOOL_TYPE_HOLE_ID, TL_DIAMETER=@TL_DIAMETER, TL_THREAD=@TL_THREAD, TL_TIP_ANGLE=@TL_TIP_ANGLE, TL_THREAD_STORED_ID=1 WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.Tap);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_THREAD", _threadPitch);
                sqlCommand.Parameters.AddWithValue("@TL_TIP_ANGLE", _tipAngle);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Open Connection
                if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlCommand.Connection.Open();

                // Execute statement
                sqlCommand.ExecuteNonQuery();
                // After this clear, a failure that still reaches the catch block logs the SQL with
                // its placeholders unreplaced. The loop needs the connection opened above.
                sqlCommand.Parameters.Clear();

                // Update the tool cut data
                foreach (var cutData in _cutDataList)
                {
                    // Only the record id is passed on, because tap cut data stores no feed or
                    // depth.
                    isValid &= this.UpdateCutData(sqlConnection, cutData.RecordID);
                }
            }
            catch (Exception e)
            {
                isValid = false;

                // Build the sql so we can debug it
                string sqlDebug = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                {
                    // For example, @TL_THREAD holding 1.5 becomes TL_THREAD=1.5 in the logged
                    // text.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Tap",
                                                           "UpdateTool", e.Message + "<BR>" + sqlDebug));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName,
                                                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Close the connection
                sqlCommand.Dispose();
                // The state check lets this run whether or not Open succeeded; the connection is
                // disposed either way.
                if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return isValid;
        }

        /// <summary>
        /// Sets only the application type, to 7, on the record with this id, using the caller's
        /// open connection and leaving it open; returns false if the statement throws.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, int recordID)
        {
            bool isValid = true;

            SqlCommand sqlCommand = null;
            try
            {

                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=7 WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", recordID);
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

            }
            catch (Exception e)
            {
                isValid = false;

                // Build the sql so we can debug it
                string sqlDebug = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                {
                    // For example, @TCD_TOOL_CUT_DATA_ID holding 12 becomes
                    // TCD_TOOL_CUT_DATA_ID=12 in the logged text.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "Tap",
                                                           "UpdateCutData", e.Message + "<BR>" + sqlDebug));

                // Show the error
                MessageBox.Show("Error during update operation. Check the query '" + sqlCommand.CommandText + "'", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                sqlCommand.Dispose();
            }

            return isValid;
        }
        #endregion
    }
}
