// Stand-in for the tool manager's two programs, which can't be had here. Installed twice in one
// folder, as WT-ToolExport.exe (the export program) and WT-Edgecam-Interface.exe (the interface).
// Both write the exchange file Exchange/WT-Edgecam-Interface.xml from the stand-in's own tool
// library, ToolLibrary.xml beside the program:
//   (no argument)  every tool assembly and material; it also writes the registry values that the
//                  tool manager creates: App Paths Path, OutputPath and UserModelsPath (Models/).
//   /T:<id>        only the assembly whose ID field is <id>, with the materials.
// Exit codes: 0 done, 1 cancelled (an id that the library doesn't hold), 2 error.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace WinTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string exchangeFolder = Path.Combine(folder, "Exchange");
            try
            {
                XDocument library = XDocument.Load(Path.Combine(folder, "ToolLibrary.xml"));
                string toolId = args.Where(arg => arg.StartsWith("/T:")).Select(arg => arg.Substring(3)).FirstOrDefault();
                if (toolId == null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WT-Edgecam-Interface.exe", "Path", folder);
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\WinTool\WT-Edgecam-Interface", "OutputPath", exchangeFolder);
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\WinTool\WT-Edgecam-Interface", "UserModelsPath", Path.Combine(folder, "Models"));
                }
                else
                {
                    XElement[] others = library.Root.Element("ToolAssemblies").Elements()
                        .Where(assembly => !assembly.Elements("DataField").Any(field => (string)field.Attribute("name") == "ID" && (string)field.Attribute("value") == toolId))
                        .ToArray();
                    if (others.Length == library.Root.Element("ToolAssemblies").Elements().Count())
                    {
                        Console.Error.WriteLine("Tool " + toolId + " not found: export cancelled");
                        return 1;
                    }
                    foreach (XElement assembly in others)
                        assembly.Remove();
                }
                Directory.CreateDirectory(exchangeFolder);
                library.Save(Path.Combine(exchangeFolder, "WT-Edgecam-Interface.xml"));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }
    }
}
