/*
 * Stores a thread mill in TS_TOOL. After the MillTool base constructor runs, the constructor reads
 * an included angle, a thread depth and a pitch from the assembly's PartNG element, and falls back
 * to PartCut for the pitch. It derives the number of teeth from the flute length, then calls
 * UpdateTool, which writes these values with a fixed TL_THREAD_STORED_ID of 1.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WT2EC.Tools.Mill
{
    internal class Threadmill : MillTool
    {
        /// <summary>
        /// The included angle, written to TL_INCLUDED_ANGLE; a 0 in the XML becomes 180.
        /// </summary>
        private double _taperAngle;
        private double _threadDepth;
        private double _threadPitch;
        /// <summary>
        /// Computed rather than read: the flute length divided by the pitch, rounded.
        /// </summary>
        private int _threadTeeth;

        public Threadmill(string edgecamUserDir, XElement xeToolAssembly, string connectionString) : base(edgecamUserDir, xeToolAssembly, connectionString)
        {
            // Tool parameters
            XElement xeChild = xeToolAssembly.Element("PartNG");
            // PartNG must exist, or this loop throws before any update. A missing entry leaves its
            // field at 0.
            foreach(var xeChildTool in xeChild.Elements().Where(xse => xse.HasAttributes))
            {
                switch(xeChildTool.Attribute("name").Value)
                {
                    case "CFreeArc":
                        // A value of 60 is stored as 60, while 0 is replaced by 180.
                        _taperAngle = (Convert.ToDouble(xeChildTool.Attribute("value").Value) != 0) ? Convert.ToDouble(xeChildTool.Attribute("value").Value) : 180;
                        break;
                    case "CWidth":
                        // The depth is half the difference between the cutter diameter and CWidth,
                        // so a diameter of 10 and a CWidth of 8 give 1. It uses _cutterDiameter as
                        // the base constructor left it, since nothing here sets it.
                        _threadDepth = (_cutterDiameter - Convert.ToDouble(xeChildTool.Attribute("value").Value)) / 2;
                        break;
                    case "DMMin":
                        _threadPitch = Convert.ToDouble(xeChildTool.Attribute("value").Value);
                        break;
                }
            }
            // PartCut must also exist; it is read even when PartNG already supplied a pitch.
            XElement xeChildCut = xeToolAssembly.Element("PartCut");
            foreach(var xeChildTool in xeChildCut.Elements().Where(xse => xse.HasAttributes))
            {
                // This is a fallback only. A DMMin here is used while no nonzero pitch has been
                // found, so PartNG's value takes precedence, and a PartNG pitch of 0 still lets
                // this one apply.
                if(xeChildTool.Attribute("name").Value == "DMMin" && _threadPitch == 0)
                    _threadPitch = Convert.ToDouble(xeChildTool.Attribute("value").Value);
            }
            // A flute length of 12 and a pitch of 1.5 give 8 teeth. Convert.ToInt32 rounds halves
            // to even, so 2.5 becomes 2. Without a pitch no teeth are counted.
            _threadTeeth = _threadPitch != 0 ? Convert.ToInt32(_cutterLength / _threadPitch) : 0;
            if(UpdateTool(connectionString))
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Threadmill data inserted in the database"));
        }

        private bool UpdateTool(string connectionString)
        {
            bool bResult = true;
            SqlConnection SQL = new SqlConnection(connectionString);
            SqlCommand cmd = null;
            try
            {
                cmd = new SqlCommand("UPDATE TS_TOOL SET TL_TOOL_TYPE_MILL_ID=@TL_TOOL_TYPE_MILL_ID, TL_DIAMETER=@TL_DIAMETER, " +
                    "TL_INCLUDED_ANGLE=@TL_INCLUDED_ANGLE, TL_THREAD=@TL_THREAD, TL_DEPTH_OF_THREAD=@TL_DEPTH_OF_THREAD, " +
                    "TL_NUMBER_OF_THREAD_TEETH=@TL_NUMBER_OF_THREAD_TEETH, TL_THREAD_STORED_ID=1 " +
                    "WHERE TL_TOOL_DESCRIPTION=@TL_TOOL_DESCRIPTION", SQL);
                cmd.Parameters.AddWithValue("@TL_TOOL_TYPE_MILL_ID", (int)MillToolType.Threadmill);
                cmd.Parameters.AddWithValue("@TL_DIAMETER", _cutterDiameter);
                cmd.Parameters.AddWithValue("@TL_INCLUDED_ANGLE", _taperAngle);
                cmd.Parameters.AddWithValue("@TL_THREAD", _threadPitch);
                cmd.Parameters.AddWithValue("@TL_DEPTH_OF_THREAD", _threadDepth);
                cmd.Parameters.AddWithValue("@TL_NUMBER_OF_THREAD_TEETH", _threadTeeth);
                cmd.Parameters.AddWithValue("@TL_TOOL_DESCRIPTION", ToolDescription);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Cleared only after success, so failure logging can still inline the values.
                cmd.Parameters.Clear();
            }
            catch(Exception ex)
            {
                bResult = false;
                string commandText = cmd.CommandText;
                foreach(SqlParameter sqlParameter in cmd.Parameters)
                    commandText = commandText.Replace(sqlParameter.ParameterName, sqlParameter.Value.ToString());
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Threadmill", "UpdateTool", ex.Message + "<BR>" + commandText));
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
