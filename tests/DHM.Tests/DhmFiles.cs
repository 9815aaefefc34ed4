/*
 * Builds small DHM inputs on disk and reads back what the console convertor writes, for the DHM
 * tests. NewFolder gives each test its own empty temporary folder, and Gml and Xyz write a gridded
 * or a scattered input into it and return the path to pass on. Run starts DHM.exe under mono with
 * those paths and returns everything it printed. TiffPixels decodes a written TIFF so that a test
 * can check single cells.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DHM.Tests
{
    /// <summary>Hand-made DHM inputs in a temporary folder, and the console convertor run as a user runs it.</summary>
    public static class DhmFiles
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a fresh folder
            // name.
            string dir = Path.Combine(Path.GetTempPath(), "dhmtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A 3x3 grid (cm values 1000..1800, the centre NODATA) with its binary grid file.</summary>
        public static string Gml(string dir)
        {
            // The values are in row-major order, so index 4 is the centre cell. The eight real
            // values average 11200 / 8 = 1400 cm, which is the Zmean of 14.00 the GUI test
            // expects.
            int[] cm = { 1000, 1100, 1200, 1300, -99999, 1500, 1600, 1700, 1800 };
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, "dem.grd"))))
                foreach (int v in cm) w.Write(v);
            string gml = Path.Combine(dir, "dem.gml");
            // The NODATA value, the 3 by 3 size and the file name in this header must match the
            // grd written above. The file name has no folder, so it points beside dem.gml.
            File.WriteAllText(gml, "<?xml version=\"1.0\"?>\n<GriddedDEM xmlns=\"http://www.opengis.net/app\" xmlns:gml=\"http://www.opengis.net/gml\">" +
                "<gml:boundedBy><gml:Envelope><gml:lowerCorner>100 200</gml:lowerCorner><gml:upperCorner>120 220</gml:upperCorner></gml:Envelope></gml:boundedBy>" +
                "<gml:offsetVector>10 0</gml:offsetVector><gml:offsetVector>0 10</gml:offsetVector>" +
                "<elevationNoData>-99999</elevationNoData><numRows>3</numRows><numColumns>3</numColumns>" +
                "<elevationMin>1000</elevationMin><elevationMax>1800</elevationMax><fileName>dem.grd</fileName></GriddedDEM>");
            return gml;
        }

        /// <summary>Eight scattered points whose heights average 20.75.</summary>
        public static string Xyz(string dir)
        {
            string xyz = Path.Combine(dir, "pts.xyz");
            // Seven heights of 20 and one of 26 give (7 × 20 + 26) / 8 = 20.75.
            File.WriteAllText(xyz, "150000.0 200000.0 20\n150003.0 200001.0 20\n150007.0 200002.0 20\n150008.0 200009.0 20\n" +
                "150001.0 200005.0 20\n150004.0 200004.0 20\n150006.0 200007.0 20\n150002.0 200008.0 26\n");
            return xyz;
        }

        public static string Run(params string[] args)
        {
            // The executable is looked up in the test assembly's own folder. Each argument is
            // wrapped in quotes, so a path with spaces stays one argument.
            StringBuilder cmd = new StringBuilder("\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DHM.exe") + "\"");
            foreach (string a in args) cmd.Append(" \"" + a + "\"");
            // Redirecting the standard streams requires UseShellExecute to be false.
            ProcessStartInfo psi = new ProcessStartInfo("mono", cmd.ToString())
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                // Standard input is closed at once, so any console read by the program sees end of
                // input instead of waiting.
                p.StandardInput.Close();
                // Standard output is read to its end before standard error, and the two are
                // returned joined in that order.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>The pixels of a single-image uncompressed 32-bit TIFF, read through its IFD.</summary>
        public static int[] TiffPixels(string path, out int width, out int height)
        {
            byte[] b = File.ReadAllBytes(path);
            // A TIFF header holds the offset of the first IFD at byte 4, and the IFD starts with a
            // 2-byte entry count. BitConverter reads in the host's byte order.
            int ifd = BitConverter.ToInt32(b, 4), n = BitConverter.ToInt16(b, ifd);
            int offset = 0, count = 0; width = height = 0;
            for (int i = 0; i < n; i++)
            {
                // Each 12-byte entry is a tag (2 bytes), a type (2), a count (4) and a value (4).
                // The value is read as a 32-bit integer whatever type the tag uses.
                int e = ifd + 2 + 12 * i, tag = BitConverter.ToUInt16(b, e), value = BitConverter.ToInt32(b, e + 8);
                // In the TIFF standard, tags 256 and 257 are the image width and height, 273 the
                // strip offset and 279 the strip byte count. Only one strip is read.
                if (tag == 256) width = value;
                if (tag == 257) height = value;
                if (tag == 273) offset = value;
                if (tag == 279) count = value;
            }
            // One strip of 4-byte pixels must hold exactly width × height × 4 bytes, which is 36
            // for the 3 by 3 test grid.
            Assert.Equal(width * height * 4, count);
            int[] pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = BitConverter.ToInt32(b, offset + 4 * i);
            return pixels;
        }
    }
}
