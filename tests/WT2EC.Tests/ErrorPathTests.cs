/*
 * Each test builds a new host, takes away or changes one thing the program needs (a registry
 * value, the exchange file's folder, the tool library or one of its assemblies), runs an action
 * and checks the exact boxes shown, the macro file and the table counts. Registry changes go
 * through WithValue, which wraps the run in the changed value. The checks show how far each
 * failure lets the program go: some stop before any write, others still import what they can.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;
using static WT2EC.Tests.ToolStoreHost;

namespace WT2EC.Tests
{
    /// <summary>
    /// Each error path shows its box and writes nothing it shouldn't.
    /// </summary>
    public class ErrorPathTests
    {
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WT-Edgecam-Interface.exe";
        private const string WinToolKey = @"Software\WinTool\WT-Edgecam-Interface";
        /// <summary>
        /// What CreateToolPCI writes when nothing was imported: type 0 and an empty number.
        /// </summary>
        private const string NothingImported = "var ToolType = 0;\r\nvar ToolNr = \"\";\r\n";

        [Fact]
        public void EmptyRelease_StopsBeforeAnything()
        {
            ToolStoreHost host = new ToolStoreHost();
            // EdgecamVersion is static and keeps its value from earlier runs, so it is cleared
            // first; still null afterwards means the empty release was rejected before being
            // stored.
            EdgecamManager.EdgecamVersion = null;
            host.Run(SelectedAction.ImportTool, "1001", release: "");

            Assert.Equal(new[] { "Invalid release parameter. Contact the support to get help." }, host.Boxes);
            Assert.Null(EdgecamManager.EdgecamVersion);
            // No macro file and no tool rows: the run stopped before either.
            Assert.False(File.Exists(host.MacroFile));
            Assert.Equal(0, host.Count("TS_TOOL"));
        }

        [Fact]
        public void UnknownAction_ShowsInvalidParameters()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.Run(SelectedAction.Undefined);

            Assert.Equal(new[] { "Invalid parameters. Contact the support to get help." }, host.Boxes);
        }

        [Fact]
        public void NoInterfacePath_AsksToLaunchTheExportApplication()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Path is the value WT-ToolExport.exe writes when started with no argument; without it
            // the program cannot find the interface, and its box names the export program.
            WithValue(Registry.LocalMachine, AppPathsKey, "Path", null, () => host.Run(SelectedAction.ImportTool, "1001"));

            Assert.Equal(new[] { @"Invalid registry key HKEY_LOCAL_MACHINE\" + AppPathsKey + ", value Path. Launch the WT-ToolExport.exe application to create the key." }, host.Boxes);
            Assert.False(File.Exists(host.MacroFile));
        }

        [Fact]
        public void NoOutputPath_AsksToLaunchTheExportApplication()
        {
            ToolStoreHost host = new ToolStoreHost();
            WithValue(Registry.CurrentUser, WinToolKey, "OutputPath", null, () => host.Run(SelectedAction.ImportTool, "1001"));

            Assert.Equal(new[] { @"Invalid registry key HKEY_CURRENT_USER\" + WinToolKey + ", value OutputPath. Launch the WT-ToolExport.exe to create the key." }, host.Boxes);
            Assert.Equal(0, host.Count("TS_TOOL"));
        }

        [Fact]
        public void NoUserModelsPath_ImportsTheToolWithoutItsGraphic()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Without UserModelsPath the box is shown but the import of 1013 goes on, leaving the
            // graphic file column null while the tool type is still set.
            WithValue(Registry.CurrentUser, WinToolKey, "UserModelsPath", null, () => host.Run(SelectedAction.ImportTool, "1013"));

            Assert.Equal(new[] { @"Invalid registry key HKEY_CURRENT_USER\" + WinToolKey + ", value UserModelsPath. Contact the support to get help." }, host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_TOOL_GRAPHIC_FILE", null);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_TYPE_MILL_ID", 2);
        }

        [Fact]
        public void NoToolStoreServer_WritesNothing()
        {
            ToolStoreHost host = new ToolStoreHost();
            // The registry box comes first; then BaseTool's InsertTool, given no connection
            // string, shows its own box and returns before opening a connection, so neither tools
            // nor materials are written.
            WithValue(Registry.CurrentUser, LocationKey, "Tool Store Server", null, () => host.Run(SelectedAction.ImportTool, "1001"));

            Assert.Equal(@"Invalid registry key HKEY_CURRENT_USER\" + LocationKey + ", value Tool Store Server. Contact the support to get help.", host.Boxes[0]);
            Assert.Contains("Invalid connection string to Edgecam database. See the debug file.", host.Boxes);
            Assert.Equal(0, host.Count("TS_TOOL") + host.Count("TS_MATERIAL"));
        }

        [Fact]
        public void InterfaceCancelled_IsLoggedWithoutABox_AndLeavesATypeZeroMacroFile()
        {
            ToolStoreHost host = new ToolStoreHost();
            // A file written beforehand proves the run replaces it instead of leaving an old tool
            // type for the macro.
            File.WriteAllText(host.MacroFile, "var ToolType = 201;");
            // The library holds no 9999, so the interface exits with 1, which the program logs as
            // an abort without a box.
            host.Run(SelectedAction.ImportTool, "9999");

            Assert.Empty(host.Boxes);
            Assert.Contains(Log.LogEvents, e => e.Event == "Operation aborted by the user");
            Assert.Equal(NothingImported, File.ReadAllText(host.MacroFile));
        }

        [Fact]
        public void InterfaceError_ShowsItsReturnCode_AndLeavesATypeZeroMacroFile()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Without its library the interface's XDocument.Load throws and it exits with 2, the
            // code the box shows.
            File.Delete(Path.Combine(host.WinToolDir, "ToolLibrary.xml"));
            host.Run(SelectedAction.ImportTool, "1001");

            Assert.Equal(new[] { "Conversion error. Return Code = 2 Contact the support to get help." }, host.Boxes);
            Assert.Equal(NothingImported, File.ReadAllText(host.MacroFile));
        }

        [Fact]
        public void NoExchangeFile_ShowsNotFound()
        {
            ToolStoreHost host = new ToolStoreHost();
            // OutputPath points at the user folder while the interface still writes into its own
            // Exchange folder, so the program finds no exchange file there.
            WithValue(Registry.CurrentUser, WinToolKey, "OutputPath", host.UserDir, () => host.Run(SelectedAction.ImportTool, "1001"));

            Assert.Equal(new[] { "WT-Edgecam-Interface.xml not found. Contact the support to get help" }, host.Boxes);
            Assert.Equal(0, host.Count("TS_TOOL"));
        }

        [Fact]
        public void NoToolAssemblies_ImportsNoMaterialEither()
        {
            ToolStoreHost host = new ToolStoreHost();
            // With every assembly removed the exchange file holds none, and no material is
            // imported either.
            host.EditLibrary(library => library.Element("ToolAssemblies").RemoveNodes());
            host.Run(SelectedAction.ImportTool);

            Assert.Equal(new[] { "Unable to import unknown tool types. Set a valid one." }, host.Boxes);
            Assert.Equal(0, host.Count("TS_MATERIAL"));
        }

        [Fact]
        public void ToolThatThrows_IsReported_AndTheOthersStillImport()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.EditLibrary(library =>
            {
                // Keeping three assemblies and taking PartNG from 1013 makes one import throw; the
                // other two tools and both materials still go in.
                library.Element("ToolAssemblies").Elements().Where(assembly => !new[] { "1001", "1004", "1013" }.Contains(Field(assembly, "ID").Value)).Remove();
                ToolAssembly(library, "1013").Element("PartNG").Remove();
            });
            host.Run(SelectedAction.ImportTool);

            Assert.Equal(new[] { "An error occurred during the import operation. See the debug file." }, host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION='Endmill D10'"), "TL_TOOL_TYPE_MILL_ID", 0);
            AssertRow(host.Row("SELECT * FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION='Drill D8.5'"), "TL_TOOL_TYPE_HOLE_ID", 0);
            Assert.Equal(2, host.Count("TS_MATERIAL"));
            // The report's cells hold the class, the method and the message, in that order.
            Assert.Contains("<td>EdgecamManager</td><td>GenerateAndReadWinToolXmlFile</td><td>Error importing tool.", File.ReadAllText(host.ReportFile));
        }
    }
}
