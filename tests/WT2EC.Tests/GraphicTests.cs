/*
 * Checks how a tool import turns model files into tool store graphics: a binary STL in the
 * library's Models folder is transformed and written under HolderGraphics with the mounting row
 * naming it, while a DXF outline is split into a tooling CSV and a holder CSV. Each test builds a
 * fresh ToolStoreHost, may plant a one-facet STL or change the library or registry, imports one
 * tool ID and then reads back files and rows. WriteFacet and ReadFacet share the binary STL
 * layout, so the transformed coordinates can be compared number by number.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using static WT2EC.Tests.ToolStoreHost;

namespace WT2EC.Tests
{
    /// <summary>
    /// STL models moved into the tool store, DXF outlines through the converter.
    /// </summary>
    public class GraphicTests
    {
        /// <summary>A binary STL of one facet: normal (1, 0, 0), vertices (1, 2, 3), (4, 5, 6), (7, 8, 9).</summary>
        private static void WriteFacet(string path)
        {
            // Binary STL layout: an 80-byte header, a uint32 facet count, then for each facet
            // twelve floats (normal first, then three vertices) and a 2-byte attribute count;
            // BinaryWriter writes little-endian, as STL expects.
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[80]);
                writer.Write(1u);
                foreach (float value in new float[] { 1, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 })
                    writer.Write(value);
                writer.Write((ushort)0);
            }
        }

        /// <summary>
        /// Skips the header, fails the test unless the file holds exactly one facet, and returns
        /// its twelve floats in written order.
        /// </summary>
        private static float[] ReadFacet(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.ReadBytes(80);
                Assert.Equal(1u, reader.ReadUInt32());
                // ToArray runs the lazy Select while the reader is still open inside the using
                // block.
                return Enumerable.Range(0, 12).Select(i => reader.ReadSingle()).ToArray();
            }
        }

        /// <summary>
        /// Compares to three decimal places, which absorbs float error from the sine and cosine of
        /// the turn.
        /// </summary>
        private static void AssertFacet(float[] expected, float[] actual)
        {
            for (int i = 0; i < 12; i++)
                Assert.Equal(expected[i], actual[i], 3);
        }

        [Fact]
        public void ImportWithStlAndDxfModels_WritesGraphicsAndTheirNames()
        {
            ToolStoreHost host = new ToolStoreHost();
            // 1013 brings an STL and 1002 brings a DXF, both imported into the same store.
            host.Run(SelectedAction.ImportTool, "1013");
            host.Run(SelectedAction.ImportTool, "1002");

            // No message box means neither import reported an error.
            Assert.Empty(host.Boxes);
            Assert.True(File.Exists(Path.Combine(host.ToolStoreDir, "HolderGraphics", "Mill", "1013.stl")));
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING WHERE MNT_ID_CODE='1013'"), "MNT_TOOL_GRAPHIC_FILE", "1013.stl");
            // The outline 0,0 5,0 6,-1 6,-25 6,-80 0,-80 parts at the cutter length 25.
            Assert.Equal(new[] { "0,0", "5,0", "6,-1", "6,-25" }, File.ReadAllLines(Path.Combine(host.ToolStoreDir, "ToolingGraphics", "Mill", "1002.csv")));
            // The holder file starts at the split point 6,-25, so the two files share that point.
            Assert.Equal(new[] { "6,-25", "6,-80", "0,-80" }, File.ReadAllLines(Path.Combine(host.ToolStoreDir, "HolderGraphics", "Mill", "1002.csv")));
            // With a graphic written, the shank is hidden; the test without a store folder expects
            // it visible.
            AssertRow(host.Row("SELECT * FROM TS_TOOL WHERE TL_TOOL_DESCRIPTION='Bullnose D12 R1'"), "TL_TOOL_GRAPHIC_FILE", "1002.csv", "TL_SHANK_VISIBILITY", false);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING WHERE MNT_ID_CODE='1002'"), "MNT_TOOL_GRAPHIC_FILE", "1002.csv");
        }

        [Fact]
        public void HoleStl_IsShiftedByTheShankThenTurnedByMinusItsAngle()
        {
            ToolStoreHost host = new ToolStoreHost();
            // The model is found by tool ID in the library's Models folder.
            WriteFacet(Path.Combine(host.WinToolDir, "Models", "1004.stl"));
            host.Run(SelectedAction.ImportTool, "1004");

            // Angle 90, shank 100, tracking X 0 and Z 2: shift x by sin(90)*100 = 100 and z by
            // 2 - cos(90)*100 = 2, then turn by -90 in the X/Z plane: (x, y, z) -> (z, y, -x).
            AssertFacet(new float[] { 0, 0, -1, 5, 2, -101, 8, 5, -104, 11, 8, -107 }, ReadFacet(Path.Combine(host.ToolStoreDir, "HolderGraphics", "Hole", "1004.stl")));
            // An STL names only the mounting, so the tool row has no graphic file.
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_SHANK_VISIBILITY", false, "TL_TOOL_GRAPHIC_FILE", null);
        }

        [Fact]
        public void TurnStl_IsMirroredThenTurnedPastItsOrientation()
        {
            ToolStoreHost host = new ToolStoreHost();
            WriteFacet(Path.Combine(host.WinToolDir, "Models", "1006.stl"));
            // Sets the orientation angle of assembly 1006 to 90 before importing it.
            host.EditLibrary(library => Field(ToolAssembly(library, "1006"), "sumarcinflY").Value = "90");
            host.Run(SelectedAction.ImportTool, "1006");

            // Y and Z negated, then turned by 90 + 180: (x, y, z) -> (-z, -y, -x).
            AssertFacet(new float[] { 0, 0, -1, -3, -2, -1, -6, -5, -4, -9, -8, -7 }, ReadFacet(Path.Combine(host.ToolStoreDir, "HolderGraphics", "Turn", "1006.stl")));
            // Tracking point X 10, Z 20 turned by -90: Z offset 10, X offset -20.
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_TOOL_GRAPHIC_FILE", "1006.stl", "MNT_Z_OFFSET", 10.0, "MNT_X_OFFSET", -20.0, "MNT_LOADING_ANGLE", 90.0);
        }

        [Fact]
        public void StlAndDxf_TheStlIsTaken()
        {
            ToolStoreHost host = new ToolStoreHost();
            // Tool 1013 now has both a DXF and an STL under its ID.
            File.Copy(Path.Combine(host.WinToolDir, "Models", "1002.dxf"), Path.Combine(host.WinToolDir, "Models", "1013.dxf"));
            host.Run(SelectedAction.ImportTool, "1013");

            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_TOOL_GRAPHIC_FILE", "1013.stl");
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_GRAPHIC_FILE", null);
            // No CSV is written, so the DXF is ignored entirely, not just left unnamed.
            Assert.False(File.Exists(Path.Combine(host.ToolStoreDir, "ToolingGraphics", "Mill", "1013.csv")));
        }

        [Fact]
        public void NoToolStoreDirectory_GivesNoGraphicAndAVisibleShank()
        {
            ToolStoreHost host = new ToolStoreHost();
            // WithValue deletes the value for this run only and puts it back afterwards, even when
            // the run throws.
            WithValue(Registry.CurrentUser, LocationKey, "Tool Store Directory", null, () => host.Run(SelectedAction.ImportTool, "1002"));
            Assert.Equal(new[] { @"Invalid registry key HKEY_CURRENT_USER\Software\Hexagon\Edgecam\2023.1\Location, value Tool Store Directory. Contact the support to get help." }, host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_MOUNTING"), "MNT_TOOL_GRAPHIC_FILE", null);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_GRAPHIC_FILE", null, "TL_SHANK_VISIBILITY", true);

            // A value naming a folder that doesn't exist gives no box.
            host = new ToolStoreHost();
            Registry.CurrentUser.OpenSubKey(LocationKey, true).SetValue("Tool Store Directory", Path.Combine("<USER>", "Missing"));
            host.Run(SelectedAction.ImportTool, "1002");
            // A value that names a missing folder is not reported: the graphic is skipped quietly
            // and the shank stays visible.
            Assert.Empty(host.Boxes);
            AssertRow(host.Row("SELECT * FROM TS_TOOL"), "TL_TOOL_GRAPHIC_FILE", null, "TL_SHANK_VISIBILITY", true);
            // host.ToolStoreDir still points at the installed store, so the missing CSV shows that
            // nothing was written there either.
            Assert.False(File.Exists(Path.Combine(host.ToolStoreDir, "ToolingGraphics", "Mill", "1002.csv")));
        }
    }
}
