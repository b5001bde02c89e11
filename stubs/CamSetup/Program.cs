// Stand-in for the installs that WT2EC finds on a CAM workstation, which can't be had here:
//   CamSetup.exe <CAM user folder> <CAM release>
// The CAM host's install: the user folder with cam/PDI/cat-run (holding the graphic converter
// DXF2CSV.exe), the tool store directory <user>/ToolStore with its graphics subfolders, the tool
// store database ToolStore.db3 made from src/ToolStore.sql (kept when it exists), and the values
// "Tool Store Server" and "Tool Store Directory" under HKCU\Software\Hexagon\Edgecam\<release>\Location.
// The tool manager's install: its two programs with their tool library in <user>/WinTool, and the
// first start of the export program, which registers them.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Mono.Data.Sqlite;

namespace CamSetup
{
    public static class Program
    {
        private static void Main(string[] args) => Install(args[0], args[1]);

        public static void Install(string edgecamUserDir, string edgecamVersion)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string macroDir = Directory.CreateDirectory(Path.Combine(edgecamUserDir, "cam", "PDI", "cat-run")).FullName;
            File.Copy(Path.Combine(here, "DXF2CSV.exe"), Path.Combine(macroDir, "DXF2CSV.exe"), true);

            string toolStoreDir = Path.Combine(edgecamUserDir, "ToolStore");
            foreach (string graphics in new[] { "HolderGraphics", "ToolingGraphics" })
                foreach (string category in new[] { "Mill", "Hole", "Turn", "Probe" })
                    Directory.CreateDirectory(Path.Combine(toolStoreDir, graphics, category));
            string database = Path.Combine(toolStoreDir, "ToolStore.db3");
            if (!File.Exists(database))
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
                using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(here, "ToolStore.sql")), connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            string location = @"HKEY_CURRENT_USER\Software\Hexagon\Edgecam\" + edgecamVersion + @"\Location";
            Registry.SetValue(location, "Tool Store Server", "Server=(local);Database=" + database + ";User Id=edgecam;Password=edgecam");
            Registry.SetValue(location, "Tool Store Directory", Path.Combine("<USER>", "ToolStore"));

            string winToolDir = Directory.CreateDirectory(Path.Combine(edgecamUserDir, "WinTool")).FullName;
            Directory.CreateDirectory(Path.Combine(winToolDir, "Models"));
            foreach (string file in Directory.GetFiles(Path.Combine(here, "Models")))
                File.Copy(file, Path.Combine(winToolDir, "Models", Path.GetFileName(file)), true);
            File.Copy(Path.Combine(here, "ToolLibrary.xml"), Path.Combine(winToolDir, "ToolLibrary.xml"), true);
            File.Copy(Path.Combine(here, "WT-ToolExport.exe"), Path.Combine(winToolDir, "WT-ToolExport.exe"), true);
            File.Copy(Path.Combine(here, "WT-ToolExport.exe"), Path.Combine(winToolDir, "WT-Edgecam-Interface.exe"), true);
            using (Process export = Process.Start(new ProcessStartInfo(Path.Combine(winToolDir, "WT-ToolExport.exe")) { UseShellExecute = false }))
                export.WaitForExit();
        }
    }
}
