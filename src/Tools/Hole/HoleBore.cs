/*
 * Reads the bore's corner radius, diameter, neck diameter and shank length from the tool assembly
 * XML during construction. It then writes them, with the inherited flute length, to TS_TOOL and
 * updates each cut data record. The XML is read in passes whose order matters: top-level
 * parameters first, then the part whose PartID matches the ID in PartNG, then any part flagged
 * DMChange True, which overrides diameter and neck diameter. The shank length is then made
 * relative to the flute length before UpdateTool builds its statement. Success logs one event;
 * failures are logged with the substituted SQL and shown in a message box.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Hole
{
    internal class HoleBore : HoleTool
    {
        #region "Constructors"
        /// <summary>
        /// The base constructor runs first; everything below then overwrites or adds to the
        /// inherited fields before the database is touched.
        /// </summary>
        public HoleBore(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            foreach (XElement xeParameter in 
                                    xeToolAssembly.Elements().Where(xse => xse.HasAttributes))
            {
                switch (xeParameter.Attribute("name").Value)
                {
                    case "CRadius":
                        _cutterRadius = Convert.ToDouble(xeParameter.Attribute("value").Value);
                        break;
                }
            }

            string partId = string.Empty;
            // The assembly must have a PartNG child; if it lists several ID entries, the last one
            // read wins.
            foreach (XElement xe in
                                    xeToolAssembly.Element("PartNG").Elements().Where(xse => xse.HasAttributes))
            {
                switch (xe.Attribute("name").Value)
                { 
                    case "ID":
                            partId = xe.Attribute("value").Value;
                        break;
                }
            }

            // Keeps the PartsArray children having any descendant whose PartID equals partId, then
            // walks the direct children of all kept parts. Every descendant checked must carry
            // name and value attributes. When several parts match, the later ones overwrite the
            // earlier values.
            foreach (XElement xePartData in
                                                       xeToolAssembly.Element("PartsArray").Elements()
                                        .Where(xse => xse.Descendants().Any(xse2 => 
                                                xse2.Attribute("name").Value == "PartID" &&
                                                xse2.Attribute("value").Value == partId)).Elements())
            {
                switch (xePartData.Attribute("name").Value)
                {
                    case "AdjDMVal":
                        _cutterDiameter = Convert.ToDouble(xePartData.Attribute("value").Value);
                        break;
                    case "NeckDia":
                        _shankDiameter = Convert.ToDouble(xePartData.Attribute("value").Value);
                        break;
                    case "ZInfluence":
                        _shankLength = Convert.ToDouble(xePartData.Attribute("value").Value);
                        break;
                }
            }

            // This pass runs after the PartID pass, so a part flagged DMChange True replaces the
            // diameter and neck diameter just read. Its ZInfluence is not taken, so the shank
            // length still comes from the PartID pass.
            foreach (XElement xeChangesInTool in 
                                                       xeToolAssembly.Element("PartsArray").Elements()
                                        .Where(xse => xse.Descendants().Any(xse2 => 
                                                xse2.Attribute("name").Value == "DMChange" &&
                                                xse2.Attribute("value").Value == "True")).Elements())
            {
                switch (xeChangesInTool.Attribute("name").Value)
                {
                    case "AdjDMVal":
                        _cutterDiameter = Convert.ToDouble(xeChangesInTool.Attribute("value").Value);
                        break;
                    case "NeckDia":
                        _shankDiameter = Convert.ToDouble(xeChangesInTool.Attribute("value").Value);
                        break;
                }
            }

            // The stored shank length is ZInfluence minus flute length, e.g. ZInfluence 80 and
            // _cutterLength 30 give TL_SHANK_LENGTH 50. This has to come after the parts passes,
            // which set the value it subtracts from.
            _shankLength -= _cutterLength;

            // Update the database
            bool dbUpdated = this.UpdateTool(connectionString);
            if (dbUpdated)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "HoleBore data inserted in the database"));
            }
        }
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Returns true only when the TS_TOOL update and every cut data update succeed. A cut data
        /// failure does not stop the remaining records, because &amp;= always evaluates its right
        /// side.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool isValid = true;

            // Create the conncection
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                // TL_SHANK_WIDTH is in the statement only when _shankDiameter is above zero. Its
                // parameter is added under the same test below, so placeholders and parameters
                // match. Otherwise the stored shank width is left as it was.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_HOLE_ID=@TL_TOOL_TYPE_HOLE_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_SHANK_LENGTH=@TL_SHANK_LENGTH" + ((_shankDiameter > 0) ? ", TL_SHANK_WIDTH=@TL_SHANK_WIDTH" : string.Empty) + " WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_HOLE_ID", (int)HoleToolType.Bore);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_SHANK_LENGTH", _shankLength);
                if (_shankDiameter > 0)
                {
                    sqlCommand.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter); 
                }
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Open Connection
                if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlCommand.Connection.Open();

                // Execute statement
                sqlCommand.ExecuteNonQuery();
                // After this clear, a failure that still reaches the catch block logs the SQL with
                // placeholders unreplaced. The loop reuses this connection, opened above, and
                // UpdateCutData does not open it.
                sqlCommand.Parameters.Clear();

                // Update the tool cut data
                foreach (var cutData in _cutDataList)
                {
                    isValid &= this.UpdateCutData(sqlConnection, cutData);
                }
            }
            catch (Exception e)
            {
                isValid = false;

                // Build the sql so we can debug it
                string sqlDebug = sqlCommand.CommandText;
                foreach (SqlParameter sqlParameter in sqlCommand.Parameters)
                {
                    // For example, @TL_SHANK_LENGTH holding 50 becomes TL_SHANK_LENGTH=50 in the
                    // logged text.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "HoleBore",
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
        /// Runs one UPDATE on the caller's open connection without closing it, and returns false if
        /// it throws.
        /// </summary>
        private bool UpdateCutData(SqlConnection sqlConnection, CutData cd)
        {
            bool isValid = true;

            SqlCommand sqlCommand = null;
            try
            {

                // Application type 6 is a fixed value in the SQL. Plunge and depth unit ids come
                // from _unitMeasurement: metric gives 0 and 0, anything else gives 3 and 1.
                sqlCommand = new SqlCommand("UPDATE TS_TOOL_CUT_DATA SET TCD_APPLICATION_TYPE_ID=6,TCD_PLUNGE_HOLE_ID=@TCD_PLUNGE_HOLE_ID,TCD_PLUNGE_FEED=@TCD_PLUNGE_FEED,TCD_DEPTH_HOLE_ID=@TCD_DEPTH_HOLE_ID,TCD_DEPTH=@TCD_DEPTH WHERE TCD_TOOL_CUT_DATA_ID=@TCD_TOOL_CUT_DATA_ID", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_HOLE_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 3);
                sqlCommand.Parameters.AddWithValue("@TCD_PLUNGE_FEED", cd.Plunge);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH_HOLE_ID", (_unitMeasurement == UnitMeasurement.Metric) ? 0 : 1);
                sqlCommand.Parameters.AddWithValue("@TCD_DEPTH", cd.Depth);
                sqlCommand.Parameters.AddWithValue("@TCD_TOOL_CUT_DATA_ID", cd.RecordID);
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
                    // Replacement is plain text in parameter order, so @TCD_DEPTH_HOLE_ID is
                    // replaced before @TCD_DEPTH, whose name is its prefix, and the depth value is
                    // not spliced into it.
                    sqlDebug = sqlDebug.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                }

                Log.LogExceptions.Add(new AppException(DateTime.Now, "HoleBore",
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
