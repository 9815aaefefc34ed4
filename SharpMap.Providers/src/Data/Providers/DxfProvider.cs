#define WITH_ENTITY_DATA

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpMap.Data;
using SharpMap.Geometries;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Cad.IO;
using WW.Collections.Generic;
using SharpMap.Data.Providers;

namespace SharpMap.Data.Providers
{
    public class DxfProvider : IProvider, IDisposable
    {
        private DxfModel dxf;
        private string _Filename;
        private FeatureDataTable _table;
        /// <summary>
        /// Forces the provider to handle the geometries as a specific SRID
        /// </summary>
        private int _SRID = -1;

        public DxfProvider(string filename)
        {
            dxf = DxfReader.ReadDxf(filename);
            _Filename = filename;

            _table = new FeatureDataTable();
            _table.Columns.Add("IDN", typeof(int));
            _table.Columns.Add("EntityType", typeof(string));
            _table.Columns.Add("SubType", typeof(string));

            _table.Columns.Add("Layer", typeof(string));
            _table.Columns.Add("Color", typeof(int));
            _table.Columns.Add("Attributes", typeof(string));
        }

        #region IProvider Members

        public bool IsOpen
        {
            get { return true; }
        }

        public int SRID
        {
            get { return _SRID; }
            set { _SRID = value; }
        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public Geometry GetGeometryByID(uint oid)
        {
            return ReadGeometry(oid);            
        }

        private Geometry ReadGeometry(uint oid)
        {
            DxfEntity dxe = dxf.Entities[(int)oid];
            Geometry geom=null;

            if (dxe is DxfLine)
            {
                DxfLine dxl = (DxfLine)dxe;
                Collection<Point> points = new Collection<Point>();
                points.Add(new Point(dxl.Start.X, dxl.Start.Y));
                points.Add(new Point(dxl.End.X, dxl.End.Y));
                LineString linestring = new LineString(points);
                geom = linestring;
            }
            else if (dxe is DxfPolyline3DSpline)
            {
                DxfPolyline3DSpline dxp = (DxfPolyline3DSpline)dxe;
                Collection<Point> points = new Collection<Point>();
                foreach(DxfVertex3D v in dxp.ApproximationPoints)
                {
                    DxfVertex3D vtx = v;
                    points.Add(new Point(vtx.X, vtx.Y));
                }
                LineString linestring = new LineString(points);
                geom = linestring;
            }
            else if (dxe is DxfPolyline2DSpline)
            {
                DxfPolyline2DSpline dxp = (DxfPolyline2DSpline)dxe;
                Collection<Point> points = new Collection<Point>();
                foreach (DxfVertex2D v in dxp.ApproximationPoints)
                {
                    DxfVertex2D vtx = v;
                    points.Add(new Point(vtx.X, vtx.Y));
                }
                LineString linestring = new LineString(points);
                geom = linestring;
            }
            else if (dxe is DxfPolyline3D)
            {
                DxfPolyline3D dxp = (DxfPolyline3D)dxe;
                Collection<Point> points = new Collection<Point>();
                foreach (DxfVertex3D v in dxp.Vertices)
                {
                    DxfVertex3D vtx = v;
                    points.Add(new Point(vtx.X, vtx.Y));
                }
                LineString linestring = new LineString(points);
                geom = linestring;
            }
            else if (dxe is DxfPolyline2D)
            {
                DxfPolyline2D dxp = (DxfPolyline2D)dxe;
                Collection<Point> points = new Collection<Point>();
                for (int i = 0; i < dxp.Vertices.Count; i++)
                {
                    DxfVertex2D vtx = dxp.Vertices[i];
                    points.Add(new Point(vtx.X, vtx.Y));
                    if (vtx.Bulge != 0)
                    {
                        DxfVertex2D vtx_next = dxp.Vertices[(i + 1) % dxp.Vertices.Count];
                        double chord = Math.Sqrt(Math.Pow(vtx_next.X - vtx.X, 2) + Math.Pow(vtx_next.Y - vtx.Y, 2));
                        double sagitta = Math.Atan(vtx.Bulge) * 4;
                        double radius = Math.Abs(chord / 2 / Math.Sin(sagitta / 2));
                        double R2 = radius * radius;
                        double d = -chord / 2;
                        double d2 = d * d;
                        double L = Math.Sqrt(R2 - d2);
                        double b = vtx.Bulge;
                        if (Math.Abs(b) > 1) b = -b;
                        double xc, yc;
                        if (b > 0)
                        {
                           xc = vtx_next.X + (d * (vtx_next.X - vtx.X) +L * (vtx.Y - vtx_next.Y)) / chord;
                           yc = vtx_next.Y + (d * (vtx_next.Y - vtx.Y) +L * (vtx_next.X - vtx.X)) / chord;
                        }
                        else
                        {
                           xc = vtx_next.X + (d * (vtx_next.X - vtx.X) +L * (vtx_next.Y - vtx.Y)) / chord;
                           yc = vtx_next.Y + (d * (vtx_next.Y - vtx.Y) +L * (vtx.X - vtx_next.X)) / chord;
                        }
                        double angle = Math.Atan2(vtx.Y - yc,vtx.X - xc);
                        double angle_next = Math.Atan2(vtx_next.Y - yc, vtx_next.X - xc);
                        if (vtx.Bulge < 0)
                        {
                            R2 = angle;
                            angle = angle_next;
                            angle_next = R2;
                        }
                        if(angle<0) angle +=2*Math.PI;
                        if(angle_next<0) angle_next +=2*Math.PI;
                        if(angle>angle_next) angle -=2*Math.PI;
                        if (vtx.Bulge < 0)
                        {
                            for (double cur = angle_next; cur > angle + 0.05; cur -= 0.1 )
                                points.Add(new Point(xc + Math.Cos(cur) * radius, yc + Math.Sin(cur) * radius));
                        }
                        else
                        {
                            for (double cur = angle; cur < angle_next - 0.05; cur += 0.1)
                                points.Add(new Point(xc + Math.Cos(cur) * radius, yc + Math.Sin(cur) * radius));
                        }
                    }
                }
                LineString linestring = new LineString(points);
                geom = linestring;
            }
            else if (dxe is DxfArc)
            {
                DxfArc dxa = (DxfArc)dxe;
                Collection<Point> points = new Collection<Point>();
                double xc = dxa.Center.X;
                double yc = dxa.Center.Y;
                double radius = dxa.Radius;
                double angle = dxa.StartAngle;
                double angle_next = dxa.EndAngle;
                if (angle < 0) angle += 2 * Math.PI;
                if (angle_next < 0) angle_next += 2 * Math.PI;
                if (angle > angle_next) angle -= 2 * Math.PI;
                for (double cur = angle; cur < angle_next-0.05; cur += .1)
                    points.Add(new Point(xc + Math.Cos(cur) * radius, yc + Math.Sin(cur) * radius));
                points.Add(new Point(xc + Math.Cos(angle_next) * radius, yc + Math.Sin(angle_next) * radius));
                LineString linestring = new LineString(points);
                geom = linestring;        
            }
            else if (dxe is DxfCircle)
            {
                DxfCircle dxa = (DxfCircle)dxe;
                Collection<Point> points = new Collection<Point>();
                double xc = dxa.Center.X;
                double yc = dxa.Center.Y;
                double radius = dxa.Radius;
                for (double angle = 0; angle < Math.PI*2; angle += Math.PI*2/100)
                    points.Add(new Point(xc + Math.Cos(angle) * radius, yc + Math.Sin(angle) * radius));
                points.Add(new Point(xc + radius, yc));
                LineString linestring = new LineString(points);
                geom = linestring;        
            }
            else if (dxe is DxfInsert)
            {
                DxfInsert dxa = (DxfInsert)dxe;
                Point point = new Point(dxa.InsertionPoint.X, dxa.InsertionPoint.Y);
                geom =  point;          
            }
            else if (dxe is DxfPoint)
            {
                DxfPoint dxa = (DxfPoint)dxe;
                Point point = new Point(dxa.Position.X, dxa.Position.Y);
                geom = point;
            }
            else if(dxe is DxfText)
                { }
            else {
                throw new Exception("Unknow type: " + dxe.GetType().ToString());
            }
            return geom;
        }


        private List<DxfVertex2D> CalculateSpline(List<DxfVertex3D> controlpoints)
        {
            List<DxfVertex2D> points = new List<DxfVertex2D>();

            for (int i = 0; i < controlpoints.Count; i++)
                points.Add(new DxfVertex2D(controlpoints[i].X, controlpoints[i].Y));

            List<DxfVertex2D> bspline = GetBSpline(points);

            bspline.Insert(0, new DxfVertex2D(controlpoints[0].X, controlpoints[0].Y));
            bspline.Add(new DxfVertex2D(controlpoints[controlpoints.Count - 1].X, controlpoints[controlpoints.Count - 1].Y));
            return bspline;
        }

        private List<DxfVertex2D> CalculateSpline(List<DxfVertex2D> controlpoints)
        {
            List<DxfVertex2D> bspline = GetBSpline(controlpoints);

            bspline.Insert(0, new DxfVertex2D(controlpoints[0].X, controlpoints[0].Y));
            bspline.Add(new DxfVertex2D(controlpoints[controlpoints.Count - 1].X, controlpoints[controlpoints.Count - 1].Y));
            return bspline;
        }

        private double bs(int i, double t)
        {
            switch (i)
            {
                case -2:
                    return (((-t + 3) * t - 3) * t + 1) / 6;
                case -1:
                    return ((3 * t - 6) * t * t + 4) / 6;
                case 0:
                    return (((-3 * t + 3) * t + 3) * t + 1) / 6;
                case 1:
                    return t * t * t / 6;
            }
            return 0;
        }

        private List<DxfVertex2D> GetBSpline(List<DxfVertex2D> controlpoints)
        {
            List<DxfVertex2D> Points = new List<DxfVertex2D>();
            controlpoints.Insert(0,controlpoints[0]);
            controlpoints.Add(controlpoints[controlpoints.Count - 1]);
            for (int i = 2; i < controlpoints.Count-1; i ++)
            {
                for (int t = 1; t <= 12; t++)
                {
                double X = 0, Y = 0;
                    for (int j = -2; j <= 1; j++)
                    {
                        X += bs(j, t / 12.0) * controlpoints[i + j].X;
                        Y += bs(j, t / 12.0) * controlpoints[i + j].Y;
                    }
                Points.Add(new DxfVertex2D(X, Y));
                }
            }
            return Points;
        }

        private double bz(int i, double t)
        {
           switch (i)
           {
               case 0:
                   return (1 - t) * (1 - t)*(1 - t);
               case 1:
                   return 3* t*(1-t)*(1-t);
               case 2:
                   return 3 * t * t * (1 - t);
               case 3:
                   return t*t*t;
           }
           return 0;
        }
        private List<DxfVertex2D> GetBezierCurve(List<DxfVertex2D> controlpoints)
        {
            if (controlpoints.Count > 4)
            {
                List<DxfVertex2D> leadingPoints = new List<DxfVertex2D>();
                List<DxfVertex2D> trailingPoints = new List<DxfVertex2D>();
                for (int j1 = 0; j1 < controlpoints.Count - 1; j1++)
                {
                    leadingPoints.Add(controlpoints[j1]);
                    trailingPoints.Add(controlpoints[j1 + 1]);
                }
                List<DxfVertex2D> leadingCurve = this.GetBezierCurve(leadingPoints);
                List<DxfVertex2D> trailingCurve = this.GetBezierCurve(trailingPoints);
                List<DxfVertex2D> curve = new List<DxfVertex2D>();

                for (int i = 1; i <= 12; i++)
                {
                    curve.Add(new DxfVertex2D(leadingCurve[i - 1].X * (1 - i / 12.0) + trailingCurve[i - 1].X * i / 12.0,
                        leadingCurve[i - 1].Y * (1 - i / 12.0) + trailingCurve[i - 1].Y * i / 12.0));

                }
                return curve;
            }
            else return this.Get3nBezierCurve(controlpoints);
        }

        private List<DxfVertex2D> Get3nBezierCurve(List<DxfVertex2D> controlpoints)
        {
            List<DxfVertex2D> curve = new List<DxfVertex2D>();
            for (int i = 1; i <= 12; i++)
            {
                double X = 0, Y = 0;
                for (int j = 0; j <= 3; j++)
                {
                    X += bz(j, i / 12.0) * controlpoints[j].X;
                    Y += bz(j, i / 12.0) * controlpoints[j].Y;
                }
                curve.Add(new DxfVertex2D(X, Y));
            }
            return curve;
        }
#endregion


        public int GetFeatureCount()
        {
            return dxf.Entities.Count;
        }

        public string ConnectionID
        {
            get { return _Filename; }
        }

        public FeatureDataRow GetFeature(uint RowID)
        {
            return GetFeature(RowID, null);
        }

        public FeatureDataRow GetFeature(uint RowID, FeatureDataTable dt)
        {
            FeatureDataRow row = _table.NewRow();

            row.Geometry = ReadGeometry(RowID);
            DxfEntity e = dxf.Entities[(int)RowID];
            row["IDN"] = (int)RowID;
            row["EntityType"] = e.EntityType;
            row["SubType"] = e.GetType().ToString();
            row["Layer"] = e.Layer.Name;
            row["Color"] = e.Color.ToArgb();
            string atts = "";
#if WITH_ENTITY_DATA
            if (e is DxfInsert)
            {
                DxfInsert ins = (DxfInsert)e;
                atts = "(H = " + ins.InsertionPoint.Z + ") ";
                foreach (DxfAttribute da in ins.Attributes)
                    atts += "(" + da.TagString + " = " + da.Value + ") ";
            }
            else if (e is DxfPolyline3DSpline)
                atts = "(SplineType = " + ((DxfPolyline3DSpline)e).SplineType.ToString() + ")";
            else if (e is DxfPolyline2DSpline)
                atts = "(SplineType = " + ((DxfPolyline2DSpline)e).SplineType.ToString() + ")";
            
#endif
            row["Attributes"] = atts;
            return row;
        }

        public Collection<uint> GetObjectIDsInView(BoundingBox bbox)
        {
            Collection<uint> objectlist = new Collection<uint>();
            uint RowID = 0;

            while (RowID < GetFeatureCount())
            {
                Geometry geom = ReadGeometry(RowID);
                if (geom != null)
                {
                    objectlist.Add(RowID);
                }
                RowID++;
            }

            return objectlist;
        }

        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            Collection<Geometry> objectlist = new Collection<Geometry>();
            uint RowID = 0;

            while (RowID < GetFeatureCount())
            {
                Geometry geom =  ReadGeometry(RowID);
                if (geom != null)
                {
                    objectlist.Add(geom);
                }
                RowID++;
            }
            return objectlist;
        }

        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {
            FeatureDataTable resultTable = _table.Clone();
            FeatureDataRow resultRow;

            uint RowID = 0;

            while (RowID < GetFeatureCount())
            {
                FeatureDataRow featureRow = GetFeature(RowID);
                if (featureRow.Geometry != null && featureRow.Geometry.GetBoundingBox().Intersects(bbox))
                {
                    resultRow = resultTable.NewRow();
                    resultRow.Geometry = featureRow.Geometry;
                    resultRow.ItemArray = featureRow.ItemArray;
                    resultTable.AddRow(resultRow);
                }
                RowID++;
            }

            ds.Tables.Add(resultTable);
        }

        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            FeatureDataTable resultTable = _table.Clone();
            FeatureDataRow resultRow;

            uint RowID = 0;

            while (RowID < GetFeatureCount())
            {
                FeatureDataRow featureRow = GetFeature(RowID);
                if (featureRow.Geometry != null && featureRow.Geometry.Intersects(geom))
                {
                    resultRow = resultTable.NewRow();
                    resultRow.Geometry = featureRow.Geometry;
                    resultRow.ItemArray = featureRow.ItemArray;
                    resultTable.AddRow(resultRow);
                }
                RowID++;
            }

            ds.Tables.Add(resultTable);
        }

        public BoundingBox GetExtents()
        {
            return new BoundingBox(dxf.Header.ExtMin.X, dxf.Header.ExtMin.Y, dxf.Header.ExtMax.X, dxf.Header.ExtMax.Y);
        }

        public FeatureDataTable GetAllFeatures()
        {
            FeatureDataTable resultTable = _table.Clone();
            FeatureDataRow resultRow;

            for(uint RowID = 0;RowID < GetFeatureCount();RowID++) 
            {
                resultRow = resultTable.NewRow();
                FeatureDataRow featureRow = GetFeature(RowID);
                resultRow.Geometry = featureRow.Geometry;
                resultRow.ItemArray = featureRow.ItemArray;
                resultTable.AddRow(resultRow);
            }

            return resultTable;
        }

        #region IDisposable Members


        bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Close();
                }
                disposed = true;
            }
        }


        ~DxfProvider()
        {
            Dispose();
        }
        #endregion
    }
}
