/*
 * Loads an XML document of check results into an in-memory FeatureDataTable and serves it to
 * SharpMap through IProvider. The constructor and Reload both call ParseFile, which builds the
 * columns and then turns each error element under a Fouten node into a row with a geometry.
 * ParseFile adds two optional columns when the first non-empty Fouten list carries Dll or LocalID
 * children. All queries scan _Features by row position, so the object IDs from GetObjectIDsInView
 * are the indices that GetGeometryByID and GetFeature expect. Open and Close do nothing, and
 * Dispose drops the table, so the provider must not be queried afterwards.
 */
using System;
using System.Xml;
using SharpMap.Data.Providers;
using SharpMap.Data;
using SharpMap.Geometries;
using System.Collections.ObjectModel;

namespace SharpMap.Data.Providers
{
    public class FoutXmlProvider : IProvider, IDisposable
    {
        /// <summary>
        /// The table every query method reads directly. Reload swaps it out as a whole, so row
        /// indices and rows obtained earlier belong to the old table.
        /// </summary>
        private FeatureDataTable _Features;
        /// <summary>
        /// Kept so that Reload can parse the same path again.
        /// </summary>
        private string _filename;

        /// <summary>
        /// Setting this replaces what all query methods see, because they read the backing field
        /// directly.
        /// </summary>
        public FeatureDataTable Features{
            get{ return _Features;}
            set{_Features = value;}
        }
        /// <summary>
        /// Stays -1 until a caller sets SRID. Nothing in this class reads it.
        /// </summary>
        private int _SRID = -1;
        
        public FoutXmlProvider(string filename)
        {
            // The file is parsed before any field is assigned, so a load or parse exception means
            // no provider is constructed.
            FeatureDataTable fdt = ParseFile(filename);
            _filename = filename;
            _Features = fdt;
        }

        public void Reload()
        {
            _Features = ParseFile(_filename);
        }

        /// <summary>
        /// Expects the root ControleDeellevering with a Controles child. Each element under
        /// Controles supplies the KwaliteitsType and KwaliteitsToets attributes, which are copied
        /// onto every row built from its Fouten children.
        /// </summary>
        private FeatureDataTable ParseFile(string filename)
        {
            FeatureDataTable Features = new FeatureDataTable();
            Features.Columns.Add("IDN", typeof(int));
            Features.Columns.Add("KwaliteitsType", typeof(string));
            Features.Columns.Add("KwaliteitsToets", typeof(string));
            Features.Columns.Add("FoutType", typeof(string));
            Features.Columns.Add("Automatisch", typeof(bool));
            Features.Columns.Add("StatusControle", typeof(string));
            Features.Columns.Add("OmschrijvingTest", typeof(string));
            Features.Columns.Add("Entiteit", typeof(string));
            Features.Columns.Add("E_IDN", typeof(string));
            Features.Columns.Add("E_TPC", typeof(string));
            Features.Columns.Add("X", typeof(string));
            Features.Columns.Add("Y", typeof(string));
            Features.Columns.Add("Verduidelijking", typeof(string));
            Features.Columns.Add("Bemerking", typeof(string));
            Features.Columns.Add("Versie", typeof(int));

            XmlDocument feCollectionDoc = new XmlDocument();
            // With a null resolver, Load does not fetch external resources that the document
            // references.
            feCollectionDoc.XmlResolver = null;
            feCollectionDoc.Load(filename);

            // Controle of er minimaal 1 fout in het XML document staat opgenomen.
            foreach (XmlNode ControlesXml in feCollectionDoc.SelectSingleNode("/ControleDeellevering/Controles").ChildNodes)
            {
                // Only the first error element of the first Controles child with a non-empty
                // Fouten list decides the optional columns. The break makes this run once, since
                // adding an existing column name again throws.
                if (ControlesXml.SelectSingleNode("Fouten") != null)
                {
                    if (ControlesXml.SelectSingleNode("Fouten").HasChildNodes)
                    {
                        // This pass has to finish before the row loop, because a row cannot be
                        // given a value for a column the table does not have yet.
                        if (ControlesXml.SelectSingleNode("Fouten").ChildNodes[0].SelectSingleNode("Dll") != null) { Features.Columns.Add("Dll", typeof(string)); }
                        if (ControlesXml.SelectSingleNode("Fouten").ChildNodes[0].SelectSingleNode("LocalID") != null) {Features.Columns.Add("FoutID", typeof(int));}
                        break;
                    }
                }
            }

            foreach (XmlNode ControlesXml in feCollectionDoc.SelectSingleNode("/ControleDeellevering/Controles").ChildNodes)
            {
                // Text, whitespace and comment nodes among the Controles children are skipped.
                // Element children must carry both attributes, or reading Value throws.
                if (ControlesXml.NodeType != XmlNodeType.Element) continue;
                string KwaliteitsType = ControlesXml.Attributes["KwaliteitsType"].Value;
                string KwaliteitsToets = ControlesXml.Attributes["KwaliteitsToets"].Value;

                if (ControlesXml.SelectSingleNode("Fouten") != null)
                {
                    foreach (XmlNode FeatureXml in ControlesXml.SelectSingleNode("Fouten").ChildNodes)
                    {
                        if (FeatureXml.NodeType == XmlNodeType.Element)
                        {
                            string StatusControle = FeatureXml.SelectSingleNode("StatusControle").InnerText;

                            // Errors whose StatusControle starts with "verwijderd", in any letter
                            // case because of ToLower, never reach the table.
                            if (StatusControle.ToLower().StartsWith("verwijderd"))
                            {
                                continue;
                            }

                            FeatureDataRow feature = Features.NewRow();

                            // IDN is filled from the FoutID child. If FoutID is missing or not an
                            // integer, an exception is thrown that aborts the whole parse.
                            feature["IDN"] = int.Parse(FeatureXml.SelectSingleNode("FoutID").InnerText);

                            feature["KwaliteitsType"] = KwaliteitsType;
                            feature["KwaliteitsToets"] = KwaliteitsToets;
                            feature["FoutType"] = FeatureXml.Attributes["xsi:type"].Value;
                            feature["Automatisch"] = bool.Parse(FeatureXml.SelectSingleNode("Automatisch").InnerText);
                            feature["StatusControle"] = StatusControle;
                            feature["OmschrijvingTest"] = FeatureXml.SelectSingleNode("OmschrijvingTest").InnerText;
                            // Falls back through Entiteit, Entiteit1, Tabel and then an empty
                            // string, so parsed rows never leave this column DBNull. E_IDN and
                            // E_TPC below follow the same pattern.
                            if (FeatureXml.SelectSingleNode("Entiteit") != null)
                                feature["Entiteit"] = FeatureXml.SelectSingleNode("Entiteit").InnerText;
                            else if (FeatureXml.SelectSingleNode("Entiteit1") != null)
                                feature["Entiteit"] = FeatureXml.SelectSingleNode("Entiteit1").InnerText;
                            else if (FeatureXml.SelectSingleNode("Tabel") != null)
                                feature["Entiteit"] = FeatureXml.SelectSingleNode("Tabel").InnerText;
                            else
                                feature["Entiteit"] = "";

                            if (FeatureXml.SelectSingleNode("IDN") != null)
                                feature["E_IDN"] = FeatureXml.SelectSingleNode("IDN").InnerText;
                            else if (FeatureXml.SelectSingleNode("IDN1") != null)
                                feature["E_IDN"] = FeatureXml.SelectSingleNode("IDN1").InnerText;
                            else
                                feature["E_IDN"] = "";

                            if (FeatureXml.SelectSingleNode("TPC") != null)
                                feature["E_TPC"] = FeatureXml.SelectSingleNode("TPC").InnerText;
                            else
                                feature["E_TPC"] = "";

                            feature["Verduidelijking"] = FeatureXml.SelectSingleNode("Verduidelijking").InnerText;
                            // Bemerking has no fallback and stays DBNull when the element is
                            // absent.
                            if (FeatureXml.SelectSingleNode("Bemerking") != null)
                                feature["Bemerking"] = FeatureXml.SelectSingleNode("Bemerking").InnerText;

                            // The text is stored into an int column, which relies on the table
                            // converting it. Text that is not numeric makes the assignment throw.
                            feature["Versie"] = FeatureXml.SelectSingleNode("Versie").InnerText;

                            // These assignments need the columns from the first pass. An error
                            // element with Dll or LocalID only works if the first inspected error
                            // element had them too.
                            if (FeatureXml.SelectSingleNode("Dll") != null) { feature["Dll"] = FeatureXml.SelectSingleNode("Dll").InnerText; }
                            if (FeatureXml.SelectSingleNode("LocalID") != null) { feature["FoutID"] = FeatureXml.SelectSingleNode("LocalID").InnerText; }

                            // Every error element needs a Geometrie child. An empty one leaves the
                            // row without a geometry and with X and Y unset.
                            XmlNode geomXml = FeatureXml.SelectSingleNode("Geometrie");
                            Geometry geom;

                            if (geomXml.HasChildNodes)
                            {
                                // Each child of Polygon/outerBoundaryIs/LinearRing is read as a
                                // vertex from its X and Y children. They are parsed with the
                                // invariant culture, so "12.5" means the same under every locale.
                                // Only the outer ring is read. Any other geometry is parsed as
                                // well-known text taken from the element's inner text.
                                if (geomXml.SelectSingleNode("Polygon") != null)
                                {
                                    Collection<SharpMap.Geometries.Point> verts = new Collection<SharpMap.Geometries.Point>();
                                    //Get coordinates from gml-file.
                                    foreach (XmlNode ic in geomXml.SelectSingleNode("Polygon/outerBoundaryIs/LinearRing"))
                                        verts.Add(new SharpMap.Geometries.Point(double.Parse(ic.SelectSingleNode("X").InnerText, System.Globalization.CultureInfo.InvariantCulture), double.Parse(ic.SelectSingleNode("Y").InnerText, System.Globalization.CultureInfo.InvariantCulture)));

                                    LinearRing outerRing = new LinearRing(verts);
                                    geom = new SharpMap.Geometries.Polygon(outerRing);
                                }
                                else
                                { geom = SharpMap.Geometries.Geometry.GeomFromText(geomXml.InnerText); }

                                feature.Geometry = geom;
                                // X and Y hold display coordinates: the centroid for polygons, the
                                // start point for lines, and the point itself for points. Other
                                // geometry types leave both DBNull. With "#.00", 1234.567 becomes
                                // "1234.57" and 0.5 becomes ".50", using the current culture's
                                // decimal separator.
                                if (geom is SharpMap.Geometries.Polygon)
                                {
                                    feature["X"] = ((SharpMap.Geometries.Polygon)geom).Centroid.X.ToString("#.00");
                                    feature["Y"] = ((SharpMap.Geometries.Polygon)geom).Centroid.Y.ToString("#.00");
                                }
                                else if (geom is SharpMap.Geometries.LineString)
                                {
                                    feature["X"] = ((SharpMap.Geometries.LineString)geom).StartPoint.X.ToString("#.00");
                                    feature["Y"] = ((SharpMap.Geometries.LineString)geom).StartPoint.Y.ToString("#.00");
                                }
                                else if (geom is SharpMap.Geometries.Point)
                                {
                                    feature["X"] = ((SharpMap.Geometries.Point)geom).X.ToString("#.00");
                                    feature["Y"] = ((SharpMap.Geometries.Point)geom).Y.ToString("#.00");
                                }

                            }
                            // The row is added only after all its columns and its geometry are
                            // set.
                            Features.AddRow(feature);
                        }
                    }

                }
            }
            return Features;
        }

        /// <summary>
        /// Skips rows with a null or empty geometry and then compares bounding boxes only. A shape
        /// is returned when its box meets bbox, even if the shape itself does not.
        /// </summary>
        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            Collection<Geometry> geoms = new Collection<Geometry>();
            for (int i = 0; i < _Features.Count; i++)
                if (_Features[i].Geometry != null)
                    if (!_Features[i].Geometry.IsEmpty())
                        if (_Features[i].Geometry.GetBoundingBox().Intersects(bbox))
                            geoms.Add(_Features[i].Geometry);
            return geoms;
        }
        /// <summary>
        /// Uses the same filter as GetGeometriesInView but returns row indices as uint. They match
        /// GetFeature and GetGeometryByID only until Reload or until rows are added.
        /// </summary>
        public Collection<uint> GetObjectIDsInView(BoundingBox bbox)
        {            
            Collection<uint> objectlist = new Collection<uint>();
            for (int i = 0; i < _Features.Count; i++)
                if (_Features[i].Geometry != null) 
                    if (!_Features[i].Geometry.IsEmpty())
                        if (_Features[i].Geometry.GetBoundingBox().Intersects(bbox)) 
                            objectlist.Add((uint)i);
            return objectlist;
        }
        /// <summary>
        /// Casts oid to int and indexes the table directly, with no range check.
        /// </summary>
        public SharpMap.Geometries.Geometry GetGeometryByID(uint oid)
        {
            return _Features[(int)oid].Geometry;
        }

        /// <summary>
        /// Tests each geometry for exact intersection with geom, not just box overlap. Matching
        /// rows are copied into a table with the same schema, which is added to ds as a new table.
        /// </summary>
        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            FeatureDataTable myTable = _Features.Clone();
            for (int i = 0; i < _Features.Count; i++)
            {
                if (_Features[i].Geometry != null)
                    if (geom.Intersects(_Features[i].Geometry))
                    {
                        FeatureDataRow myRow = myTable.NewRow();
                        // ItemArray copies the column values only. The geometry is set through its
                        // own property, so it is copied on the next line.
                        myRow.ItemArray = _Features[i].ItemArray;
                        myRow.Geometry = _Features[i].Geometry;
                        myTable.AddRow(myRow);
                    }
            }
            ds.Tables.Add(myTable);
        }

        /// <summary>
        /// Box-only variant: unlike GetGeometriesInView it does not skip empty geometries, only
        /// null ones.
        /// </summary>
        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {
            FeatureDataTable myTable = _Features.Clone();

            for (int i = 0; i < _Features.Count; i++)
            {
                if (_Features[i].Geometry != null)
                    if (bbox.Intersects(_Features[i].Geometry.GetBoundingBox()))
                    {
                        FeatureDataRow myRow = myTable.NewRow();
                        myRow.ItemArray = _Features[i].ItemArray;
                        myRow.Geometry = _Features[i].Geometry;
                        myTable.AddRow(myRow);
                    }
            }
            ds.Tables.Add(myTable);
        }
        public int GetFeatureCount()
        {
            return _Features.Count;
        }

        public FeatureDataRow GetFeature(uint RowID)
        {
            return _Features[(int)RowID];
        }
        /// <summary>
        /// Returns null for an empty table, and also when no row has a non-empty geometry.
        /// Otherwise it builds the union of all boxes by repeated Join.
        /// </summary>
        public SharpMap.Geometries.BoundingBox GetExtents()
        {
            if (_Features.Count == 0)
                return null;

            Geometries.BoundingBox box = null;
            for (int i = 0; i < _Features.Count; i++)
                if (_Features[i].Geometry != null)
                    if (!_Features[i].Geometry.IsEmpty())
                        box = box == null? _Features[i].Geometry.GetBoundingBox()
                            : box.Join(_Features[i].Geometry.GetBoundingBox());
            return box;
        }


        /// <summary>
        /// The data lives in memory after parsing, so there is no connection. That is why Open and
        /// Close do nothing and IsOpen is always true.
        /// </summary>
        public string ConnectionID
        {
            get{ return string.Empty;}

        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public bool IsOpen
        {
            get { return true; }
        }

        public int SRID
        {
            get { return _SRID; }
            set { _SRID = value; }
        }

        /// <summary>
        /// Only drops the table reference. Any later query dereferences a null _Features.
        /// </summary>
        public void Dispose() { _Features = null; }

        /// <summary>
        /// Only the geometry is set, so IDN and every other column stay DBNull. The new row's index
        /// is the old count, and rows added this way are lost on Reload.
        /// </summary>
        public void AddFeature(SharpMap.Geometries.Geometry geometry)
        {
            SharpMap.Data.FeatureDataRow fdr = _Features.NewRow();
            fdr.Geometry = geometry;
            _Features.AddRow(fdr);
        }
        /// <summary>
        /// Same as above, but it also fills IDN with the given value.
        /// </summary>
        public void AddFeature(SharpMap.Geometries.Geometry geometry, int idn)
        {
            SharpMap.Data.FeatureDataRow fdr = _Features.NewRow();
            fdr.Geometry = geometry;
            fdr["IDN"] = idn;
            _Features.AddRow(fdr);
        }
    }
}
