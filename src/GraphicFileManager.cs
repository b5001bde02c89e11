/*
 * Works out whether a tool has a graphic file in a folder named by a registry value and, if so,
 * converts it for the CAM side. An STL file is preferred: it is read as binary STL, each facet is
 * moved and rotated in the XZ plane, and the result is written to a holder folder under a
 * directory taken from a second registry value. When only a DXF file exists, an external converter
 * program is started to produce CSV files instead. RotXY is the shared rotation step. The four STL
 * methods differ in writing binary or ASCII STL, and in using the mill-style shift-then-rotate
 * transform or the turn-style flip-then-rotate transform. Progress and errors go to the static
 * lists in Log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using WT2EC.Tools;
using WT2EC.Tools.Hole;
using WT2EC.Tools.Mill;
using WT2EC.Tools.Turn;

namespace WT2EC {
    internal static class GraphicFileManager {
        /// <summary>
        /// Returns which graphic type was found and acted on for the tool: Stl, Dxf or None. The
        /// tool argument is always cast to BaseTool, and then to the concrete class that matches
        /// toolType, so a mismatched pair throws InvalidCastException, which is not caught here.
        /// STL wins when both extensions exist. None is returned for a missing registry value, a
        /// missing target directory, or no file named after the tool's WinToolID.
        /// </summary>
        public static GraphicFileType hasGraphicFile(string edgecamUserDir, ToolCategory toolType, object tool) {
            // macroDir is only used to locate the DXF converter program.
            var macroDir = Path.Combine(edgecamUserDir, Properties.Settings.Default.EdgeMacroDir);
            // With null passed as the default, Registry.GetValue yields null both when the key is
            // absent and when the value is absent. Either case is logged, shown to the user and
            // ends with None; the value is read a second time below for use.
            if (Registry.GetValue(string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtGraphicRegKey, null) == null) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", "Error reading registry key: " + string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName) + " " + Properties.Settings.Default.WtGraphicRegKey));
                MessageBox.Show("Invalid registry key " + string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName) + ", value " + Properties.Settings.Default.WtGraphicRegKey + ". Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return GraphicFileType.None;
            }
            var winToolGraphicDir = Path.Combine(Registry.GetValue(string.Format(Properties.Settings.Default.WtExchangeRegPath, Properties.Settings.Default.WtInterfaceAppName), Properties.Settings.Default.WtGraphicRegKey, null).ToString());
            // Records the folder for the HTML debug report; Log.WTInfo must already be assigned,
            // otherwise this throws NullReferenceException.
            Log.WTInfo.GraphicalElementsFolder = winToolGraphicDir;
            // The key path is built from the distributor setting and the running version, so a
            // different version reads a different key.
            if (Registry.GetValue(string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, EdgecamManager.EdgecamVersion), Properties.Settings.Default.EdgeDirRegKey, null) == null) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", "Error reading registry key: " + string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, EdgecamManager.EdgecamVersion) + " " + Properties.Settings.Default.EdgeDirRegKey));
                MessageBox.Show("Invalid registry key " + string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, EdgecamManager.EdgecamVersion) + ", value " + Properties.Settings.Default.EdgeDirRegKey + ". Contact the support to get help.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return GraphicFileType.None;
            }
            var edgecamGraphicDir = Registry.GetValue(string.Format(Properties.Settings.Default.EdgeDbRegPath, Properties.Settings.Default.EdgeDistributor, EdgecamManager.EdgecamVersion), Properties.Settings.Default.EdgeDirRegKey, null).ToString();
            // Both placeholders are replaced by the same user directory; for example
            // "<PUBLIC>\Data" with edgecamUserDir "C:\U" becomes "C:\U\Data".
            edgecamGraphicDir = edgecamGraphicDir.Replace("<USER>", edgecamUserDir);
            edgecamGraphicDir = edgecamGraphicDir.Replace("<PUBLIC>", edgecamUserDir);
            var baseTool = (BaseTool) tool;
            // If the target directory does not exist, nothing is converted and None is returned
            // without a log entry.
            if (Directory.Exists(edgecamGraphicDir)) {
                // Source names are the tool's WinToolID plus the extension, so the graphic folder
                // must hold files named exactly after that ID.
                if (File.Exists(Path.Combine(winToolGraphicDir, baseTool.WinToolID + ".dxf")) == false && File.Exists(Path.Combine(winToolGraphicDir, baseTool.WinToolID + ".stl")) == false) {
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, "No graphic file detected"));
                    return GraphicFileType.None;
                }
                if (File.Exists(Path.Combine(winToolGraphicDir, baseTool.WinToolID + ".stl"))) {
                    Log.LogEvents.Add(new AppEvent(DateTime.Now, "Stl graphic file detected: " + Path.Combine(winToolGraphicDir, baseTool.WinToolID + ".stl")));
                    // Only Hole, Mill and Turn have STL handling; for any other category, such as
                    // Probe, the switch writes nothing and Stl is still returned.
                    switch (toolType) {
                    case ToolCategory.Hole:
                        var holeTool = (HoleTool) tool;
                        // The model is shifted by x = sin(a)·ShankLength − TrackingPointDistanceX
                        // and z = TrackingPointDistanceZ − cos(a)·ShankLength, with a in degrees
                        // converted to radians, and is then rotated by −a. Example: a = 0,
                        // ShankLength 50, TrackingPointDistanceX 0, TrackingPointDistanceZ 10
                        // gives x = 0, z = −40 and no rotation, so the model only moves 40 down in
                        // Z.
                        MillRotateBinarySTL(Path.Combine(winToolGraphicDir, holeTool.WinToolID + ".stl"), Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeHoleHolderDir, holeTool.WinToolID + ".stl"), -holeTool.RotationAngle, System.Math.Sin(holeTool.RotationAngle * System.Math.PI / 180) * holeTool.ShankLength - holeTool.TrackingPointDistanceX, holeTool.TrackingPointDistanceZ - System.Math.Cos(holeTool.RotationAngle * System.Math.PI / 180) * holeTool.ShankLength);
                        break;
                    case ToolCategory.Mill:
                        var millTool = (MillTool) tool;
                        // Same transform as the hole case, using OrientationAngle as the angle.
                        MillRotateBinarySTL(Path.Combine(winToolGraphicDir, millTool.WinToolID + ".stl"), Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeMillHolderDir, millTool.WinToolID + ".stl"), -millTool.OrientationAngle, System.Math.Sin(millTool.OrientationAngle * System.Math.PI  / 180) * millTool.ShankLength - millTool.TrackingPointDistanceX, millTool.TrackingPointDistanceZ - System.Math.Cos(millTool.OrientationAngle * System.Math.PI / 180) * millTool.ShankLength);
                        break;
                    case ToolCategory.Turn:
                        var turnTool = (TurnTool) tool;
                        // Turn tools are not shifted. The angle passed is OrientationAngle + 180,
                        // so an orientation of 0 still turns the model half a revolution after the
                        // Y/Z flip done in TurnRotateBinarySTL.
                        TurnRotateBinarySTL(Path.Combine(winToolGraphicDir, turnTool.WinToolID + ".stl"), Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeTurnHolderDir, turnTool.WinToolID + ".stl"), turnTool.OrientationAngle + 180);
                        break;
                    }
                    return GraphicFileType.Stl;
                }
                // Reached only when the STL is absent, so the DXF is known to exist here.
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Dxf graphic file detected: " + Path.Combine(winToolGraphicDir, baseTool.WinToolID + ".dxf")));
                // The −1 stays, and is what gets logged, when toolType has no DXF case, such as
                // Turn; the converter is then not started.
                var returnCode = -1;
                switch (toolType) {
                case ToolCategory.Hole:
                    var holeTool = (HoleTool) tool;
                    // The converter gets five arguments: the quoted DXF source, the quoted tooling
                    // CSV target, the quoted holder CSV target, then the negated CutterLength and
                    // ShankLength as plain numbers. For example, CutterLength 30 and ShankLength
                    // 50 end the command line with "-30 -50".
                    returnCode = Program.RunApplication("\"" + Path.Combine(macroDir, Properties.Settings.Default.GraphicConverterApp) + "\"", "\"" + Path.Combine(winToolGraphicDir, holeTool.WinToolID + ".dxf") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeHoleToolingDir, holeTool.WinToolID + ".csv") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeHoleHolderDir, holeTool.WinToolID + ".csv") + "\" " + string.Format("{0} {1}", -holeTool.CutterLength, -holeTool.ShankLength), ProcessWindowStyle.Normal, null);
                    break;
                case ToolCategory.Mill:
                    var millTool = (MillTool) tool;
                    returnCode = Program.RunApplication("\"" + Path.Combine(macroDir, Properties.Settings.Default.GraphicConverterApp) + "\"", "\"" + Path.Combine(winToolGraphicDir, millTool.WinToolID + ".dxf") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeMillToolingDir, millTool.WinToolID + ".csv") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeMillHolderDir, millTool.WinToolID + ".csv") + "\" " + string.Format("{0} {1}", -millTool.CutterLength, -millTool.ShankLength), ProcessWindowStyle.Normal, null);
                    break;
                case ToolCategory.Probe:
                    var probeTool = (ProbeTool) tool;
                    // Probe passes ProbeDiameter where the other categories pass CutterLength,
                    // negated in the same way.
                    returnCode = Program.RunApplication("\"" + Path.Combine(macroDir, Properties.Settings.Default.GraphicConverterApp) + "\"", "\"" + Path.Combine(winToolGraphicDir, probeTool.WinToolID + ".dxf") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeProbeToolingDir, probeTool.WinToolID + ".csv") + "\" " + "\"" + Path.Combine(edgecamGraphicDir, Properties.Settings.Default.EdgeProbeHolderDir, probeTool.WinToolID + ".csv") + "\" " + string.Format("{0} {1}", -probeTool.ProbeDiameter, -probeTool.ShankLength), ProcessWindowStyle.Normal, null);
                    break;
                }
                // The exit code is only logged; Dxf is returned whatever the converter reported.
                Log.LogEvents.Add(new AppEvent(DateTime.Now, string.Format("{0} return code: {1}", Properties.Settings.Default.GraphicConverterApp, returnCode)));
                return GraphicFileType.Dxf;
            }
            return GraphicFileType.None;
        }

        /// <summary>
        /// Rotates the point (X, Y) counter-clockwise about the origin by Angle radians, in place
        /// through the ref parameters. The inputs are copied to dX and dY first because X is
        /// overwritten before Y is computed. Example: (1, 0) with Angle π/2 becomes (0, 1), up to
        /// rounding. Callers pass the first and third components of a vector, so this turns the XZ
        /// plane about the Y axis.
        /// </summary>
        private static void RotXY(ref double X, ref double Y, double Angle) {
            var sinA = System.Math.Sin(Angle);
            var cosA = System.Math.Cos(Angle);
            var dX = X;
            var dY = Y;
            X = 0 + dX * cosA - dY * sinA;
            Y = 0 + dX * sinA + dY * cosA;
        }

        /// <summary>
        /// Same shift and rotation as MillRotateBinarySTL, but writes ASCII STL: each binary facet
        /// becomes a facet normal line plus an outer loop with three vertex lines, all enclosed by
        /// solid and endsolid.
        /// </summary>
        private static void MillRotateBinarySTLToASCII(string source, string dest, double angle, double x, double z) {
            var stlData = new double[12];
            FileStream fsSource = null;
            StreamWriter swDest = null;
            try {
                // Open the Header and get the vertex count.
                angle = angle * System.Math.PI  / 180.0;
                fsSource = File.OpenRead(source);
                var brSource = new BinaryReader(fsSource);
                // The 80-byte header is skipped and not copied; only the facet count after it is
                // needed.
                brSource.ReadChars(80);
                var numberOfFacets = brSource.ReadUInt32();
                swDest = new StreamWriter(dest);
                swDest.WriteLine("solid");
                for (var i = 0; i < numberOfFacets; i++) {
                    for (var j = 0; j < 12; j++) {
                        stlData[j] = brSource.ReadSingle();
                    }
                    // Only the three vertices (indices 3 to 11) are shifted, by x in X and z in Z.
                    // The normal at indices 0 to 2 is a direction, so it is only rotated. The
                    // shift comes before the rotation, so the offset is rotated too.
                    for (var j = 3; j < 12; j += 3) {
                        stlData[j] += x;
                        stlData[j + 2] += z;
                    }
                    RotXY(ref stlData[0], ref stlData[2], angle);
                    RotXY(ref stlData[3], ref stlData[5], angle);
                    RotXY(ref stlData[6], ref stlData[8], angle);
                    RotXY(ref stlData[9], ref stlData[11], angle);
                    // The 2-byte attribute is read and dropped; it must still be consumed so that
                    // the next facet's 12 floats start at the right byte.
                    brSource.ReadUInt16();
                    // Numbers are formatted with en-US so the decimal separator is always a
                    // period, whatever the machine's culture.
                    swDest.WriteLine("facet normal {0} {1} {2}", stlData[0].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[1].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[2].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("outer loop");
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[3].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[4].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[5].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[6].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[7].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[8].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[9].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[10].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[11].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("endloop");
                    swDest.WriteLine("endfacet");
                }
                swDest.WriteLine("endsolid");
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Stl rotation completed"));
            } catch (Exception ex) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", ex.Message));
                MessageBox.Show("Error importing data in Edgecam. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (swDest != null) swDest.Close();
                if (fsSource != null) fsSource.Close();
            }
        }

        /// <summary>
        /// Reads a binary STL: an 80-byte header, a uint32 facet count, then 50-byte facets, each
        /// with 12 float32 values and a uint16 attribute. Each vertex is shifted by x in X and z in
        /// Z, and the normal and vertices are rotated by angle degrees in the XZ plane. The result
        /// is written in the same format to dest, replacing any existing file.
        /// </summary>
        private static void MillRotateBinarySTL(string source, string dest, double angle, double x, double z) {
            var stlData = new double[12];
            FileStream fsSource = null;
            FileStream fsDest = null;
            try {
                // Open the Header and get the vertex count.
                angle = angle * System.Math.PI / 180.0;
                fsSource = File.OpenRead(source);
                var brSource = new BinaryReader(fsSource);
                var header = brSource.ReadBytes(80);
                var facetsCount = brSource.ReadUInt32();
                fsDest = File.Create(dest);
                var bwDest = new BinaryWriter(fsDest);
                // Header and facet count are copied unchanged, so the output holds exactly as many
                // facets as the input.
                bwDest.Write(header);
                bwDest.Write(facetsCount);
                for (var i = 0; i < facetsCount; i++) {
                    for (var j = 0; j < 12; j++) {
                        stlData[j] = brSource.ReadSingle();
                    }
                    // The attribute is read right after the 12 floats to keep the reader aligned,
                    // and is written back unchanged at the end of the facet.
                    var attribute = brSource.ReadUInt16();
                    for (var j = 3; j < 12; j += 3) {
                        stlData[j] += x;
                        stlData[j + 2] += z;
                    }
                    RotXY(ref stlData[0], ref stlData[2], angle); // normale
                    RotXY(ref stlData[3], ref stlData[5], angle); // vertice 1
                    RotXY(ref stlData[6], ref stlData[8], angle); // vertice 2
                    RotXY(ref stlData[9], ref stlData[11], angle); // vertice 3
                    // Values are computed in double and cast back to float32 on write, since the
                    // binary format stores single precision.
                    bwDest.Write((float) stlData[0]);
                    bwDest.Write((float) stlData[1]);
                    bwDest.Write((float) stlData[2]);
                    bwDest.Write((float) stlData[3]);
                    bwDest.Write((float) stlData[4]);
                    bwDest.Write((float) stlData[5]);
                    bwDest.Write((float) stlData[6]);
                    bwDest.Write((float) stlData[7]);
                    bwDest.Write((float) stlData[8]);
                    bwDest.Write((float) stlData[9]);
                    bwDest.Write((float) stlData[10]);
                    bwDest.Write((float) stlData[11]);
                    bwDest.Write(attribute);
                }
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Stl rotation completed"));
            } catch (Exception ex) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", ex.Message));
                MessageBox.Show("Error importing data in Edgecam. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (fsDest != null) fsDest.Close();
                if (fsSource != null) fsSource.Close();
            }
        }

        /// <summary>
        /// ASCII counterpart of TurnRotateBinarySTL: the same flip and rotation, written as text
        /// facets in the layout used by MillRotateBinarySTLToASCII.
        /// </summary>
        private static void TurnRotateBinarySTLToASCII(string source, string dest, double angle) {
            var stlData = new double[12];
            FileStream fsSource = null;
            StreamWriter swDest = null;
            try {
                // Open the Header and get the vertex count.
                angle = angle * System.Math.PI / 180.0;
                fsSource = File.OpenRead(source);
                var brSource = new BinaryReader(fsSource);
                brSource.ReadChars(80);
                var numberOfFacets = brSource.ReadUInt32();
                swDest = new StreamWriter(dest);
                swDest.WriteLine("solid");
                for (var i = 0; i < numberOfFacets; i++) {
                    for (var j = 0; j < 12; j++) {
                        stlData[j] = brSource.ReadSingle();
                    }
                    // Negating Y and Z of the normal and of every vertex turns the model half a
                    // revolution about the X axis before the XZ rotation.
                    stlData[1] *= -1;
                    stlData[2] *= -1;
                    stlData[4] *= -1;
                    stlData[5] *= -1;
                    stlData[7] *= -1;
                    stlData[8] *= -1;
                    stlData[10] *= -1;
                    stlData[11] *= -1;

                    RotXY(ref stlData[0], ref stlData[2], angle);
                    RotXY(ref stlData[3], ref stlData[5], angle);
                    RotXY(ref stlData[6], ref stlData[8], angle);
                    RotXY(ref stlData[9], ref stlData[11], angle);
                    brSource.ReadUInt16();
                    swDest.WriteLine("facet normal {0} {1} {2}", stlData[0].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[1].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[2].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("outer loop");
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[3].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[4].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[5].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[6].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[7].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[8].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("vertex {0} {1} {2}", stlData[9].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[10].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")), stlData[11].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    swDest.WriteLine("endloop");
                    swDest.WriteLine("endfacet");
                }
                swDest.WriteLine("endsolid");
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Stl rotation completed"));
            } catch (Exception ex) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", ex.Message));
                MessageBox.Show("Error importing data in Edgecam. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (swDest != null) swDest.Close();
                if (fsSource != null) fsSource.Close();
            }
        }

        /// <summary>
        /// Turn-tool version of the binary STL rewrite. There is no translation: each facet's Y and
        /// Z are negated, then the normal and vertices are rotated by angle degrees in the XZ
        /// plane. With angle 180, as passed for orientation 0, the point (1, 2, 3) becomes (1, −2,
        /// −3) after the flip and about (−1, −2, 3) after the rotation, a net half turn about Z.
        /// </summary>
        private static void TurnRotateBinarySTL(string source, string dest, double angle) {
            var stlData = new double[12];
            FileStream fsSource = null;
            FileStream fsDest = null;
            try {
                // Open the Header and get the vertex count.
                angle = angle * System.Math.PI / 180.0;
                fsSource = File.OpenRead(source);
                var brSource = new BinaryReader(fsSource);
                var header = brSource.ReadBytes(80);
                var facetsCount = brSource.ReadUInt32();
                fsDest = File.Create(dest);
                fsDest.SetLength(0);
                var bwDest = new BinaryWriter(fsDest);
                bwDest.Write(header);
                bwDest.Write(facetsCount);
                for (var i = 0; i < facetsCount; i++) {
                    for (var j = 0; j < 12; j++) {
                        stlData[j] = brSource.ReadSingle();
                    }
                    var attribute = brSource.ReadUInt16();
                    stlData[1] *= -1;
                    stlData[2] *= -1;
                    stlData[4] *= -1;
                    stlData[5] *= -1;
                    stlData[7] *= -1;
                    stlData[8] *= -1;
                    stlData[10] *= -1;
                    stlData[11] *= -1;

                    RotXY(ref stlData[0], ref stlData[2], angle); // normale
                    RotXY(ref stlData[3], ref stlData[5], angle); // vertice 1
                    RotXY(ref stlData[6], ref stlData[8], angle); // vertice 2
                    RotXY(ref stlData[9], ref stlData[11], angle); // vertice 3
                    bwDest.Write((float) stlData[0]);
                    bwDest.Write((float) stlData[1]);
                    bwDest.Write((float) stlData[2]);
                    bwDest.Write((float) stlData[3]);
                    bwDest.Write((float) stlData[4]);
                    bwDest.Write((float) stlData[5]);
                    bwDest.Write((float) stlData[6]);
                    bwDest.Write((float) stlData[7]);
                    bwDest.Write((float) stlData[8]);
                    bwDest.Write((float) stlData[9]);
                    bwDest.Write((float) stlData[10]);
                    bwDest.Write((float) stlData[11]);
                    bwDest.Write(attribute);
                }
                Log.LogEvents.Add(new AppEvent(DateTime.Now, "Stl rotation completed"));
            } catch (Exception ex) {
                Log.LogExceptions.Add(new AppException(DateTime.Now, "GraphicManager", "hasGraphicFile", ex.Message));
                MessageBox.Show("Error importing data in Edgecam. See the debug file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if (fsDest != null) fsDest.Close();
                if (fsSource != null) fsSource.Close();
            }
        }
    }
}
