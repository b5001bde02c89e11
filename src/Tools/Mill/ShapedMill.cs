/*
 * Sets a form cutter's type, diameter, corner radius, flute length and centre-cutting flag in
 * TS_TOOL, plus the shank width when it is known. After the base constructor runs, the constructor
 * reads the corner radius from the assembly's attributed children and the shank diameter from its
 * PartNG element. It then calls UpdateTool, which builds an UPDATE whose column list depends on
 * whether a shank diameter was found.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class ShapedMill : MillTool
    {
        public ShapedMill(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            IEnumerable<XElement> xeChilds = from xse in xeToolAssembly.Elements()
                                             where xse.HasAttributes
                                             select xse;
            // Cutter parameters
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
                // Only DMConflict is read here; other named values under PartNG are ignored.
                if(xeChild.Attribute("name").Value == "DMConflict")
                    _shankDiameter = Convert.ToDouble(xeChild.Attribute("value").Value);
            }
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Bullnose data inserted in the database"));
        }

        /// <summary>
        /// Returns false only when an exception is caught; the number of rows updated is not
        /// checked.
        /// </summary>
        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_CORNER_RADIUS=@TL_CORNER_RADIUS, TL_FLUTE_LENGTH=@TL_FLUTE_LENGTH, TL_CENTRE_CUTTING=@TL_CENTRE_CUTTING " +
                    $"{((_shankDiameter > 0) ? ", TL_SHANK_WIDTH=@TL_SHANK_WIDTH " : string.Empty)}" +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Form);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_CORNER_RADIUS", _cutterRadius);
                cmd.Parameters.AddWithValue("@TL_FLUTE_LENGTH", _cutterLength);
                cmd.Parameters.AddWithValue("@TL_CENTRE_CUTTING", _centreCuttingEnabled);
                if(_shankDiameter > 0)
                    cmd.Parameters.AddWithValue("@TL_SHANK_WIDTH", _shankDiameter);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Clearing happens only after success, which leaves the parameters, including an
                // optional shank width, available to the catch block's log text.
                cmd.Parameters.Clear();
            }
            catch(Exception ex)
            {
                bResult = false;
                string commandText = cmd.CommandText;
                foreach(SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Bullnose", "UpdateTool", ex.Message + "<BR>" + commandText));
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
