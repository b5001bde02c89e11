/*
 * Sets a bullnose cutter's type, diameter, corner radius, flute length and centre-cutting flag in
 * TS_TOOL. The base constructor runs first. This constructor then reads the corner radius from the
 * assembly's own attributed children and calls UpdateTool, which runs one parameterized UPDATE
 * keyed on the tool description. An event is logged only when UpdateTool returns true.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Bullnose : MillTool
    {
        public Bullnose(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Only direct children that have attributes are scanned. Each one must carry name and
            // value attributes, or reading .Value throws before any update.
            IEnumerable<XElement> xeChilds = from xse in xeToolAssembly.Elements()
                                             where xse.HasAttributes
                                             select xse;

            foreach(var xeChild in xeChilds)
            {
                if(xeChild.Attribute("name").Value == "CRadius")
                    _cutterRadius = Convert.ToDouble(xeChild.Attribute("value").Value);
            }
            // The radius is parsed before this call because UpdateTool sends _cutterRadius as
            // @TL_CORNER_RADIUS.
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Bullnose data inserted in the database"));
        }

        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Bullnose);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                bResult = false;
                // Rebuilds the statement for the log by swapping each parameter name for its
                // value, so @TL_CORNER_RADIUS with a radius of 2 reads as 2.
                string commandText = cmd.CommandText;
                foreach (SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Bullnose", "UpdateTool", ex.Message + "<BR>" + commandText));
                MessageBox.Show("Error during update operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                cmd.Dispose();
                if (SQL.State != System.Data.ConnectionState.Closed)
                    SQL.Close();
                SQL.Dispose();
            }
            return bResult;
        }
    }
}
