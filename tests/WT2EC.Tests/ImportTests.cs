/*
 * Runs imports against the tool store database and checks the rows they leave: single tools and
 * the whole export through Run, the column mapping of each tool family, and Endmill and Groove
 * built straight from hand-made ToolAssembly XML inside AnswerBoxes. Many tests change the library
 * first with EditLibrary, ToolAssembly and Field, then read rows back with AssertRow, which
 * compares numbers within 1e-4 and booleans after conversion. Each host deletes and reinstalls the
 * user folder, so a test starts from the installed library and never from a previous test's rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WT2EC.Tools.Mill;
using WT2EC.Tools.Turn;
using Xunit;
using static WT2EC.Tests.ToolStoreHost;

namespace WT2EC.Tests
{
    /// <summary>
    /// One tool, the whole export, every tool family, and the rules they rest on.
    /// </summary>
    public class ImportTests
    {
        [Fact]
        public void ImportOneTool_WritesToolMountingCutDataAndMacroFile()
        {
            ToolStoreHost host = new ToolStoreHost();
            // A tool ID limits the import to that one assembly.
            host.Run(SelectedAction.ImportTool, "1001");

            Assert.Empty(host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_DESCRIPTION", "Endmill D10", "TL_COMMENT", "1001 _ Endmill D10", "TL_CATEGORY_ID", 0, "TL_UNITS_ID", 1,
                "TL_TOOL_TYPE_MILL_ID", 0, "TL_DIAMETER", 10.0, "TL_FLUTE_LENGTH", 22.0, "TL_TEETH", 4, "TL_CENTRE_CUTTING", true, "TL_THROUGH_COOLANT", true, "TL_NO_CUT", false,
                "TL_SHANK_LENGTH", 50.0, "TL_SHANK_WIDTH", 10.0, "TL_SHANK_VISIBILITY", true, "TL_HAND_OF_THREAD_ID", 0);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_ID_CODE", "1001", "MNT_COOLANT", 1, "MNT_Z_OFFSET", 50.0, "MNT_GAUGE_Z", 5.0, "MNT_TOOL_GRAPHIC_FILE", null);
            var cutData = host.Rows("SELECT * FROM TS_TOOL_CUT_DATA ORDER BY TCD_TOOL_CUT_DATA_ID");
            Assert.Equal(2, cutData.Count);
            AssertRow(cutData[0], "TCD_TOOL_DESC", "1001", "TCD_MATERIAL_DESC", "Steel C45", "TCD_APPLICATION_TYPE_ID", 3, "TCD_SPEED", 3000.0, "TCD_FEEDRATE", 0.05, "TCD_PLUNGE_FEED", 300.0, "TCD_DEPTH", 5.0);
            AssertRow(cutData[1], "TCD_TOOL_DESC", "1001", "TCD_MATERIAL_DESC", "Aluminium AlMg3", "TCD_SPEED", 8000.0, "TCD_FEEDRATE", 0.08, "TCD_PLUNGE_FEED", 800.0, "TCD_DEPTH", 6.0);
            // For a single tool, the macro file gets the tool type code and tool number as script
            // variables, with CRLF line ends.
            Assert.Equal("var ToolType = 201;\r\nvar ToolNr = \"1\";\r\n", File.ReadAllText(host.MacroFile));
        }

        [Fact]
        public void ImportFromExportApplication_WritesEveryAssemblyAndMaterial_AndAgainAddsNoRow()
        {
            ToolStoreHost host = new ToolStoreHost();
            // The second pass checks that re-importing updates existing rows: every count must
            // stay the same.
            for (int run = 0; run < 2; run++)
            {
                // No tool ID means the whole export is imported.
                host.Run(SelectedAction.ImportTool);

                Assert.Empty(Log.LogExceptions);
                Assert.Equal(29, host.Count("TS_TOOL"));
                Assert.Equal(29, host.Count("TS_MOUNTING"));
                // Each tool row must carry at least one family type ID; a row with all four null
                // fails the test.
                Assert.Empty(host.Rows("SELECT * FROM TS_TOOL WHERE COALESCE(TL_TOOL_TYPE_MILL_ID, TL_TOOL_TYPE_HOLE_ID, TL_TOOL_TYPE_TURN_ID, TL_TOOL_TYPE_PROBE_ID) IS NULL"));
                Assert.Equal(11, host.Count("TS_TOOL_CUT_DATA"));
                Assert.Equal(2, host.Count("TS_MATERIAL"));
                Assert.Equal(9, host.Count("TS_MATERIAL_STD"));
                // The whole export leaves the macro file empty, unlike a single tool import.
                Assert.Equal(0, new FileInfo(host.MacroFile).Length);
            }
            // One completion box is shown for each full run.
            Assert.Equal(new[] { "Operation completed", "Operation completed" }, host.Boxes);
        }

        [Fact]
        public void MillFamily_BarrelWritesItsProfile()
        {
            // Worked numbers: with profile radius 50, sqrt(50² - 10²) ≈ 48.99 gives a diameter of
            // (-40 + 48.99) * 2 ≈ 17.98, and sqrt(50² - 20²) ≈ 45.83 gives a small diameter of
            // about 11.65.
            ToolStoreHost host = new ToolStoreHost();
            host.Run(SelectedAction.ImportTool, "1027");

            // Profile arc centre at 20 / 2 - 50 = -40; half chords at 10 and 30 - 10 = 20 from it.
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_TYPE_MILL_ID", 11, "TL_DIAMETER", (-40 + Math.Sqrt(2400)) * 2, "TL_SMALL_DIAMETER", (-40 + Math.Sqrt(2100)) * 2,
                "TL_CORNER_RADIUS", 2.0, "TL_FLUTE_LENGTH", 30.0, "TL_PROFILE_RADIUS", 50.0, "TL_SHANK_LENGTH", 60.0, "TL_SHANK_WIDTH", 10.0, "TL_TEETH", 0);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_Z_OFFSET", 60.0);
        }

        [Fact]
        public void MillFamily_TaperWritesItsIncludedAngle_AndAThreadmillWithoutPitchIsWritten()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.EditLibrary(library =>
            {
                // Adds a SumArcInfluence field to the taper; the expected included angle still
                // comes from the two diameters alone.
                ToolAssembly(library, "1005").Add(Fields("SumArcInfluence", "12.5"));
                // Empties PartCut on the threadmill, so it has no pitch; the import must still
                // write the row, with thread 0 and no thread teeth, and log no exception.
                ToolAssembly(library, "1022").Element("PartCut").RemoveNodes();
            });
            host.Run(SelectedAction.ImportTool, "1005");
            host.Run(SelectedAction.ImportTool, "1022");

            Assert.Empty(Log.LogExceptions);
            // Diameters 10 and 6 over a flute length of 20: twice atan(2 / 20).
            AssertRow(host.Row("SELECT * FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION='Taper D6-D10'"), "TL_TOOL_TYPE_MILL_ID", 4, "TL_DIAMETER", 10.0, "TL_SMALL_DIAMETER", 6.0,
                "TL_INCLUDED_ANGLE", 2 * Math.Atan(0.1) * 180 / Math.PI, "TL_SHANK_LENGTH", 50.0);
            AssertRow(host.Row("SELECT * FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION='Threadmill M10x1.5'"), "TL_TOOL_TYPE_MILL_ID", 8, "TL_THREAD", 0.0, "TL_NUMBER_OF_THREAD_TEETH", 0);
        }

        [Fact]
        public void HoleFamily_TapWritesThreadAndCutData()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.EditLibrary(library => Field(ToolAssembly(library, "1003"), "SumArcInfluence").Value = "0.5");
            host.Run(SelectedAction.ImportTool, "1003");

            Assert.Empty(Log.LogExceptions);

            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_DESCRIPTION", "Tap M8{42}1.25", "TL_CATEGORY_ID", 2, "TL_TOOL_TYPE_HOLE_ID", 2, "TL_DIAMETER", 8.0, "TL_THREAD", 1.25,
                "TL_TIP_ANGLE", 120.0, "TL_THREAD_STORED_ID", 1, "TL_FLUTE_LENGTH", 20.0, "TL_TEETH", 3, "TL_SHANK_LENGTH", 70.0, "TL_SHANK_WIDTH", 6.0, "TL_SHANK_VISIBILITY", true);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_COOLANT", 1, "MNT_Z_OFFSET", 70.0);
            // Checks the hole-specific cut data columns: application type 7 and both hole IDs 0.
            AssertRow(host.Row("SELECT * FROM TS_TOOL_CUT_DATA"), "TCD_APPLICATION_TYPE_ID", 7, "TCD_SPEED", 400.0, "TCD_SPEED_RPM_ID", 0, "TCD_PLUNGE_HOLE_ID", 0);
        }

        [Fact]
        public void TurnFamily_BoreWritesInsertAndMounting()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.Run(SelectedAction.ImportTool, "1007");

            // Checks the insert geometry, the hand of tool and the three shank sizes written for a
            // bore.
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_CATEGORY_ID", 1, "TL_TOOL_TYPE_TURN_ID", 1, "TL_INSERT_SIZE", 6.0, "TL_ANGLE", 95.0, "TL_INCLUDED_ANGLE", 80.0,
                "TL_ANGLE_STORED_ID", 1, "TL_RAKE_ANGLE", 0.0, "TL_INCLINATION_ANGLE", -10.0, "TL_HAND_OF_TOOL_ID", 1, "TL_CORNER_RADIUS", 0.4, "TL_INSERT_THICKNESS", 2.38,
                "TL_SHANK_LENGTH", 120.0, "TL_SHANK_WIDTH", 16.0, "TL_SHANK_DEPTH", 16.0, "TL_SHANK_VISIBILITY", true);
            // The mounting offset equals the 120 shank length; the gauge point and offset origin
            // are checked as codes.
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_GAUGE_X", 8.0, "MNT_LOADING_ANGLE", 0.0, "MNT_Z_OFFSET", 120.0, "MNT_REVERSE", false,
                "MNT_GAUGE_POINT_ID", 2, "MNT_HOLDER_OFFSET_ORIGIN", 1);
        }

        [Fact]
        public void ProbeFamily_WritesBallAndHolder()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.Run(SelectedAction.ImportTool, "1023");

            // Ball 6 on a neck of 4: the shank ends at the ball's centre, 50 - 3.
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_CATEGORY_ID", 3, "TL_TOOL_TYPE_PROBE_ID", 0, "TL_NO_CUT", true, "TL_DIAMETER", 6.0, "TL_SHANK_LENGTH", 47.0, "TL_SHANK_WIDTH", 4.0);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_Z_OFFSET", 50.0, "MNT_GAUGE_Z", 1.0, "MNT_GAUGE_POINT_ID", 1);
            // A probe writes no cut data rows.
            Assert.Empty(host.Rows("SELECT * FROM TS_TOOL_CUT_DATA"));
        }

        /// <summary>
        /// Each row gives a coolant type and a sense code and the mounting coolant and hand of
        /// thread they must map to.
        /// </summary>
        [Theory]
        [InlineData("1", "1", 3, 2)]
        [InlineData("3", "3", 2, 1)]
        [InlineData("8", "2", 1, 0)]
        [InlineData("10", "4", 0, 0)]
        public void CuttingTool_MapsCoolantAndSenseCodes(string coolantType, string sense, int mountingCoolant, int handOfThread)
        {
            ToolStoreHost host = new ToolStoreHost();
            // Building the Endmill writes its rows, so the construction runs inside AnswerBoxes to
            // record any message boxes.
            host.AnswerBoxes(() => new Endmill(host.UserDir, new XElement("ToolAssembly", Fields("ID", "2001", "Description", "E1", "CoolantType", coolantType, "Sense", sense), new XElement("PartNG")), host.ConnectionString));

            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_COOLANT", mountingCoolant);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_HAND_OF_THREAD_ID", handOfThread);
        }

        [Fact]
        public void CuttingTool_CutDataLevelsCarryOverFieldsTakeTheDeeperCutAndUpdateOnASecondImport()
        {
            ToolStoreHost host = new ToolStoreHost();
            // A local function, so each import gets a tree of its own built from the same fields.
            XElement Assembly() => new XElement("ToolAssembly", Fields("ID", "2002", "Description", "E2", "Unit", "Metric"), new XElement("PartNG"),
                new XElement("CutDataSet",
                    new XElement("CutData", Fields("S", "1000", "F", "100", "fz", "0.1", "ap", "2", "ae", "3")),
                    new XElement("CutData", Fields("MatDesc", "[Steel C45]", "ap", "4"))));
            host.AnswerBoxes(() => new Endmill(host.UserDir, Assembly(), host.ConnectionString));
            // The second import of ID 2002 must update rows: one tool and two cut data rows
            // remain.
            host.AnswerBoxes(() => new Endmill(host.UserDir, Assembly(), host.ConnectionString));

            Assert.Empty(host.Boxes);
            Assert.Equal(1, host.Count("TS_TOOL"));
            var rows = host.Rows("SELECT * FROM TS_TOOL_CUT_DATA ORDER BY TCD_TOOL_CUT_DATA_ID");
            Assert.Equal(2, rows.Count);
            // A level without MatDesc is stored with an empty description, so the second import finds it.
            AssertRow(rows[0], "TCD_MATERIAL_DESC", "", "TCD_DEPTH", 3.0, "TCD_SPEED", 1000.0, "TCD_FEEDRATE", 0.1, "TCD_PLUNGE_FEED", 100.0);
            // The second level keeps speed, feeds and ae from the first: depth is max(4, 3).
            AssertRow(rows[1], "TCD_MATERIAL_DESC", "Steel C45", "TCD_DEPTH", 4.0, "TCD_SPEED", 1000.0, "TCD_FEEDRATE", 0.1, "TCD_PLUNGE_FEED", 100.0);
        }

        /// <summary>
        /// Inputs are orientation angle, quadrant, sense, Z angle and the two arc values; outputs
        /// are loading angle, reverse flag, style and gauge point.
        /// </summary>
        [Theory]
        [InlineData("90", "1", "2", "0", "5", "0", -90.0, true, 2, 2)]
        [InlineData("270", "4", "3", "0", "5", "3", 90.0, true, 3, 2)]
        [InlineData("0", "1", "2", "180", "0", "0", 180.0, false, 3, 2)]
        [InlineData("0", "3", "3", "0", "0", "0", 0.0, true, 3, 2)]
        [InlineData("45", "9", "1", "180", "0", "0", 45.0, true, 3, 0)]
        public void TurnTool_OrientationQuadrantAndSide(string orientationAngle, string quadrant, string sense, string angleZ, string freeArc, string mainArc,
            double loadingAngle, bool reverse, int style, int gaugePoint)
        {
            ToolStoreHost host = new ToolStoreHost();
            // A groove with cut length 10 and width 3; only the orientation fields change from row
            // to row.
            host.AnswerBoxes(() => new Groove(host.UserDir, new XElement("ToolAssembly",
                Fields("ID", "2003", "Description", "G1", "sumarcinflY", orientationAngle, "Orientation", quadrant, "Sense", sense, "sumarcinflZ", angleZ),
                new XElement("PartCut", Fields("CLength", "10", "CWidth", "3")), new XElement("PartNG", Fields("CFreeArc", freeArc, "CMainArc", mainArc))), host.ConnectionString));

            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_LOADING_ANGLE", loadingAngle, "MNT_REVERSE", reverse, "MNT_GAUGE_POINT_ID", gaugePoint);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_STYLE_ID", style);
        }

        [Fact]
        public void Materials_StripBracketsAndASecondImportUpdatesTheCodes()
        {
            ToolStoreHost host = new ToolStoreHost();
            host.Run(SelectedAction.ImportTool, "1001");
            // Wraps the first material's SS value in brackets, so the second import must strip
            // them and update the stored code.
            host.EditLibrary(library => Field(library.Element("Materials").Elements().First(), "SS").Value = "[1673]");
            host.Run(SelectedAction.ImportTool, "1001");

            Assert.Equal(new[] { "Aluminium AlMg3", "Steel C45" }, host.Rows("SELECT * FROM TS_MATERIAL ORDER BY 1 DESC").Select(row => row["MAT_MATERIAL_DESCRIPTION"]));
            var steel = host.Rows("SELECT * FROM TS_MATERIAL_STD WHERE MSTD_MATERIAL_DESC='Steel C45' ORDER BY MSTD_STANDARD_TYPE_ID")
                .Select(row => Convert.ToInt32(row["MSTD_STANDARD_TYPE_ID"]) + "=" + row["MSTD_VALUE"]);
            // The pairs are standard type = value; 3=1673 is the updated code, and the unchanged
            // count of 9 shows it was updated, not added.
            Assert.Equal(new[] { "1=080M46", "3=1673", "6=1.0503", "7=XC45", "8=C45", "10=S45C" }, steel);
            Assert.Equal(9, host.Count("TS_MATERIAL_STD"));

            // An underscore in a description is a character of its own, not a wildcard.
            host.EditLibrary(library =>
            {
                library.Element("Materials").Add(new XElement("Material", Fields("Description", "Steel_C45", "DIN", "1.1191")));
                // The new level uses the underscore material, so the import must look it up apart
                // from Steel C45.
                ToolAssembly(library, "1001").Element("CutDataSet").Add(new XElement("CutData", Fields("MatDesc", "Steel_C45", "S", "2000")));
            });
            host.Run(SelectedAction.ImportTool, "1001");

            Assert.Equal(new[] { "Steel_C45", "Aluminium AlMg3", "Steel C45" }, host.Rows("SELECT * FROM TS_MATERIAL ORDER BY 1 DESC").Select(row => row["MAT_MATERIAL_DESCRIPTION"]));
            // Steel C45 keeps 1.0503, so the lookup for Steel_C45 did not match it through the
            // underscore.
            Assert.Equal(new[] { "Steel C45=1.0503", "Steel_C45=1.1191" }, host.Rows("SELECT * FROM TS_MATERIAL_STD WHERE MSTD_STANDARD_TYPE_ID=6 AND MSTD_MATERIAL_DESC LIKE 'Steel%' ORDER BY 1")
                .Select(row => row["MSTD_MATERIAL_DESC"] + "=" + row["MSTD_VALUE"]));
            // The new level's row comes last, after the two rows of the first import.
            Assert.Equal(new[] { "Steel C45", "Aluminium AlMg3", "Steel_C45" }, host.Rows("SELECT * FROM TS_TOOL_CUT_DATA ORDER BY 1").Select(row => row["TCD_MATERIAL_DESC"]));
        }

        [Fact]
        public void UnknownToolTypeCode_ShowsInvalidToolTypeAndStops()
        {
            ToolStoreHost host = new ToolStoreHost();
            // 221 is not among the known tool type codes.
            host.EditLibrary(library => Field(ToolAssembly(library, "1001"), "ToolTypeID").Value = "221");
            host.Run(SelectedAction.ImportTool, "1001");

            Assert.Equal(new[] { "Invalid tool type code 221. Make sure it exists in WT-Edgecam-Interface-ToolTypes xml file." }, host.Boxes);
            Assert.Equal(0, host.Count("TS_TOOL"));
            // No materials are written either, so the type check stops the import before materials
            // are stored.
            Assert.Equal(0, host.Count("TS_MATERIAL"));
        }
    }
}
