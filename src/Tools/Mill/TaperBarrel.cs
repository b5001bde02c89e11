/*
 * Stores a taper-barrel cutter in TS_TOOL. After the MillTool base constructor runs, the
 * constructor reads a corner radius from the assembly's attributed children and three more values
 * (ZNose, CFreeArc, DMNose) from its PartNG element into the fields below. It then calls
 * UpdateTool, which writes them together with the inherited diameter and flute length in one
 * parameterized UPDATE keyed on the tool description.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class TaperBarrel : MillTool
    {
        /// <summary>
        /// Filled from the PartNG entry named ZNose and written to TL_PROFILE_RADIUS. It stays 0
        /// when that entry is absent, and the two fields below behave the same for their own
        /// entries.
        /// </summary>
        private double _ProfileRadius;
        private double _TaperAngle;
        private double _RunOutRadius;

        public TaperBarrel(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            IEnumerable<XElement> xeChilds = from xse in xeToolAssembly.Elements()
                                             where xse.HasAttributes
                                             select xse;
            // Miscelaneous
            foreach(var xeChild in xeChilds)
            {
                // The last CRadius entry wins; without one, _cutterRadius keeps its prior value.
                if(xeChild.Attribute("name").Value == "CRadius")
                    _cutterRadius = Convert.ToDouble(xeChild.Attribute("value").Value);
            }
            // Holder parameters
            XElement xeChildHolder = xeToolAssembly.Element("PartNG");
            foreach(var xeChild in xeChildHolder.Elements().Where(xse => xse.HasAttributes))
            {
                // Names not listed in the switch are skipped, and a repeated name overwrites the
                // earlier value.
                switch(xeChild.Attribute("name").Value)
                {
                    case "ZNose":
                        _ProfileRadius = Convert.ToDouble(xeChild.Attribute("value").Value);
                        break;
                    case "CFreeArc":
                        _TaperAngle = Convert.ToDouble(xeChild.Attribute("value").Value);
                        break;
                    case "DMNose":
                        _RunOutRadius = Convert.ToDouble(xeChild.Attribute("value").Value);
                        break;
                }
            }
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "TaperBarrel data inserted in the database"));
        }

        /// <summary>
        /// Returns false only when an exception is caught. It does not check how many rows the
        /// UPDATE changed, so a description with no matching row still counts as success.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_SMALL_DIAMETER=@TL_SMALL_DIAMETER, TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, " +
                    "TL_PROFILE_RADIUS=@TL_PROFILE_RADIUS, TL_TAPER_ANGLE=@TL_TAPER_ANGLE, TL_RUN_OUT_RADIUS=@TL_RUN_OUT_RADIUS " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.TaperBarrel);
                // TL_DIAMETER is set to NULL, while the inherited _cutterDiameter goes into
                // TL_SMALL_DIAMETER instead.
                cmd.Parameters.AddWithValue("@TL_DIAMETER", DBNull.Value);
                cmd.Parameters.AddWithValue("@TL_SMALL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_PROFILE_RADIUS", _ProfileRadius);
                cmd.Parameters.AddWithValue("@TL_TAPER_ANGLE", _TaperAngle);
                cmd.Parameters.AddWithValue("@TL_RUN_OUT_RADIUS", _RunOutRadius);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Cleared only after success, so the catch block still sees the parameters.
                cmd.Parameters.Clear();
            }
            catch(Exception ex)
            {
                bResult = false;
                string commandText = cmd.CommandText;
                foreach(SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "TaperBarrel", "UpdateTool", ex.Message + "<BR>" + commandText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                cmd.Dispose();
                if(SQL.State != System.Data.ConnectionState.Closed)
                    SQL.Close();
                SQL.Dispose();
            }
            return bResult;
        }
    }
}
