/*
 * Calls DEM directly on the DhmFiles inputs and on small files written here. It checks the
 * statistics readFromXYZ derives, whether points are recognised as a grid, ASCII grid output under
 * a comma culture, and the codes checkInputData returns.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace DHM.Tests
{
    public class DemTests
    {
        [Fact]
        public void ScatteredPointsAreNotGriddedAndTheMeanCountsEveryPoint()
        {
            DEM dem = new DEM();
            // A return of 0 means the read worked. The mean covers all eight scattered points.
            Assert.Equal(0, dem.readFromXYZ(DhmFiles.Xyz(DhmFiles.NewFolder()), false));
            Assert.False(dem.isGridded);
            Assert.Equal(8, dem.nDataPoints);
            Assert.Equal(20.75, dem.zMean, 6);
        }

        [Fact]
        public void RegularPointsAreGridded()
        {
            string xyz = Path.Combine(DhmFiles.NewFolder(), "grid.xyz");
            // a line with spaces around it and a blank last line; the DEM read another file before
            File.WriteAllText(xyz, "150000 200000 1.0\n 150005 200000 2.0 \n150000 200005 3.0\n150005 200005 -9999\n\n");
            DEM dem = new DEM();
            dem.readFromXYZ(DhmFiles.Xyz(DhmFiles.NewFolder()), false);
            Assert.Equal(0, dem.readFromXYZ(xyz, false));
            // The four points form a 2 by 2 grid with a spacing of 5. The -9999 point is nodata,
            // which leaves three data points with mean (1+2+3)/3 = 2 and zMax 3. xMax and yMax
            // still include that cell's position, 150005,200005.
            Assert.True(dem.isGridded);
            Assert.Equal(5, dem.celSizeX);
            Assert.Equal(3, dem.nDataPoints);
            Assert.Equal(2, dem.zMean, 6);
            Assert.Equal((150005.0, 200005.0, 3.0), (dem.xMax, dem.yMax, dem.zMax));
        }

        [Fact]
        public void AsciiGridValuesTakeAPointUnderACommaCulture()
        {
            string dir = DhmFiles.NewFolder(), asc = Path.Combine(dir, "out.asc");
            DEM dem = new DEM();
            // The read and write methods take a Windows Forms Label by ref, so a bare one is made
            // for them.
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // nl-BE uses a comma as its decimal separator, yet the written cells must still use a
            // point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-BE");
            try
            {
                dem.readFromGML(DhmFiles.Gml(dir), ref label);
                dem.writeToESRIASCIIGRID(asc, ref label);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal("13.000 -999.990 15.000", File.ReadAllLines(asc)[7].Trim());
        }

        [Fact]
        public void InputChecksRejectWrongFiles()
        {
            // bad.txt holds one line of three whole numbers and is refused both as GML and as XYZ.
            string dir = DhmFiles.NewFolder(), bad = Path.Combine(dir, "bad.txt");
            File.WriteAllText(bad, "1 2 3\n");
            string header = Path.Combine(dir, "header.xyz");
            // A four-word header line ahead of a valid data line is enough for the XYZ check to
            // refuse the file.
            File.WriteAllText(header, "X Y Z height\n1.0 2.0 3.0\n");
            DEM dem = new DEM();
            Assert.Equal(1, dem.checkInputData(bad, DEM.demInputDataTypes.GML));
            Assert.Equal(1, dem.checkInputData(bad, DEM.demInputDataTypes.XYZ));
            Assert.Equal(1, dem.checkInputData(header, DEM.demInputDataTypes.XYZ));
            Assert.Equal(0, dem.checkInputData(DhmFiles.Gml(dir), DEM.demInputDataTypes.GML));
        }
    }
}
