/*
 * Turns a milling tool's row into a face mill. It adds the corner radius and a small diameter,
 * takes the large diameter from the PartNG nose entry with a mask-dependent fallback, and keeps
 * the flute length at least equal to the corner radius. The MillTool base constructor has already
 * parsed DMC, CLength and the shank data and written its own updates before any of this runs.
 * These adjustments therefore reach only the TS_TOOL columns written by this class's UpdateTool.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Facemill : MillTool
    {
        /// <summary>
        /// Holds the DMC read by the base class, captured before DMNose replaces _cutterDiameter.
        /// </summary>
        private double _cutterSmallDiameter;

        public Facemill(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Starts at the base DMC value, which stays when PartNG has no DMC entry.
            var dmc = _cutterDiameter;
            // -1 means no MaskNr entry was found, and that value never allows the DMC fallback
            // below.
            var mask = -1;
            foreach (var xeGeometry in (from xse in xeToolAssembly.Elements() where xse.HasAttributes select xse))
            {
                switch (xeGeometry.Attribute("name").Value)
                {
                    case "CRadius":
                        _cutterRadius = Convert.ToDouble(xeGeometry.Attribute("value").Value);
                        break;
                    case "MaskNr":
                        mask = Convert.ToInt32(xeGeometry.Attribute("value").Value);
                        break;
                }
            }

            // Must run before the PartNG loop, which can overwrite _cutterDiameter. Example: a
            // top-level DMC of 50 gives a small diameter of 50 whatever DMNose holds.
            _cutterSmallDiameter = _cutterDiameter;

            foreach (var xePart in (from xse in xeToolAssembly.Element("PartNG").Elements() where xse.HasAttributes select xse))
            {
                switch (xePart.Attribute("name").Value)
                {
                    case "DMC":
                        dmc = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                    case "DMNose":
                        _cutterDiameter = Convert.ToDouble(xePart.Attribute("value").Value);
                        break;
                }
            }

            // Only masks 1 and 3 allow the fallback. Example: top-level DMC 50 with PartNG DMNose
            // 0 and DMC 63 under mask 1 gives diameter 63 and small diameter 50. Under mask 2 the
            // diameter stays 0.
            if (mask == 1 || mask == 3)
            {
                // If the DMNose is zero-filled, it's equal to DMC
                if (_cutterDiameter == 0.0)
                {
                    _cutterDiameter = dmc;
                }
            }

            // If cutter height is inferior to cutter radius, it's equal to cutter radius
            if (_cutterLength < _cutterRadius)
            {
                // Example: CLength 2 and CRadius 4 write a flute length of 4. MillTool has already
                // subtracted the unclamped length from its shank length.
                _cutterLength = _cutterRadius;
            }


            if (UpdateTool(connectionString))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Facemill data inserted in the database"));
            }
        }

        /// <summary>
        /// Writes the face-mill geometry with TL_TAPER_PARAM_DERIVED_ID fixed at 3. A failure is
        /// logged, shown in a message box and returned as false. A description that matches no row
        /// is not treated as a failure.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            var result = true;
            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand =
                    new SqlCommand(
                        "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING ,TL_TAPER_PARAM_DERIVED_ID=3 WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION",
                        sqlConnection);

                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Facemill);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _cutterSmallDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                sqlCommand.Connection.Open();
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Facemill", "UpdateTool", ex.Message + "<BR>" + cmdText));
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
    }
}
