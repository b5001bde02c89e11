/*
 * Completes a tapered mill's TS_TOOL row with the corner radius, both diameters and an included
 * angle derived from them. The MillTool base constructor has already parsed and stored the shared
 * data. This constructor then keeps the top-level DMC as the small diameter and replaces the large
 * one with the DMNose entry from PartNG. It writes all of this with TL_TAPER_PARAM_DERIVED_ID
 * fixed at 1.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Taper : MillTool
    {
        /// <summary>
        /// Top-level DMC, captured before DMNose overwrites _cutterDiameter.
        /// </summary>
        private double _cutterSmallDiameter;

        public Taper(string edgecamUserDir, XElement xeToolAssembly, string connectionString)
            : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Only CRadius is taken. A repeated entry keeps the last value, and a missing one
            // leaves _cutterRadius as it was.
            foreach (var xeGeometry in (from xse in xeToolAssembly.Elements() where xse.HasAttributes select xse))
            {
                if (xeGeometry.Attribute("name").Value == "CRadius")
                {
                    _cutterRadius = Convert.ToDouble(xeGeometry.Attribute("value").Value);
                }
            }

            _cutterSmallDiameter = _cutterDiameter;

            foreach (var xePart in (from xse in xeToolAssembly.Element("PartNG").Elements() where xse.HasAttributes select xse))
            {
                // Unlike Facemill, there is no mask check or zero fallback. A DMNose of 0 is
                // stored as is, and with no DMNose the two diameters stay equal.
                if (xePart.Attribute("name").Value == "DMNose")
                {
                    _cutterDiameter = Convert.ToDouble(xePart.Attribute("value").Value);
                }
            }

            if (UpdateTool(connectionString))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Taper data inserted in the database"));
            }
        }

        /// <summary>
        /// Opens its own connection, separate from the one MillTool's update used. Returns false,
        /// logs the query with its values filled in and shows an error box when the statement
        /// throws. A description with no matching row still returns true.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            var result = true;
            var sqlConnection = new SqlConnection(connectionString);
            SqlCommand sqlCommand = null;
            try
            {
                const string cmdtext =
                    "UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING, TL_TAPER_PARAM_DERIVED_ID=1, TL_INCLUDED_ANGLE=@TL_INCLUDED_ANGLE WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION";

                // Twice the arctangent of half the diameter difference over the flute length,
                // converted to degrees. Example: 20 and 10 over a length of 5 gives 2 * atan(1),
                // which is 90. A zero length gives 180, or NaN if the diameters are equal.
                var TL_INCLUDED_ANGLE = (2 * Math.Atan((_cutterDiameter - _cutterSmallDiameter) / 2 / _cutterLength) * 180) / Math.PI;

                sqlCommand = new SqlCommand(cmdtext, sqlConnection);

                sqlCommand.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Taper);
                sqlCommand.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                sqlCommand.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _cutterSmallDiameter);
                sqlCommand.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                sqlCommand.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                // Equal diameters give an angle of 0. A DMNose smaller than the DMC gives a
                // negative angle: for example, 0 against 10 over a length of 5 gives -90.
                sqlCommand.Parameters.AddWithValue("@TL_INCLUDED_ANGLE", TL_INCLUDED_ANGLE);
                sqlCommand.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);

                // Parameters.Clear follows only a successful run, which keeps the values available
                // for the logged query in the catch block.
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
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Taper", "UpdateTool", ex.Message + "<BR>" + cmdText));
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
