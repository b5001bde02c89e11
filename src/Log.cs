/*
 * Collects application events and errors in process-wide static lists and renders them, with
 * configuration details, into an HTML debug page. Other code appends AppEvent and AppException
 * entries during a run and fills the static fields. WriteHTML reads all of them at once, so it
 * must be called after the values it reports have been set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WT2EC {
    /// <summary>
    /// A timestamped message for the event log; the caller supplies the time.
    /// </summary>
    internal class AppEvent {
        public DateTime Date;
        public string Event;

        public AppEvent(DateTime dt, string e) {
            Date = dt;
            Event = e;
        }
    }

    /// <summary>
    /// An error entry holding the time, the class and method names given by the caller, and the
    /// message text.
    /// </summary>
    internal class AppException {
        public DateTime Date;
        public string Class;
        public string Method;
        public string Error;

        public AppException(DateTime dt, string c, string m, string e) {
            Date = dt;
            Class = c;
            Method = m;
            Error = e;
        }
    }

    /// <summary>
    /// Holds only static state, so all code shares one set of lists and fields for the whole run;
    /// nothing here clears them.
    /// </summary>
    internal class Log {
        public static List<string> AppParams = new List<string>();
        public static List<AppEvent> LogEvents = new List<AppEvent>();
        public static List<AppException> LogExceptions = new List<AppException>();
        public static string MAC;
        public static WinToolInfo WTInfo;
        public static EdgecamDatabase ECDatabase;

        /// <summary>
        /// Writes the debug page as ProductName + "-debug.htm" in the macro folder under
        /// edgecamUserDir, replacing any earlier file. WTInfo and ECDatabase must be assigned
        /// first. If either is null, the NullReferenceException is caught like any other error, the
        /// user sees a message, and the file is left partly written.
        /// </summary>
        public static void WriteHTML(string edgecamUserDir) {
            var htmlFileName = Path.Combine(edgecamUserDir, Properties.Settings.Default.EdgeMacroDir, Application.ProductName + "-debug.htm");
            StreamWriter sw = null;
            try {
                sw = new StreamWriter(htmlFileName);
                sw.WriteLine("<h1>{0}</h1>", Application.ProductName);
                sw.WriteLine("<div style=\"max-width:50%; float:left\">");
                sw.WriteLine("  <div style=\"margin:10px\">");
                sw.WriteLine("    <h2>Overview</h2>");
                sw.WriteLine("    <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("      <tr><td><b>Version</b></td><td>{0}</td></tr>", Application.ProductVersion);
                // Each parameter is followed by a line break, so ["a", "b"] renders as "a<br
                // />b<br />"; an empty list gives an empty cell.
                var output = string.Empty;
                foreach (var param in AppParams)
                    output += param + "<br />";
                sw.WriteLine("      <tr><td><b>Parameters</b></td><td>{0}</td></tr>", output);
                sw.WriteLine("      <tr><td><b>MAC License</b></td><td>{0}</td></tr>", MAC);
                sw.WriteLine("    </table>");
                sw.WriteLine("  </div>");
                sw.WriteLine("  <div style=\"margin: 10px\">");
                sw.WriteLine("    <h2>WinTool</h2>");
                sw.WriteLine("    <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("      <tr><td><b>Interface App Folder</b></td><td>{0}</td></tr>", WTInfo.InterfaceAppFolder);
                sw.WriteLine("      <tr><td><b>Exchange File Folder</b></td><td>{0}</td></tr>", WTInfo.ExchangeFileFolder);
                sw.WriteLine("      <tr><td><b>Graphical Elements Folder</b></td><td>{0}</td></tr>", WTInfo.GraphicalElementsFolder);
                sw.WriteLine("    </table>");
                sw.WriteLine("  </div>");
                sw.WriteLine("  <div style=\"margin: 10px\">");
                sw.WriteLine("    <h2>Edgecam</h2>");
                sw.WriteLine("    <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("      <tr><td><b>Version</b></td><td>{0}</td></tr>", EdgecamManager.EdgecamVersion);
                sw.WriteLine("    </table>");
                sw.WriteLine("    <div style=\"margin:10px\">");
                sw.WriteLine("      <h3>Database</h3>");
                sw.WriteLine("      <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("        <tr><td><b>Server</b></td><td>{0}</td></tr>", ECDatabase.Server);
                sw.WriteLine("        <tr><td><b>Name</b></td><td>{0}</td></tr>", ECDatabase.Name);
                sw.WriteLine("        <tr><td><b>User</b></td><td>{0}</td></tr>", ECDatabase.User);
                // Only whether a password is set is shown: any non-empty value appears as eight
                // asterisks.
                sw.WriteLine("        <tr><td><b>Password</b></td><td>{0}</td></tr>", string.IsNullOrEmpty(ECDatabase.Password) ? string.Empty : "********");
                sw.WriteLine("      </table>");
                sw.WriteLine("    </div>");
                sw.WriteLine("  </div>");
                sw.WriteLine("</div>");
                sw.WriteLine("<div style=\"min-width:50%; float:left; margin-left:10px\">");
                sw.WriteLine("  <h2>Log</h2>");
                sw.WriteLine("  <div style=\"margin:10px; max-height:50%; overflow:auto\">");
                sw.WriteLine("    <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("      <tr><th><b>Date</b></th><th><b>Event</b></th></tr>");
                // Events and exceptions are listed in insertion order, with dates in the current
                // culture's default format.
                foreach (var appEvent in LogEvents)
                    sw.WriteLine("      <tr><td>{0}</td><td>{1}</td></tr>", appEvent.Date, appEvent.Event);
                sw.WriteLine("    </table>");
                sw.WriteLine("  </div>");
                sw.WriteLine("  <h2>Exceptions</h2>");
                sw.WriteLine("  <div style=\"margin:10px; max-height:20%; overflow:auto\">");
                sw.WriteLine("    <table cellpadding=\"10\" border=\"1\">");
                sw.WriteLine("      <tr><th><b>Date</b></th><th><b>Class</b></th><th><b>Method</b></th><th><b>Error</b></th></tr>");
                foreach (var appException in LogExceptions)
                    sw.WriteLine("      <tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", appException.Date, appException.Class, appException.Method, appException.Error);
                sw.WriteLine("    </table>");
                sw.WriteLine("  </div>");
                sw.WriteLine("</div>");
            } catch (Exception) {
                MessageBox.Show("Unable to create the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (sw != null) sw.Close();
            }
        }
    }
}
