using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using SharpMap.Converters.NTS;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Features;
using NetTopologySuite.IO;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// Summary description for GeometryFunctions.
    /// </summary>
    public class GeometryFunctions
    {
        private static double buffer = 0.0015;

        public static bool GeometriesReasonablyEqual(Geometry geom1, Geometry geom2, double bufferSize)
        {
            // allow endpoint differenses from line geometries
            if (geom1 is LineString && ((LineString)geom1).StartPoint.Equals(((LineString)geom1).EndPoint))
                ((LineString)geom1).EndPoint.X += 0.0000001;
            if (geom2 is LineString && ((LineString)geom2).StartPoint.Equals(((LineString)geom2).EndPoint))
                ((LineString)geom2).EndPoint.X += 0.0000001;

            Geometry bg1 = geom1.Buffer(bufferSize);
            if (geom1 is LineString && bg1.Area > 1)
                bg1 = geom1.Buffer(bufferSize, EndCapStyle.Square);
            Geometry bg2 = geom2.Buffer(bufferSize);
            if (geom2 is LineString && bg2.Area > 1)
                bg2 = geom2.Buffer(bufferSize, EndCapStyle.Square);

            if (!geom1.Within(bg2))
                return false;

            if (!geom2.Within(bg1))
                return false;

            return true;
        }

        /// <summary>
        /// Kan vanuit code worden gebruikt.
        /// </summary>
        /// <param name="geom1"></param>
        /// <param name="geom2"></param>
        /// <returns></returns>
        public static bool GeometriesReasonablyEqual(Geometry geom1, Geometry geom2)
        {
            // allow endpoint differenses from line geometries
            if (geom1 is LineString && ((LineString)geom1).StartPoint.Equals(((LineString)geom1).EndPoint))
                ((LineString)geom1).EndPoint.X += 0.0000001;
            if (geom2 is LineString && ((LineString)geom2).StartPoint.Equals(((LineString)geom2).EndPoint))
                ((LineString)geom2).EndPoint.X += 0.0000001;

            Geometry bg1 = geom1.Buffer(buffer);
            if (geom1 is LineString && bg1.Area > 1)
                bg1 = geom1.Buffer(buffer, EndCapStyle.Square);
            Geometry bg2 = geom2.Buffer(buffer);
            if (geom2 is LineString && bg2.Area > 1)
                bg2 = geom2.Buffer(buffer, EndCapStyle.Square);

            if (!geom1.Within(bg2))
                return false;

            if (!geom2.Within(bg1))
                return false;

            return true;
        }

        public static bool PointsReasonablyEqual(Geometry geom1, Geometry geom2, double bufferSize)
        {
            if (((Point)geom1).Distance((Point)geom2) <= bufferSize)
                return true;
            else
                return false;
        }

#if !POCKETPC
        public static bool CheckGeometriesIdentical(SharpMap.Geometries.Geometry g0, SharpMap.Geometries.Geometry g1)
        {
            if (g0 == null && g1 == null)
                return true;
            else if (g0 == null && g1 != null || g0 != null && g1 == null)
                return false;

            Geometry geom1 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(g0, GeometryFactory.Default);
            Geometry geom2 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(g1, GeometryFactory.Default);
            
            return GeometriesReasonablyEqual(geom1, geom2);
        }

#endif
        public static SharpMap.Geometries.Geometry AddBuffer(SharpMap.Geometries.Geometry geom, double buffer)
        {
            return SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(
                AddBuffer(SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(geom, GeometryFactory.Default), buffer));
        }

        /// <summary>
        /// Wrapper om de functie te vervangen door de functie uit FDTFunctions, die werkt met ArcGIS SHP files.
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static Geometry AddBuffer(Geometry geom, double buffer)
        {
            return FDTFunctions.AddBuffer(geom, buffer);
        }

        /// <summary>
        /// Wrapper om de functie te vervangen door de functie uit FDTFunctions, die werkt met ArcGIS SHP files.
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="buffer"></param>
        /// <param name="bufferstyle"></param>
        /// <returns></returns>
        public static Geometry AddBuffer(Geometry geom, double buffer, EndCapStyle bufferstyle)
        {
            return FDTFunctions.AddBuffer(geom, buffer, bufferstyle);
        }

        public static SharpMap.Data.FeatureDataTable PlusBuffer(SharpMap.Data.FeatureDataTable fdt, double bufferSize)
        {
            return Buffer(fdt, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
        }

        public static SharpMap.Data.FeatureDataTable InnerBuffer(SharpMap.Data.FeatureDataTable fdt, double bufferSize)
        {
            return Buffer(fdt, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection);
        }

        public static SharpMap.Data.FeatureDataTable OuterBuffer(SharpMap.Data.FeatureDataTable fdt, double bufferSize)
        {
            return Buffer(fdt, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Difference);
        }

        public static SharpMap.Data.FeatureDataTable Buffer(SharpMap.Data.FeatureDataTable fdt, double bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction spatialFunction)
        {
            // polygon or polyline
            Geometry polygon;
            Geometry bufferPolygon = null;

            NetTopologySuite.Operation.Overlay.OverlayOp overlayOp;

            // create a new FDT
            SharpMap.Data.FeatureDataTable myFdt = fdt.Clone();

            SharpMap.Data.FeatureDataRow myFeature;

            foreach (SharpMap.Data.FeatureDataRow feature in fdt)
            {
                // create a buffer of the amount to be subtracted or added
                polygon = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(feature.Geometry, GeometryFactory.Default);
                if (polygon is Point || polygon is LineString)
                    bufferPolygon = AddBuffer(polygon, bufferSize);
                else if (polygon is Polygon)
                    bufferPolygon = AddBuffer(polygon, bufferSize);
                else
                    continue;

                overlayOp = new NetTopologySuite.Operation.Overlay.OverlayOp(bufferPolygon, polygon);
                myFeature = myFdt.NewRow();
                try
                {
                    myFeature.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(overlayOp.GetResultGeometry(spatialFunction));
                }
                catch
                {
                    myFeature.Geometry = feature.Geometry;
                }
                myFeature.ItemArray = feature.ItemArray;
                myFdt.AddRow(myFeature);
            }

            return myFdt;
        }

        public static SharpMap.Data.FeatureDataTable PlusBuffer(string fileName, ItemType itemType, string selectExpression, double bufferSize)
        {
            return PolygonBuffer(fileName, itemType, selectExpression, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
        }

        public static SharpMap.Data.FeatureDataTable InnerBuffer(string fileName, ItemType itemType, string selectExpression, double bufferSize)
        {
            return PolygonBuffer(fileName, itemType, selectExpression, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection);
        }

        public static SharpMap.Data.FeatureDataTable OuterBuffer(string fileName, ItemType itemType, string selectExpression, double bufferSize)
        {
            return PolygonBuffer(fileName, itemType, selectExpression, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Difference);
        }

        private static SharpMap.Data.FeatureDataTable PolygonBuffer(string fileName, ItemType itemType, string selectExpression, double bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction spatialFunction)
        {
            SharpMap.Data.FeatureDataTable fdt = FDTFunctions.SelectByAttributes(fileName, itemType, selectExpression);

            return Buffer(fdt, bufferSize, spatialFunction);
        }

        public static void WriteToShape(List<Feature> features, string outPath, AttributesTable attTable)
        {
            if (features.Count == 0)
                return;

            if (outPath.EndsWith(".shp"))
                outPath = outPath.Substring(0, outPath.Length - ".shp".Length);

            ShapefileDataWriter shapeWriter = new ShapefileDataWriter(outPath);
            DbaseFileHeader header = new DbaseFileHeader();

            foreach (string attName in attTable.GetNames())
            {
                foreach (string featAtt in features[0].Attributes.GetNames())
                {
                    if (featAtt == attName)
                    {
                        DbaseFieldDescriptor desc = (DbaseFieldDescriptor)attTable[attName];
                        header.AddColumn(attName, desc.DbaseType, desc.Length, desc.DecimalCount);
                    }
                }
            }

            shapeWriter.Header = header;
            shapeWriter.Write(features);
        }
    }
}
