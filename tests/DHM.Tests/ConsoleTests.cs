/*
 * Runs the DHM console through DhmFiles.Run and checks the text it prints and the files it writes.
 * DhmFiles supplies a fresh folder, a 3 by 3 GML grid with one nodata cell, and a scattered XYZ
 * file. Each conversion test reads its output back: ESRI ASCII grid, TIFF with world file, XYZ,
 * GML with its binary grid, or shapefile. The refusal tests check the message and also that no
 * output file was made.
 */
using System.IO;
using System.Linq;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace DHM.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // Four, six and seven arguments are accepted in the other tests; five are refused, and
            // the usage listing every type is printed.
            string output = DhmFiles.Run("a.gml", "GML", "b.asc", "ESRIASCIIGRID", "nodatareplace");
            Assert.Contains("Fout aantal argumenten (5)", output);
            Assert.Contains("XYZ|GML|SHAPE|ESRIASCIIGRID|TIFF", output);
        }

        [Fact]
        public void GmlToEsriAsciiGrid()
        {
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir), asc = Path.Combine(dir, "out.asc");
            DhmFiles.Run(gml, "GML", asc, "ESRIASCIIGRID");
            string[] lines = File.ReadAllLines(asc);
            // A lower-left corner of 95,195 with cell size 10 puts the lower-left cell centre at
            // 100,200, half a cell in from the corner.
            Assert.Equal(new[] { "ncols 3", "nrows 3", "xllcorner 95", "yllcorner 195", "cellsize 10", "nodata_value -999.99" }, lines.Take(6));
            Assert.Equal("13.000 -999.990 15.000", lines[7].Trim());
        }

        /// <summary>
        /// Pixels hold heights times 100 as integers, so 10 m becomes 1000. MEAN fills the centre
        /// with the mean of the other eight, 11200 / 8 = 1400; VALUE 2.5 gives 250.
        /// </summary>
        [Theory]
        [InlineData(new string[0], -99999)]
        [InlineData(new[] { "nodatareplace", "MEAN" }, 1400)]
        [InlineData(new[] { "nodatareplace", "VALUE", "2.5" }, 250)]
        public void GmlToTiffReplacesNodataAsAsked(string[] replace, int centre)
        {
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir), tif = Path.Combine(dir, "out.tif");
            DhmFiles.Run(new[] { gml, "GML", tif, "TIFF" }.Concat(replace).ToArray());
            int[] pixels = DhmFiles.TiffPixels(tif, out int width, out int height);
            Assert.Equal(new[] { 1000, 1100, 1200, 1300, centre, 1500, 1600, 1700, 1800 }, pixels);
            // The world file lists the cell size 10, two zero rotations, -10 for the downward row
            // step, and the top-left cell centre 100,220.
            Assert.Equal(new[] { "10", "0.000000", "0.000000", "-10", "100", "220" }, File.ReadAllLines(Path.Combine(dir, "out.tfw")));
        }

        [Fact]
        public void GmlToXyz()
        {
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir), xyz = Path.Combine(dir, "out.xyz");
            DhmFiles.Run(gml, "GML", xyz, "XYZ");
            string[] lines = File.ReadAllLines(xyz);
            Assert.Equal(9, lines.Length);
            // Points are written from the top row down, and nine lines means the nodata cell is
            // written too.
            Assert.Equal("100 220 10", lines[0]);
            Assert.Equal("120 200 18", lines[8]);
        }

        [Fact]
        public void GmlToGmlKeepsTheGridAndReadsBack()
        {
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir), output = Path.Combine(dir, "out.gml"), asc = Path.Combine(dir, "out.asc");
            // File.OpenWrite does not truncate, so only the first four bytes change, the first
            // cell as an Int32; the rest of dem.grd stays.
            using (BinaryWriter w = new BinaryWriter(File.OpenWrite(Path.Combine(dir, "dem.grd"))))
                w.Write(1003); // 10.03 m, which is 1002.99... cm as a double
            DhmFiles.Run(gml, "GML", output, "GML");
            // The written grid file must be byte-identical, so the value 1003 has to survive the
            // round trip exactly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "dem.grd")), File.ReadAllBytes(Path.Combine(dir, "out.grd")));
            DhmFiles.Run(output, "GML", asc, "ESRIASCIIGRID");
            // Reading the written GML back shows the changed first cell as 10.030 in the top-left
            // corner.
            Assert.Equal(new[] { "10.030 11.000 12.000", "13.000 -999.990 15.000", "16.000 17.000 18.000" }, File.ReadAllLines(asc).Skip(6).Select(line => line.Trim()));
        }

        /// <summary>
        /// GML gives nine points, the nodata cell included, and XYZ gives its eight. idn numbers
        /// the points from 0, and heights are compared to three decimals.
        /// </summary>
        [Theory]
        [InlineData("GML", 9, 18.0)]
        [InlineData("XYZ", 8, 26.0)]
        public void ToShapeWritesIdnAndHeight(string inType, int count, double lastHeight)
        {
            string dir = DhmFiles.NewFolder(), shp = Path.Combine(dir, "out.shp");
            string input = inType == "GML" ? DhmFiles.Gml(dir) : DhmFiles.Xyz(dir);
            DhmFiles.Run(input, inType, shp, "SHAPE");
            var features = Shapefile.ReadAllFeatures(shp);
            Assert.Equal(count, features.Length);
            Assert.Equal(count - 1, System.Convert.ToInt32(features[count - 1].Attributes["idn"]));
            Assert.Equal(lastHeight, System.Convert.ToDouble(features[count - 1].Attributes["height"]), 3);
            Assert.Equal("Point", features[0].Geometry.GeometryType);
        }

        /// <summary>
        /// ASC is refused as an input type and ASCIIGRID is not a valid output name. XYZ input is
        /// valid only towards SHAPE.
        /// </summary>
        [Theory]
        [InlineData("ASC", "TIFF", "Verkeerd input type: ASC")]
        [InlineData("GML", "ASCIIGRID", "Verkeerd output type: ASCIIGRID")]
        [InlineData("XYZ", "TIFF", "Input XYZ kan enkel naar SHAPE worden omgezet")]
        public void WrongTypesAreRefused(string inType, string outType, string message)
        {
            string dir = DhmFiles.NewFolder(), input = DhmFiles.Xyz(dir), output = Path.Combine(dir, "out.x");
            Assert.Contains(message, DhmFiles.Run(input, inType, output, outType));
            Assert.False(File.Exists(output));
        }

        [Theory]
        [InlineData(new[] { "nodatareplace", "VALUE" }, "Bij nodatareplace methode value moet een replaceValue opgegeven worden")]
        [InlineData(new[] { "replace", "MEAN" }, "Verkeerd 5de argument: replace")]
        [InlineData(new[] { "nodatareplace", "MEDIAN" }, "Verkeerde nodatareplace methode: MEDIAN")]
        [InlineData(new[] { "nodatareplace", "VALUE", "x" }, "Foutieve replace value: x")]
        public void NodataArgumentsAreChecked(string[] replace, string message)
        {
            // Each bad tail after the four base arguments must stop the run before any TIFF is
            // written.
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir), tif = Path.Combine(dir, "out.tif");
            Assert.Contains(message, DhmFiles.Run(new[] { gml, "GML", tif, "TIFF" }.Concat(replace).ToArray()));
            Assert.False(File.Exists(tif));
        }
    }
}
