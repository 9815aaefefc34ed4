// Stand-in for the NTS 1.x shapefile writer (GisSharpBlog.NetTopologySuite.IO, not served): the members
// FDTFunctions.WriteFeatureDataTableToShape and GeometryFunctions.WriteToShape call, handing the writing
// on to NetTopologySuite.IO.Esri.Shapefile. Like the writer it replaces, it makes the .shp, .shx and .dbf
// only (no .cpg), the files GRBFeatureDataTable deletes again after its temporary shapefile.
using System.Collections;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace NetTopologySuite.IO
{
    /// <summary>Shape type of a written file; the values are the ESRI shape type codes.</summary>
    public enum ShapeGeometryTypes
    {
        NullShape = 0,
        Point = 1,
        LineString = 3,
        Polygon = 5
    }

    public class ShapefileDataWriter
    {
        private readonly string basePath;

        /// <param name="fileName">Path of the shapefile without extension; .shp, .shx and .dbf are appended.</param>
        public ShapefileDataWriter(string fileName)
        {
            basePath = fileName;
        }

        public DbaseFileHeader Header { get; set; }

        /// <summary>Writes the features, the shape type taken from the first geometry.</summary>
        public void Write(IList featureCollection)
        {
            Write(featureCollection, ShapeGeometryTypes.NullShape);
        }

        /// <summary>
        /// Writes the features (IFeature) with the attributes named in Header. With NullShape the type
        /// comes from the first geometry; otherwise an empty list still gives a typed, empty shapefile.
        /// </summary>
        public void Write(IList featureCollection, ShapeGeometryTypes geometryType)
        {
            var features = featureCollection.Cast<IFeature>().ToList();
            var shapeType = geometryType == ShapeGeometryTypes.NullShape && features.Count > 0
                ? Shapefile.GetShapeType(features[0].Geometry)
                : (ShapeType)(int)geometryType;
            var columns = Header.Fields;
            var fields = columns.Select(c => c.ToDbfField()).ToArray();
            using (var shp = File.Create(basePath + ".shp"))
            using (var shx = File.Create(basePath + ".shx"))
            using (var dbf = File.Create(basePath + ".dbf"))
            using (var writer = Shapefile.OpenWrite(shp, shx, dbf, null, new ShapefileWriterOptions(shapeType, fields)))
                foreach (var feature in features)
                {
                    writer.Geometry = feature.Geometry;
                    for (int i = 0; i < columns.Length; i++)
                        fields[i].Value = columns[i].ToDbfValue(feature.Attributes?.GetOptionalValue(columns[i].Name));
                    writer.Write();
                }
        }
    }
}
