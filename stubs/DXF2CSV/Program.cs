// Stand-in for the graphic converter that the CAM host installs in its macro folder:
//   DXF2CSV.exe "<dxf>" "<tooling csv>" "<holder csv>" <-cutter length> <-shank length>
// It reads the profile points of the DXF's LINE and LWPOLYLINE entities, in file order. The
// profile has the tool tip at Y 0 and runs along -Y, which is why the lengths come negated:
// points from the tip down to -cutter length go into the tooling file, points from there on into
// the holder file (the point on the border into both), one "X,Y" line each. The shank length is
// taken but not needed. Exit codes: 0 done, 2 error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DXF2CSV
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                double cutterEnd = double.Parse(args[3], CultureInfo.InvariantCulture);
                string[] lines = File.ReadAllLines(args[0]);
                List<double[]> points = new List<double[]>();
                string entity = null;
                double x = 0;
                // A DXF file is a list of pairs: a group code line, then its value line.
                for (int i = 0; i + 1 < lines.Length; i += 2)
                {
                    string code = lines[i].Trim();
                    string value = lines[i + 1].Trim();
                    if (code == "0")
                        entity = value;
                    else if (entity != "LINE" && entity != "LWPOLYLINE")
                        continue;
                    else if (code == "10" || code == "11")
                        x = double.Parse(value, CultureInfo.InvariantCulture);
                    else if (code == "20" || code == "21")
                    {
                        double y = double.Parse(value, CultureInfo.InvariantCulture);
                        // The end of one line is the start of the next: each point is kept once.
                        if (points.Count == 0 || points[points.Count - 1][0] != x || points[points.Count - 1][1] != y)
                            points.Add(new[] { x, y });
                    }
                }
                File.WriteAllLines(args[1], points.Where(p => p[1] >= cutterEnd).Select(ToCsv));
                File.WriteAllLines(args[2], points.Where(p => p[1] <= cutterEnd).Select(ToCsv));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }

        private static string ToCsv(double[] point) =>
            point[0].ToString(CultureInfo.InvariantCulture) + "," + point[1].ToString(CultureInfo.InvariantCulture);
    }
}
