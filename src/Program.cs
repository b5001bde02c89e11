using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace WT2EC
{
    /// <summary>
    /// Entry point started by the Edgecam macros, for example
    /// WT2EC.exe /U:"C:\Users\me\Edgecam" /REL:2023.1 /A:ImportTool /T:1001 /DEBUG
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string edgecamUserDir = string.Empty;
            string edgecamVersion = string.Empty;
            string toolId = string.Empty;
            SelectedAction action = SelectedAction.Undefined;
            bool debugMode = false;
            foreach (string arg in args)
            {
                Log.AppParams.Add(arg);
                if (arg.StartsWith("/U:", StringComparison.OrdinalIgnoreCase))
                    edgecamUserDir = arg.Substring(3);
                else if (arg.StartsWith("/REL:", StringComparison.OrdinalIgnoreCase))
                    edgecamVersion = arg.Substring(5);
                else if (arg.StartsWith("/A:", StringComparison.OrdinalIgnoreCase))
                    Enum.TryParse(arg.Substring(3), out action);
                else if (arg.StartsWith("/T:", StringComparison.OrdinalIgnoreCase))
                    toolId = arg.Substring(3);
                else if (arg.Equals("/DEBUG", StringComparison.OrdinalIgnoreCase))
                    debugMode = true;
            }
            // The exchange file writes numbers with a dot as the decimal separator.
            if (Properties.Settings.Default.SetCultureInfo)
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            _ = new EdgecamManager(edgecamUserDir, edgecamVersion, action, toolId, debugMode);
            Log.WriteHTML(edgecamUserDir);
        }

        /// <summary>
        /// Starts a program and waits for it to end. Callers wrap the file name in quotes; Mono
        /// refuses a quoted file name, so the quotes are taken off here.
        /// </summary>
        public static int RunApplication(string fileName, string arguments, ProcessWindowStyle windowStyle, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName.Trim('"'), arguments)
            {
                UseShellExecute = false,
                WindowStyle = windowStyle,
                WorkingDirectory = workingDirectory ?? string.Empty
            };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Writes the macro file read back by the Edgecam macro: the imported tool type code and
        /// number, or type 0 and no number when nothing was imported. An existing file is replaced.
        /// </summary>
        public static bool CreateToolPCI(string path, int toolTypeCode, string toolNr)
        {
            try
            {
                File.WriteAllText(path, string.Format("var ToolType = {0};\r\nvar ToolNr = \"{1}\";\r\n", toolTypeCode, toolNr));
                return true;
            }
            catch (Exception ex)
            {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "Program", "CreateToolPCI", ex.Message));
                return false;
            }
        }
    }
}
