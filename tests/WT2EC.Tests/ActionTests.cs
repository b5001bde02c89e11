/*
 * Each test runs the program's actions against its own new tool store host and checks the boxes it
 * showed, table row counts, log events, the HTML report and the macro file. The delete tests first
 * import tool 1001 so the tables hold rows to erase. Box answers come from a callback that matches
 * the exact box text, so any change of wording in the program must be copied here. The report test
 * starts WT2EC.exe as its own process, so that process sees only what the registry and files hold
 * on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;
using static WT2EC.Tests.ToolStoreHost;

namespace WT2EC.Tests
{
    /// <summary>
    /// Deleting the tool store, the disabled delete, debug mode and the debug report.
    /// </summary>
    public class ActionTests
    {
        private const string DeleteQuestion = "All Edgecam Tools in the current database will be erased. Are you sure to continue?";

        private static ToolStoreHost ImportedEndmill()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Importing 1001 leaves one mounting row, one tool row and two cut data rows, the
            // counts the No test expects to stay.
            host.Run(SelectedAction.ImportTool, "1001");
            return host;
        }

        [Fact]
        public void DeleteDatabase_Yes_EmptiesTheToolTables()
        {
            ToolStoreHost host = ImportedEndmill();
            // Only the delete question gets Yes; every other box, such as the completion notice,
            // gets OK.
            host.Run(SelectedAction.DeleteDatabase, answer: text => text == DeleteQuestion ? DialogResult.Yes : DialogResult.OK);

            Assert.Equal(new[] { DeleteQuestion, "Operation completed" }, host.Boxes);
            // The two material rows stay while the three tool tables go to zero.
            Assert.Equal(new long[] { 0, 0, 0, 2 }, new[] { "TS_MOUNTING", "TS_TOOL", "TS_TOOL_CUT_DATA", "TS_MATERIAL" }.Select(host.Count));
        }

        [Fact]
        public void DeleteDatabase_No_LeavesEveryRow()
        {
            ToolStoreHost host = ImportedEndmill();
            host.Run(SelectedAction.DeleteDatabase, answer: text => DialogResult.No);

            // Answering No ends the action without a completion box.
            Assert.Equal(new[] { DeleteQuestion }, host.Boxes);
            Assert.Equal(new long[] { 1, 1, 2 }, new[] { "TS_MOUNTING", "TS_TOOL", "TS_TOOL_CUT_DATA" }.Select(host.Count));
        }

        [Fact]
        public void DisableDeleteDatabase_OnlyInforms()
        {
            ToolStoreHost host = ImportedEndmill();
            host.Run(SelectedAction.DisableDeleteDatabase);

            Assert.Equal(new[] { "Function CLEAR disabled. To enable it modify TOOL_DELETE pci file." }, host.Boxes);
            Assert.Contains(Log.LogEvents, e => e.Event == "Delete function disabled. To enable it modify the TOOL_DELETE pci file");
            Assert.Equal(1, host.Count("TS_TOOL"));
        }

        [Fact]
        public void DebugMode_ImportsTheExchangeFileReplacedWhileItsBoxIsOpen()
        {
            ToolStoreHost host = new ToolStoreHost();
            string exchangeFile = Path.Combine(host.WinToolDir, "Exchange", "WT-Edgecam-Interface.xml");
            string debugBox = "*** DEBUG MODE ENABLE ***\n\nOverwrite the " + exchangeFile + " file with the customer's one and click OK";
            // The callback runs while the debug box is open, so the import reads the file only
            // after OK; finding the new description in TS_TOOL proves that order.
            host.Run(SelectedAction.ImportTool, "1001", debugMode: true, answer: text =>
            {
                if (text == debugBox)
                {
                    XDocument customers = XDocument.Load(exchangeFile);
                    Field(ToolAssembly(customers.Root, "1001"), "Description").Value = "Customer endmill";
                    customers.Save(exchangeFile);
                }
                return DialogResult.OK;
            });

            Assert.Equal(new[] { debugBox, "Operation completed" }, host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_DESCRIPTION", "Customer endmill");
        }

        [Fact]
        public void DebugReport_ShowsParametersFoldersReleaseDatabaseAndEvents()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Mono writes registry changes to disk a moment later; the program started here reads the disk.
            Registry.CurrentUser.OpenSubKey(LocationKey).Flush();
            Registry.CurrentUser.OpenSubKey(@"Software\WinTool\WT-Edgecam-Interface").Flush();
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WT-Edgecam-Interface.exe").Flush();
            // The arguments are joined by single spaces, so the Parameters cell is expected as
            // each argument followed by <br />, e.g. "/U:a /REL:b" becomes "/U:a<br />/REL:b<br
            // />".
            string arguments = "/U:" + host.UserDir + " /REL:" + Release + " /A:ImportTool /T:1001";
            using (Process program = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WT2EC.exe"), arguments) { UseShellExecute = false }))
                Assert.True(program.WaitForExit(60000));

            // Lines are trimmed so the report's indentation does not matter.
            string[] report = File.ReadAllLines(host.ReportFile).Select(line => line.Trim()).ToArray();
            Assert.Contains("<tr><td><b>Parameters</b></td><td>" + arguments.Replace(" ", "<br />") + "<br /></td></tr>", report);
            Assert.Contains("<tr><td><b>Interface App Folder</b></td><td>" + host.WinToolDir + "</td></tr>", report);
            Assert.Contains("<tr><td><b>Exchange File Folder</b></td><td>" + Path.Combine(host.WinToolDir, "Exchange") + "</td></tr>", report);
            Assert.Contains("<tr><td><b>Graphical Elements Folder</b></td><td>" + Path.Combine(host.WinToolDir, "Models") + "</td></tr>", report);
            Assert.Contains("<tr><td><b>Version</b></td><td>" + Release + "</td></tr>", report);
            // Server, Name, User and Password come from the Tool Store Server connection string;
            // the password is shown masked.
            Assert.Contains("<tr><td><b>Server</b></td><td>(local)</td></tr>", report);
            Assert.Contains("<tr><td><b>Name</b></td><td>" + Path.Combine(host.ToolStoreDir, "ToolStore.db3") + "</td></tr>", report);
            Assert.Contains("<tr><td><b>User</b></td><td>edgecam</td></tr>", report);
            Assert.Contains("<tr><td><b>Password</b></td><td>********</td></tr>", report);
            Assert.Contains(report, line => line.EndsWith("<td>Endmill data inserted in the database</td></tr>"));
            // The text follows CreateToolPCI's format, CRLF line ends included.
            Assert.Equal("var ToolType = 201;\r\nvar ToolNr = \"1\";\r\n", File.ReadAllText(host.MacroFile));
        }
    }
}
