/*
 * Runs one Edgecam-side action picked by the caller: clearing the tool tables in the Edgecam SQL
 * database, reporting that clearing is disabled, or importing tools. The constructor does all the
 * work. It stores the release string in the static EdgecamVersion and then dispatches on the
 * action. An import launches an external WinTool program whose folder comes from the registry,
 * reads the XML exchange file at a second registry-given folder, builds one tool object per tool
 * assembly keyed on its ToolTypeID, writes a macro entry through Program.CreateToolPCI after each
 * tool, and then upserts any materials. The database connection string is rebuilt from a
 * per-release registry value, and failures are logged to Log and shown in message boxes rather
 * than rethrown.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using WT2EC.Tools.Hole;
using WT2EC.Tools.Mill;
using WT2EC.Tools.Turn;

namespace WT2EC
{
    internal class EdgecamManager
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is assigned only after a non-empty release
        /// passes the constructor's check; when that check fails it keeps whatever value it already
        /// had, null at first.
        /// </summary>
        public static string EdgecamVersion;

        /// <summary>
        /// Creating an instance performs the chosen action, and the object keeps no state of its
        /// own. edgecamUserDir, toolId and debugMode are used only by the ImportTool path.
        /// </summary>
        public EdgecamManager(string edgecamUserDir, string edgecamVersion, SelectedAction action, string toolId, bool debugMode)
        {
            // A null or empty release aborts before any action runs. The release is part of the
            // registry path that BuildConnectionStringFromRegistry reads, so no database could be
            // located without it.
            if (string.IsNullOrEmpty(edgecamVersion))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Invalid /REL parameter detected"));
                _ = MessageBox.Show("Invalid release parameter. Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            EdgecamVersion = edgecamVersion;
            Log.LogEvents.Add(new AppEvent(DateTime.Now, "Selected action: " + action.ToString()));
            switch (action)
            {
                case SelectedAction.DeleteDatabase:
                    // When the registry value is missing the connection string comes back empty,
                    // and DeleteToolsFromDatabase then returns without asking for confirmation.
                    DeleteToolsFromDatabase(BuildConnectionStringFromRegistry(edgecamVersion));
                    break;
                case SelectedAction.DisableDeleteDatabase:
                    // This action only logs and informs; nothing in the database or on disk is
                    // touched.
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, "Delete function disabled. To enable it modify the TOOL_DELETE pci file"));
                    _ = MessageBox.Show("Function CLEAR disabled. To enable it modify TOOL_DELETE pci file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    break;
                case SelectedAction.ImportTool:
                    GenerateAndReadWinToolXmlFile(edgecamUserDir, toolId, edgecamVersion, debugMode);
                    break;
                // Any other enum value, including ones added later, ends here with an error
                // message and no work done.
                default:
                    _ = MessageBox.Show("Invalid parameters. Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    break;
            }
        }

        /// <summary>
        /// The import runs in a fixed order. It locates the interface folder in the registry and
        /// runs either the export program (no tool id) or the interface program with /T:&lt;id&gt;.
        /// It stops on a nonzero exit code, then locates the exchange XML through a second registry
        /// value, parses the tool assemblies and materials, and finally resets the macro file when
        /// there was more than one assembly. Each failing step logs, shows a message and returns.
        /// </summary>
        private void GenerateAndReadWinToolXmlFile(string edgecamUserDir, string toolId, string edgecamVersion, bool debugMode)
        {
            // This is the macro file that Program.CreateToolPCI writes after each imported tool.
            // It is also reset when the external program fails and replaced by an empty file after
            // a multi-assembly import.
            string edgecamMacroAppFilePath = Path.Combine(edgecamUserDir, Properties.Settings.Default.EdgeMacroDir, Properties.Settings.Default.EdgeTmpFile);
            int returnValue = 0;
            // Registry.GetValue with a null default returns null whether the key or the value is
            // missing, so this one check covers both cases. The same lookup is repeated on the
            // next lines to read the folder.
            if (Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.WtInterfaceRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtInterfaceRegKey, null) == null)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "EdgecamManager.GenerateAndReadWinToolXmlFile - Error reading WT-Edgecam-Interface path from registry: " + string.Format(Properties.Settings.Default.WtInterfaceRegPath, Properties.Settings.Default.WtInterfaceAppName) + " " + Properties.Settings.Default.WtInterfaceRegKey));
                _ = MessageBox.Show("Invalid registry key " + string.Format(Properties.Settings.Default.WtInterfaceRegPath, Properties.Settings.Default.WtInterfaceAppName) + ", value " + Properties.Settings.Default.WtInterfaceRegKey + ". Launch the " + Properties.Settings.Default.WtExportApp + " application to create the key.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            string wtModuleDir = Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.WtInterfaceRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtInterfaceRegKey, null).ToString();
            // The folder is recorded in Log.WTInfo before the external program runs, so it appears
            // in the debug output even if that run fails.
            Log.WTInfo.InterfaceAppFolder = wtModuleDir;
            // An empty tool id starts the export application with no arguments and no working
            // directory. Otherwise the interface executable (app name plus .exe) receives "/T:"
            // plus the id, so id T12 gives "/T:T12", and it runs with its own folder as working
            // directory. Both paths are wrapped in quotes so folders containing spaces still
            // launch.
            if (toolId == string.Empty)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Starting " + Properties.Settings.Default.WtExportApp + " application"));
                returnValue = Program.RunApplication("\"" + Path.Combine(wtModuleDir, Properties.Settings.Default.WtExportApp) + "\"", string.Empty, ProcessWindowStyle.Normal, null);
            }
            else
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Starting " + Properties.Settings.Default.WtInterfaceAppName + " application, passing parameter /T:" + toolId));
                returnValue = Program.RunApplication("\"" + Path.Combine(wtModuleDir, Properties.Settings.Default.WtInterfaceAppName) + ".exe\"", "/T:" + toolId, ProcessWindowStyle.Normal, wtModuleDir);
            }
            // Exit code 0 continues. Code 1 is logged as a user abort without a message box, and
            // any other code is logged and shown. In both nonzero cases the macro file is deleted
            // and recreated through CreateToolPCI with type 0 and an empty tool number before
            // returning.
            if (returnValue != 0)
            {
                if (returnValue == 1)
                {
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, "Operation aborted by the user"));
                }
                else
                {
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, string.Format("Error in WinTool interface software. Return code: {0}", returnValue)));
                    _ = MessageBox.Show("Conversion error. Return Code = " + returnValue + " Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (File.Exists(edgecamMacroAppFilePath))
                {
                    File.Delete(edgecamMacroAppFilePath);
                }
                // Deleting first makes sure CreateToolPCI starts from no file at all, not from
                // entries left by an earlier run.
                _ = Program.CreateToolPCI(edgecamMacroAppFilePath, 0, string.Empty);
                return;
            }
            Log.LogEvents.Add(new AppEvent(DateTime.Now, string.Format("{0} execution completed. Return code: {1}", Properties.Settings.Default.WtInterfaceAppName, returnValue)));
            // The exchange folder lives under a different registry path (WtExchangeRegPath), but
            // that path is formatted with the same interface app name used above.
            if (Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtXmlRegKey, null) == null)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "EdgecamManager.GenerateAndReadWinToolXmlFile - Error reading xml file path from registry: " + string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName) + " " + Properties.Settings.Default.WtXmlRegKey));
                _ = MessageBox.Show("Invalid registry key " + string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName) + ", value " + Properties.Settings.Default.WtXmlRegKey + ". Launch the " + Properties.Settings.Default.WtExportApp + " to create the key.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            Log.WTInfo.ExchangeFileFolder = Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtXmlRegKey, string.Empty).ToString();
            // The exchange file is the app name plus ".xml" in that folder. With folder
            // C:\Exchange and app name Iface it is C:\Exchange\Iface.xml.
            string wtModuleExchangeFilePath = Path.Combine(Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtXmlRegKey, string.Empty).ToString(), Properties.Settings.Default.WtInterfaceAppName + ".xml");
            // Debug mode pauses here, so the exchange file can be replaced before the existence
            // check and the load below see it.
            if (debugMode)
            {
                _ = MessageBox.Show("*** DEBUG MODE ENABLE ***\n\nOverwrite the " + wtModuleExchangeFilePath + " file with the customer's one and click OK", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            // A missing exchange file ends the import before the database connection string is
            // even built.
            if (!File.Exists(wtModuleExchangeFilePath))
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, wtModuleExchangeFilePath + " not found"));
                _ = MessageBox.Show(Properties.Settings.Default.WtInterfaceAppName + ".xml not found. Contact the support to get help", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // This flag is set when a single tool import throws. That tool is skipped, the loop
            // carries on, and one summary message is shown after the materials are written.
            bool internalError = false;
            try
            {
                // Both values are declared outside the loop. An assembly lacking an Nr or
                // ToolTypeID field therefore inherits the previous assembly's values. When there
                // is no previous assembly, the type stays -1 and falls into the default case.
                int toolTypeId = -1;
                string toolNr = string.Empty;
                XDocument doc = XDocument.Load(wtModuleExchangeFilePath);
                // A missing or empty ToolAssemblies node stops the import before the database is
                // touched, so materials in the same file are not written either.
                if (doc.Root.Element("ToolAssemblies") == null || !doc.Root.Element("ToolAssemblies").HasElements)
                {
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, "ToolAssemblies node not found in " + wtModuleExchangeFilePath));
                    _ = MessageBox.Show("Unable to import unknown tool types. Set a valid one.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // Built once and shared by every tool constructor and every material write. It is
                // empty when the registry value is missing; the tools still receive it, while
                // WriteMaterialOnDatabase rejects it.
                string databaseConnectionString = BuildConnectionStringFromRegistry(edgecamVersion);
                foreach (XElement element in doc.Root.Element("ToolAssemblies").Elements())
                {
                    // Fields are child elements whose "name" attribute gives the field name and
                    // whose "value" attribute holds the data. If several children carry the same
                    // name, the last one wins.
                    foreach (XElement nrField in element.Elements().Where(xse => xse.HasAttributes && xse.Attribute("name").Value == "Nr"))
                    {
                        toolNr = nrField.Attribute("value").Value;
                    }
                    // Convert.ToInt32 runs outside the per-tool try. A non-numeric ToolTypeID
                    // therefore reaches the outer catch and ends the whole import, not just this
                    // assembly.
                    foreach (XElement typeField in element.Elements().Where(xse => xse.HasAttributes && xse.Attribute("name").Value == "ToolTypeID"))
                    {
                        toolTypeId = Convert.ToInt32(typeField.Attribute("value").Value);
                    }
                    try
                    {
                        // Each code from 201 to 230 except 221 maps to one tool class. The
                        // constructor does the import work itself, and the instance is discarded.
                        // For example, ToolTypeID 204 constructs a Drill and 213 a Ballnose.
                        switch (toolTypeId)
                        {
                            case 201:
                                _ = new Endmill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 202:
                                _ = new Bullnose(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 203:
                                _ = new Tap(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 204:
                                _ = new Drill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 205:
                                _ = new Taper(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 206:
                                _ = new Turn(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 207:
                                _ = new Bore(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 208:
                                _ = new Groove(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 209:
                                _ = new Thread(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 210:
                                _ = new Parting(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 211:
                                _ = new TSlot(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 212:
                                _ = new Lollipop(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 213:
                                _ = new Ballnose(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 214:
                                _ = new SlotDrill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 215:
                                _ = new Facemill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 216:
                                _ = new Ream(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 217:
                                _ = new HoleBore(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 218:
                                _ = new Countersink(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 219:
                                _ = new CentreDrill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 220:
                                _ = new SpotDrill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 222:
                                _ = new Threadmill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 223:
                                // This is the one type taken from the Tools namespace itself
                                // rather than from the Hole, Mill or Turn namespaces imported at
                                // the top.
                                _ = new Tools.ProbeTool(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 224:
                                _ = new ShapedMill(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 225:
                                _ = new SpotDrillAsTaper(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 226:
                                _ = new DoveTail(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 227:
                                _ = new Barrel(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 228:
                                _ = new DoubleAngle(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 229:
                                _ = new Lens(edgecamUserDir, element, databaseConnectionString);
                                break;
                            case 230:
                                _ = new TaperBarrel(edgecamUserDir, element, databaseConnectionString);
                                break;
                            default:
                                {
                                    // An unknown code returns from the whole method. Later
                                    // assemblies, the materials and the final macro reset are all
                                    // skipped, and the macro file keeps whatever earlier tools
                                    // wrote.
                                    Log.LogEvents.Add(new AppEvent(DateTime.Now, string.Format("Invalid tool code: {0}", toolTypeId)));
                                    _ = MessageBox.Show(string.Format("Invalid tool type code {0}. Make sure it exists in WT-Edgecam-Interface-ToolTypes xml file.", toolTypeId), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    return;
                                }
                        }
                        // This runs only when the tool constructor returned normally. It records
                        // that tool's type code and number in the macro file.
                        _ = Program.CreateToolPCI(edgecamMacroAppFilePath, toolTypeId, toolNr);
                    }
                    catch (Exception ex)
                    {
                        // Only the failing tool is lost; the user sees a single combined error
                        // message after the loop through internalError.
                        internalError = true;
                        Log.LogExceptions.Add(new AppException(DateTime.Now, "EdgecamManager", "GenerateAndReadWinToolXmlFile", "Error importing tool.\n" + ex.Message));
                    }
                }
                // The check only asks whether at least one Materials node exists; only the first
                // such node is read. Entries whose children carry no attributes at all are
                // filtered out before parsing.
                if (doc.Root.Elements("Materials").Count() > 0)
                {
                    foreach (XElement materialElement in doc.Root.Element("Materials").Elements().Where(xse => xse.Elements().Attributes().Count() > 0))
                    {
                        Material material = default;
                        foreach (XElement materialField in materialElement.Elements())
                        {
                            // Recognised field names are matched case-sensitively, and unknown
                            // names are ignored. A child without a "name" attribute throws here,
                            // and the outer catch ends the import. Square brackets are stripped
                            // from every recognised value, so "[X5CrNi18-10]" becomes
                            // "X5CrNi18-10".
                            switch (materialField.Attribute("name").Value)
                            {
                                case "AFNOR":
                                    material.AFNOR = materialField.Attribute("value").Value;
                                    material.AFNOR = material.AFNOR.Replace("[", "");
                                    material.AFNOR = material.AFNOR.Replace("]", "");
                                    break;
                                case "BS":
                                    material.BS = materialField.Attribute("value").Value;
                                    material.BS = material.BS.Replace("[", "");
                                    material.BS = material.BS.Replace("]", "");
                                    break;
                                case "Description":
                                    material.Description = materialField.Attribute("value").Value;
                                    material.Description = material.Description.Replace("[", "");
                                    material.Description = material.Description.Replace("]", "");
                                    break;
                                case "DIN":
                                    material.DIN = materialField.Attribute("value").Value;
                                    material.DIN = material.DIN.Replace("[", "");
                                    material.DIN = material.DIN.Replace("]", "");
                                    break;
                                case "JIS":
                                    material.JIS = materialField.Attribute("value").Value;
                                    material.JIS = material.JIS.Replace("[", "");
                                    material.JIS = material.JIS.Replace("]", "");
                                    break;
                                case "SS":
                                    material.SS = materialField.Attribute("value").Value;
                                    material.SS = material.SS.Replace("[", "");
                                    material.SS = material.SS.Replace("]", "");
                                    break;
                                case "UNI":
                                    material.UNI = materialField.Attribute("value").Value;
                                    material.UNI = material.UNI.Replace("[", "");
                                    material.UNI = material.UNI.Replace("]", "");
                                    break;
                            }
                        }
                        // A failed write has already logged and shown its own error. The loop
                        // simply moves on to the next material, and internalError is not set.
                        if (WriteMaterialOnDatabase(material, databaseConnectionString))
                        {
                            Log.LogEvents.Add(new AppEvent(DateTime.Now, "Material \"" + material.Description + "\" inserted in the database"));
                        }
                    }
                }
                // This one message covers every tool that failed in the loop; the details are in
                // the exception log.
                if (internalError)
                {
                    _ = MessageBox.Show("An error occurred during the import operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                // With more than one assembly the macro file is replaced by an empty one, so the
                // per-tool entry written for the last tool does not remain. With exactly one
                // assembly that entry is left in place.
                if (doc.Root.Element("ToolAssemblies").Elements().Count() > 1)
                {
                    File.Delete(edgecamMacroAppFilePath);
                    File.Create(edgecamMacroAppFilePath).Dispose();
                    if (!internalError)
                    {
                        _ = MessageBox.Show("Operation completed", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.None);
                    }
                }
                // In debug mode the completion message appears whatever the error state or
                // assembly count. A multi-assembly run without errors therefore shows it twice.
                if (debugMode)
                {
                    _ = MessageBox.Show("Operation completed", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
            catch (Exception ex)
            {
                // This catches XML load and parse failures and anything thrown outside the
                // per-tool try. Tools and materials written before the failure stay written.
                Log.LogExceptions.Add(new AppException(DateTime.Now, "EdgecamManager", "GenerateAndReadWinToolXmlFile", ex.Message));
                _ = MessageBox.Show("Error reading file " + wtModuleExchangeFilePath + ". See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Replaces one kind of special character with its decimal character code in braces. The
        /// checks run in the order listed, and only the first character found is replaced, with
        /// every occurrence of it: "a*b*c" becomes "a{42}b{42}c". A null word returns null through
        /// the empty catch.
        /// </summary>
        public static string ConvertSpecialCharacters(string word)
        {
            try
            {
                if (word.Contains("*"))
                {
                    word = word.Replace("*", "{42}");
                }
                else if (word.Contains("?"))
                {
                    word = word.Replace("?", "{63}");
                }
                else if (word.Contains("#"))
                {
                    word = word.Replace("#", "{35}");
                }
                else if (word.Contains("["))
                {
                    word = word.Replace("[", "{91}");
                }
                else if (word.Contains("]"))
                {
                    word = word.Replace("]", "{93}");
                }
                else if (word.Contains("'"))
                {
                    word = word.Replace("'", "{39}");
                }
                else if (word.Contains("|"))
                {
                    word = word.Replace("|", "{124}");
                }
                else if (word.Contains("_"))
                {
                    word = word.Replace("_", "{95}");
                }
                else if (word.Contains("%"))
                {
                    word = word.Replace("%", "{37}");
                }
                else if (word.Contains("{"))
                {
                    word = word.Replace("{", "{123}");
                }
                else if (word.Contains("}"))
                {
                    word = word.Replace("}", "{125}");
                }
            }
            catch (NullReferenceException)
            {
            }
            return word;
        }

        /// <summary>
        /// Rebuilds a connection string from this release's registry value. It keeps only tokens
        /// whose key begins with database, password, server or data source, user, or integrated,
        /// compared case-insensitively. For example, "Server=S;Database=D;Timeout=5" yields
        /// "Server=S;Database=D;". A missing value shows a message and returns an empty string.
        /// </summary>
        private string BuildConnectionStringFromRegistry(string edgecamVersion)
        {
            string connectionString = string.Empty;
            if (Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, edgecamVersion), Properties.Settings.Default.EdgeDbRegKey, null) == null)
            {
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "EdgecamManager.BuildConnectionStringFromRegistry - Error reading connection string from registry: " + string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, edgecamVersion) + " " + Properties.Settings.Default.EdgeDbRegKey));
                _ = MessageBox.Show("Invalid registry key " + string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, edgecamVersion) + ", value " + Properties.Settings.Default.EdgeDbRegKey + ". Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // Splitting on ';' leaves an empty last token after a trailing semicolon. That
                // token matches no prefix and is dropped.
                foreach (string token in Microsoft.Win32.Registry.GetValue(string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, edgecamVersion), Properties.Settings.Default.EdgeDbRegKey, string.Empty).ToString().Split(';'))
                {
                    if (token.StartsWith("database", StringComparison.CurrentCultureIgnoreCase))
                    {
                        connectionString = connectionString + token + ";";
                        // The whole token goes into the connection string. Log.ECDatabase stores
                        // only the text between the first '=' and any next '=' in the token.
                        Log.ECDatabase.Name = token.Split('=')[1];
                    }
                    else if (token.StartsWith("password", StringComparison.CurrentCultureIgnoreCase))
                    {
                        connectionString = connectionString + token + ";";
                        Log.ECDatabase.Password = token.Split('=')[1];
                    }
                    else if (token.StartsWith("server", StringComparison.CurrentCultureIgnoreCase) || token.StartsWith("data source", StringComparison.CurrentCultureIgnoreCase))
                    {
                        connectionString = connectionString + token + ";";
                        Log.ECDatabase.Server = token.Split('=')[1];
                    }
                    else if (token.StartsWith("user", StringComparison.CurrentCultureIgnoreCase))
                    {
                        connectionString = connectionString + token + ";";
                        Log.ECDatabase.User = token.Split('=')[1];
                    }
                    else if (token.StartsWith("integrated", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Integrated security settings are kept in the string, but nothing about
                        // them is recorded in Log.ECDatabase.
                        connectionString += token + ";";
                    }
                }
            }
            return connectionString;
        }

        /// <summary>
        /// Inserts or updates the material row and then one standard-code row for each code that
        /// has a value. Every row is matched on the exact description. Returns false after
        /// logging and showing an error; an empty connection string returns false before any
        /// connection is made.
        /// </summary>
        private bool WriteMaterialOnDatabase(Material material, string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                _ = MessageBox.Show("Invalid connection string to Edgecam database. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            bool result = true;
            string materialId = string.Empty;
            // One connection is opened and shared by every command below; the finally block closes
            // and disposes it on every path.
            SqlConnection oConn = new SqlConnection(connectionString);
            SqlCommand oCmd = null;
            try
            {
                oConn.Open();
                /******** INSERT MATERIAL ********/
                string commandText = "SELECT MAT_MATERIAL_ID FROM TS_MATERIAL WHERE MAT_MATERIAL_DESCRIPTION=@MAT_MATERIAL_DESCRIPTION";
                // The material is looked up by exact description. A null description is sent as an
                // empty string, here and in every later command.
                oCmd = new SqlCommand(commandText, oConn);
                _ = oCmd.Parameters.AddWithValue("@MAT_MATERIAL_DESCRIPTION", material.Description ?? string.Empty);
                object tmpResult = oCmd.ExecuteScalar();
                if (tmpResult != null)
                {
                    materialId = tmpResult.ToString();
                }
                // No matching row means insert. Otherwise the matched row is updated by its id
                // with the same description, so a description already present does not gain a
                // second row.
                if (string.IsNullOrEmpty(materialId))
                {
                    commandText = "INSERT INTO TS_MATERIAL (MAT_MATERIAL_DESCRIPTION) VALUES (@MAT_MATERIAL_DESCRIPTION)";
                }
                else
                {
                    commandText = "UPDATE TS_MATERIAL SET MAT_MATERIAL_DESCRIPTION=@MAT_MATERIAL_DESCRIPTION WHERE MAT_MATERIAL_ID=" + materialId;
                }
                oCmd = new SqlCommand(commandText, oConn);
                _ = oCmd.Parameters.AddWithValue("@MAT_MATERIAL_DESCRIPTION", material.Description ?? string.Empty);
                // The connection opened above is normally still open; this reopens it only if it
                // has been closed since.
                if (oCmd.Connection.State == System.Data.ConnectionState.Closed)
                {
                    oCmd.Connection.Open();
                }
                oCmd.ExecuteNonQuery();

                /******** INSERT STANDARD MATERIAL *********/
                string partialCommandText = "SELECT MSTD_MATERIAL_STD_ID FROM TS_MATERIAL_STD WHERE MSTD_MATERIAL_DESC=@MSTD_MATERIAL_DESC AND MSTD_STANDARD_TYPE_ID=";
                // Each standard code follows one pattern, with its own type id appended to this
                // query: AFNOR 7, BS 1, DIN 6, JIS 10, SS 3, UNI 8. An empty or null code is
                // skipped, so it never clears a value already stored.
                if (!string.IsNullOrEmpty(material.AFNOR))
                {
                    commandText = partialCommandText + "7";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    // materialId is reused to hold the standard row's id. It is reset first so the
                    // material id from the earlier query cannot carry over into this lookup.
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 7, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    // The same three parameters are bound whichever statement was chosen, so one
                    // parameter set serves both the insert and the update.
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.AFNOR);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
                // BS uses standard type id 1 and is matched on the same description as the
                // material row.
                if (!string.IsNullOrEmpty(material.BS))
                {
                    commandText = partialCommandText + "1";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 1, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.BS);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
                // DIN uses standard type id 6 and follows the same lookup, insert-or-update steps
                // as AFNOR.
                if (!string.IsNullOrEmpty(material.DIN))
                {
                    commandText = partialCommandText + "6";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 6, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.DIN);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
                // JIS uses standard type id 10. Its lookup again filters on both the description
                // and the type id, so each standard keeps its own row.
                if (!string.IsNullOrEmpty(material.JIS))
                {
                    commandText = partialCommandText + "10";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 10, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.JIS);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
                // SS uses standard type id 3 and follows the same pattern.
                if (!string.IsNullOrEmpty(material.SS))
                {
                    commandText = partialCommandText + "3";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 3, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.SS);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
                // UNI uses standard type id 8 and is the last code written for this material.
                if (!string.IsNullOrEmpty(material.UNI))
                {
                    commandText = partialCommandText + "8";
                    oCmd = new SqlCommand(commandText, oConn);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    materialId = string.Empty;
                    tmpResult = oCmd.ExecuteScalar();
                    if (tmpResult != null)
                    {
                        materialId = tmpResult.ToString();
                    }
                    if (string.IsNullOrEmpty(materialId))
                    {
                        commandText = "INSERT INTO TS_MATERIAL_STD (MSTD_MATERIAL_DESC, MSTD_STANDARD_TYPE_ID, MSTD_VALUE) VALUES (@MSTD_MATERIAL_DESC, 8, @MSTD_VALUE)";
                    }
                    else
                    {
                        commandText = "UPDATE TS_MATERIAL_STD SET MSTD_VALUE=@MSTD_VALUE WHERE MSTD_MATERIAL_STD_ID=@MSTD_MATERIAL_STD_ID";
                    }
                    oCmd = new SqlCommand(commandText, oConn);
                    oCmd.Parameters.Clear();
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_DESC", material.Description ?? string.Empty);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_VALUE", material.UNI);
                    _ = oCmd.Parameters.AddWithValue("@MSTD_MATERIAL_STD_ID", materialId);
                    _ = oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();
                }
            }
            catch (Exception ex)
            {
                // Statements that ran before the failure are not rolled back. For example, the
                // material row may exist without all of its standard codes.
                result = false;
                string commandText = string.Empty;
                // For the log, the last command's text is rebuilt with each parameter name
                // replaced by its value. For example, "...DESCRIPTION=@MAT_MATERIAL_DESCRIPTION"
                // with value Steel is logged as "...DESCRIPTION=Steel".
                if (oCmd != null)
                {
                    commandText = oCmd.CommandText;
                    foreach (SqlParameter sqlParam in oCmd.Parameters)
                    {
                        commandText = commandText.Replace(sqlParam.ParameterName, sqlParam.Value.ToString());
                    }
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "EdgecamManager", "WriteMaterialOnDatabase", ex.Message + "<BR>" + commandText));
                _ = MessageBox.Show("Error during database operation. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Only the last command created is disposed here. The connection is closed if it
                // is still open and then disposed.
                oCmd?.Dispose();
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                oConn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Empties three tool tables after a Yes/No confirmation. An empty connection string
        /// returns silently, because BuildConnectionStringFromRegistry has already shown its own
        /// message.
        /// </summary>
        private void DeleteToolsFromDatabase(string databaseConnectionString)
        {
            // MessageBoxDefaultButton.Button2 makes No the default button, so pressing Enter
            // cancels the deletion.
            if (string.IsNullOrEmpty(databaseConnectionString) || MessageBox.Show("All Edgecam Tools in the current database will be erased. Are you sure to continue?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }
            SqlCommand oCmd = null;
            SqlConnection oConn = null;
            try
            {
                oConn = new SqlConnection(databaseConnectionString);
                // Tables are cleared in the order TS_MOUNTING, TS_TOOL, TS_TOOL_CUT_DATA. Each
                // statement runs on its own with no surrounding transaction, so a failure partway
                // leaves the earlier tables already empty.
                oCmd = new SqlCommand("DELETE FROM TS_MOUNTING", oConn);
                // Each statement opens and closes the shared connection itself; the finally block
                // disposes it on either path.
                oCmd.Connection.Open();
                _ = oCmd.ExecuteNonQuery();
                oCmd.Connection.Close();
                oCmd = new SqlCommand("DELETE FROM TS_TOOL", oConn);
                oCmd.Connection.Open();
                _ = oCmd.ExecuteNonQuery();
                oCmd.Connection.Close();
                oCmd = new SqlCommand("DELETE FROM TS_TOOL_CUT_DATA", oConn);
                oCmd.Connection.Open();
                _ = oCmd.ExecuteNonQuery();
                oCmd.Connection.Close();
                // These success steps are reached only after all three deletes have run.
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Delete tools operation completed"));
                _ = MessageBox.Show("Operation completed", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
            catch (Exception ex)
            {
                // oCmd still refers to the statement that was executing, so the logged text names
                // the table being cleared when the error happened. These deletes carry no
                // parameters, so the substitution loop changes nothing.
                string commandText = oCmd.CommandText;
                foreach (SqlParameter sqlParam in oCmd.Parameters)
                {
                    commandText = commandText.Replace(sqlParam.ParameterName, sqlParam.Value.ToString());
                }
                Log.LogExceptions.Add(new AppException(DateTime.Now, "EdgecamManager", "DeleteToolsFromDatabase", ex.Message + "<BR>" + commandText));
                _ = MessageBox.Show("Error deleting data. Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // The connection is disposed whether the deletes succeeded or failed.
                oConn?.Dispose();
            }
        }
    }
}
