using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WT2EC.Tests
{
    /// <summary>
    /// One CAM workstation per test: the user folder installed anew by the stand-ins' setup (tool
    /// store, registry values, tool manager), and the program's static log emptied. Mono keeps
    /// the registry keys that a process has read, so a value written by another process (the tool
    /// manager's) reaches this one only once: every test uses the same folder, and so the same
    /// values.
    /// </summary>
    internal class ToolStoreHost
    {
        public const string Release = "2023.1";
        public const string LocationKey = @"Software\Hexagon\Edgecam\" + Release + @"\Location";
        public readonly string UserDir = Path.Combine(Path.GetTempPath(), "wt2ec-tests");
        /// <summary>The text of every message box shown, in order.</summary>
        public readonly List<string> Boxes = new List<string>();

        public ToolStoreHost()
        {
            if (Directory.Exists(UserDir))
                Directory.Delete(UserDir, true);
            CamSetup.Program.Install(UserDir, Release);
            Log.AppParams.Clear();
            Log.LogEvents.Clear();
            Log.LogExceptions.Clear();
            Log.WTInfo = default;
            Log.ECDatabase = default;
            EdgecamManager.EdgecamVersion = Release;
        }

        public string MacroFile => Path.Combine(UserDir, "cam", "PDI", "cat-run", "TmpFile.js");
        public string ReportFile => Path.Combine(UserDir, "cam", "PDI", "cat-run", "WT2EC-debug.htm");
        public string WinToolDir => Path.Combine(UserDir, "WinTool");
        public string ToolStoreDir => Path.Combine(UserDir, "ToolStore");
        public string ConnectionString => (string)Registry.CurrentUser.OpenSubKey(LocationKey).GetValue("Tool Store Server");

        /// <summary>
        /// Runs the action as Program does, manager then debug report, answering each message
        /// box with answer(text), OK when no answer is given.
        /// </summary>
        public void Run(SelectedAction action, string toolId = "", bool debugMode = false, string release = Release, Func<string, DialogResult> answer = null) =>
            AnswerBoxes(() =>
            {
                _ = new EdgecamManager(UserDir, release, action, toolId, debugMode);
                Log.WriteHTML(UserDir);
            }, answer);

        /// <summary>
        /// A WinForms timer started here ticks inside the modal loop of each box.
        /// </summary>
        public void AnswerBoxes(Action action, Func<string, DialogResult> answer = null)
        {
            HashSet<Form> answered = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        if (form.GetType().Name == "MessageBoxForm" && answered.Add(form))
                        {
                            string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                            Boxes.Add(text);
                            form.DialogResult = answer?.Invoke(text) ?? DialogResult.OK;
                        }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Changes the tool manager stand-in's library, from which it exports.</summary>
        public void EditLibrary(Action<XElement> edit)
        {
            string library = Path.Combine(WinToolDir, "ToolLibrary.xml");
            XDocument document = XDocument.Load(library);
            edit(document.Root);
            document.Save(library);
        }

        public static XElement ToolAssembly(XElement library, string id) =>
            library.Element("ToolAssemblies").Elements().Single(assembly => Field(assembly, "ID")?.Value == id);

        public static XAttribute Field(XElement parent, string name) =>
            parent.Elements("DataField").SingleOrDefault(field => field.Attribute("name").Value == name)?.Attribute("value");

        /// <summary>DataField elements from name, value pairs.</summary>
        public static XElement[] Fields(params string[] nameValues) =>
            Enumerable.Range(0, nameValues.Length / 2)
                .Select(i => new XElement("DataField", new XAttribute("name", nameValues[2 * i]), new XAttribute("value", nameValues[2 * i + 1])))
                .ToArray();

        /// <summary>Runs with the registry value set to value (none when null), then puts it back.</summary>
        public static void WithValue(RegistryKey root, string key, string name, object value, Action run)
        {
            object saved = root.OpenSubKey(key).GetValue(name);
            if (value == null)
                root.OpenSubKey(key, true).DeleteValue(name);
            else
                root.OpenSubKey(key, true).SetValue(name, value);
            try
            {
                run();
            }
            finally
            {
                root.OpenSubKey(key, true).SetValue(name, saved);
            }
        }

        /// <summary>The rows of a query on the tool store, each as column name to value.</summary>
        public List<Dictionary<string, object>> Rows(string sql)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(ToolStoreDir, "ToolStore.db3")))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
            }
            return rows;
        }

        public Dictionary<string, object> Row(string sql) => Rows(sql).Single();

        public long Count(string table) => (long)Row("SELECT COUNT(*) AS N FROM " + table)["N"];

        /// <summary>Checks the columns named in column, value pairs; numbers to four decimals.</summary>
        public static void AssertRow(Dictionary<string, object> row, params object[] nameValues)
        {
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                object expected = nameValues[i + 1];
                object actual = row[(string)nameValues[i]];
                if (expected is double || expected is int)
                    Xunit.Assert.True(actual != null && Math.Abs(Convert.ToDouble(expected) - Convert.ToDouble(actual)) < 1e-4, nameValues[i] + ": expected " + expected + ", got " + actual);
                else if (expected is bool)
                    Xunit.Assert.True(actual != null && (bool)expected == Convert.ToBoolean(actual), nameValues[i] + ": expected " + expected + ", got " + actual);
                else
                    Xunit.Assert.True(Equals(expected, actual), nameValues[i] + ": expected " + expected + ", got " + actual);
            }
        }
    }
}
