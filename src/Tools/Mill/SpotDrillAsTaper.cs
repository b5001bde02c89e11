/*
 * Overwrites the cutter diameter of a tool built as a Taper with the DMC value from the assembly's
 * PartNG element, then writes only that diameter to TS_TOOL. The Taper base constructor runs in
 * full first. This constructor then replaces _cutterDiameter and calls its own UpdateTool, which
 * updates one column in the rows that have the tool's description.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class SpotDrillAsTaper : Taper
    {
        public SpotDrillAsTaper(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Tool parameters
            XElement xeChild = xeToolAssembly.Element("PartNG");
            // PartNG must exist, or this loop throws. If no DMC entry is found, _cutterDiameter
            // keeps the value the base chain set.
            foreach(var xeChildTool in xeChild.Elements().Where(xse => xse.HasAttributes))
            {
                if(xeChildTool.Attribute("name").Value == "DMC")
                    _cutterDiameter = Convert.ToDouble(xeChildTool.Attribute("value").Value);
            }
            // Runs after the DMC read, so the replaced diameter is the one that gets stored.
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "SpotDrillAsTaper data inserted in the database"));
        }

        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                // Only TL_DIAMETER is changed; every other column in the matching rows is left as
                // it is.
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_DIAMETER=@TL_DIAMETER " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            catch(Exception ex)
            {
                bResult = false;
                string commandText = cmd.CommandText;
                foreach(SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                // Failures are recorded under the class name Taper, not SpotDrillAsTaper.
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Taper", "UpdateTool", ex.Message + "<BR>" + commandText));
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
