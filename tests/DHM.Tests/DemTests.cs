using System.IO;
using Xunit;

namespace DHM.Tests
{
    public class DemTests
    {
        [Fact]
        public void ScatteredPointsAreNotGriddedAndTheMeanCountsEveryPoint()
        {
            DEM dem = new DEM();
            Assert.Equal(0, dem.readFromXYZ(DhmFiles.Xyz(DhmFiles.NewFolder()), false));
            Assert.False(dem.isGridded);
            Assert.Equal(8, dem.nDataPoints);
            Assert.Equal(20.75, dem.zMean, 6);
        }

        [Fact]
        public void RegularPointsAreGridded()
        {
            string xyz = Path.Combine(DhmFiles.NewFolder(), "grid.xyz");
            File.WriteAllText(xyz, "150000 200000 1.0\n150005 200000 2.0\n150000 200005 3.0\n150005 200005 -9999\n");
            DEM dem = new DEM();
            Assert.Equal(0, dem.readFromXYZ(xyz, false));
            Assert.True(dem.isGridded);
            Assert.Equal(5, dem.celSizeX);
            Assert.Equal(3, dem.nDataPoints);
            Assert.Equal(2, dem.zMean, 6);
        }

        [Fact]
        public void InputChecksRejectWrongFiles()
        {
            string dir = DhmFiles.NewFolder(), bad = Path.Combine(dir, "bad.txt");
            File.WriteAllText(bad, "1 2 3\n");
            DEM dem = new DEM();
            Assert.Equal(1, dem.checkInputData(bad, DEM.demInputDataTypes.GML));
            Assert.Equal(1, dem.checkInputData(bad, DEM.demInputDataTypes.XYZ));
            Assert.Equal(0, dem.checkInputData(DhmFiles.Gml(dir), DEM.demInputDataTypes.GML));
        }
    }
}
