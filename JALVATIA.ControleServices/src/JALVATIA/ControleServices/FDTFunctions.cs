/*
 * Loads shapefile, DXF and XML sources into SharpMap FeatureDataTables, filters them by attribute
 * expressions and spatial relations, combines tables as row sets, buffers and dissolves their
 * geometries, and writes results back as shapefiles. Each geometry step converts the SharpMap
 * geometry to NetTopologySuite, runs the NTS operation and converts the result back. Many methods
 * build their output the same way: they clone the input table's schema and copy rows through
 * NewRow, ItemArray and Geometry, so results keep the input columns. The add, subtract and dedup
 * helpers all use FeatureDataRowEqual to decide row identity. The workflow methods near the end
 * chain these pieces: load tables from a directory, buffer, intersect, dissolve, then write a new
 * shapefile beside the inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;


using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;

using NetTopologySuite.Geometries;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// Every member is static and no fields are kept, so calls share nothing but the files they
    /// read and write.
    /// </summary>
    public class FDTFunctions
    {
        #region filters

        /// <summary>
        /// Passes an empty attribute expression, which SelectByAttributes treats as no attribute
        /// filter, so every feature of entityA is tested against the location expression.
        /// </summary>
        public static FeatureDataTable SelectByLocation(string entityA, string locationExpression)
        {
            return SelectByAttributesAndByLocation(entityA, "", locationExpression);
        }
        /// <summary>
        /// locationExpression must have three ';'-separated parts: the relation type, the path of
        /// entity B and a buffer distance; any other count returns null. Example: "binnen;d\b;5"
        /// gives relateType "binnen", entityB "d\b" and bufferSize 5. Double.Parse follows the
        /// current culture and throws on a non-numeric third part. Both entities are read as
        /// shapefiles. A is filtered by selectExpression first, and a null A returns null, while a
        /// missing B reaches SelectByLocation as null.
        /// </summary>
        public static FeatureDataTable SelectByAttributesAndByLocation(string entityA, string selectExpression, string locationExpression)
        {
            double bufferSize;
            FeatureDataTable fdtAComplete, fdtBComplete;
            string[] parts = locationExpression.Split(';');
            if (parts.Length != 3) return null;
            string relateType = parts[0], entityB = parts[1];
            bufferSize = Double.Parse(parts[2]);

            fdtAComplete = SelectByAttributes (entityA, ItemType.Shape, selectExpression);
            if (fdtAComplete == null) return null;
            fdtBComplete = FDTFunctions.SelectByAttributes(entityB, ItemType.Shape, "");

            return SelectByLocation(fdtAComplete, fdtBComplete, relateType, bufferSize);
        }
        #endregion
        #region select
        /// <summary>
        /// Keeps rows of completeFdtA according to location, compared case-insensitively. "binnen"
        /// keeps a row when its buffered geometry intersects some B geometry that is not equal to
        /// its own; "buiten" keeps it when none does; any other value yields an empty table with
        /// A's schema. Candidates come from a bounding-box query on B and are then confirmed with
        /// an exact NTS Intersects test against the buffered geometry.
        /// </summary>
        public static FeatureDataTable SelectByLocation(FeatureDataTable completeFdtA, FeatureDataTable completeFdtB, string location, double bufferSize)
        {
            Geometry geomNTSA, bufferedGeom, geomNTSB;
            bool found = false;
            FeatureDataTable result = completeFdtA.Clone();
            FeatureDataRow newRow;
            SharpMap.Geometries.Geometry bufferedGeomSharpMap;

            foreach (FeatureDataRow fa in completeFdtA)
            {
                geomNTSA = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fa.Geometry, GeometryFactory.Default);

                // A zero buffer uses the geometry unchanged; otherwise NTS Buffer is tried first
                // and, if it throws, GeometryFunctions.AddBuffer is used instead.
                if (bufferSize == 0) bufferedGeom = geomNTSA;
                else
                {
                    try
                    {
                        bufferedGeom = geomNTSA.Buffer(bufferSize);
                    }
                    catch
                    {
                        bufferedGeom = GeometryFunctions.AddBuffer(geomNTSA, bufferSize);
                    }
                }

                bufferedGeomSharpMap = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(bufferedGeom);
                // A fresh FeatureDataSet is made for each A row, because ExecuteIntersectionQuery
                // writes its hits into the set it is given and Tables[0] must hold only this row's
                // candidates.
                FeatureDataSet fds = new FeatureDataSet();

                if (completeFdtB != null)
                {
                    // B is wrapped in a new in-memory provider for each A row so the bounding-box
                    // query can run against the table. The query box is the envelope of the
                    // buffered A geometry, so it only narrows the candidates and the exact test
                    // below decides.
                    VectorLayer layerB = new VectorLayer("otherVectorlayer");
                    FeatureDataTableProvider ftableprovDetails = new FeatureDataTableProvider(completeFdtB);
                    layerB.DataSource = ftableprovDetails;
                    layerB.DataSource.ExecuteIntersectionQuery(bufferedGeomSharpMap.GetBoundingBox(), fds);
                    
                    //empty feature set
                    if (fds.Tables[0].Count == 0)
                        found = false;
                    
                    foreach (FeatureDataRow intersectingBuffer in fds.Tables[0])
                    {
                        found = false;
                        geomNTSB = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(intersectingBuffer.Geometry, GeometryFactory.Default);

                        try
                        {
                            // Skipping a candidate equal to the A geometry stops a feature from
                            // matching itself when A and B come from the same layer. An exception
                            // from Equals is swallowed, and that candidate is then tested
                            // normally.
                            if (geomNTSA.Equals(geomNTSB)) continue;
                        }
                        catch
                        {
                        }
                        if (bufferedGeom.Intersects(geomNTSB))
                            found = true;

                        // The "binnen" row is added at the first hit, and the break below stops
                        // further candidates, so one A row cannot be added twice.
                        if (found && location.ToLower() == "binnen")
                        {
                            newRow = result.NewRow();
                            newRow.Geometry = fa.Geometry;
                            newRow.ItemArray = fa.ItemArray;

                            result.AddRow(newRow);
                        }
                        if (found)
                            break;
                    }
                }
                else
                    found = false;

                // found is false here when B is null, when the query returned no candidates, or
                // when no candidate intersected; those are the cases in which a "buiten" row is
                // kept.
                if (!found && location.ToLower() == "buiten")
                {
                    newRow = result.NewRow();
                    newRow.Geometry = fa.Geometry;
                    newRow.ItemArray = fa.ItemArray;
                    
                    result.AddRow(newRow);
                }
            }
            return result;
        }

        /// <summary>
        /// Selects all the rows in the specified table where the column specified and the value specified match
        /// </summary>
        /// <param name="fdt">The table to select from</param>
        /// <param name="fieldName">The column name to search in</param>
        /// <param name="fieldValue">The value to look for</param>
        /// <returns>A FeatureDataTable</returns>
        public static FeatureDataTable Select(FeatureDataTable fdt, string fieldName, string fieldValue)
        {
            FeatureDataRow fdr;
            FeatureDataTable fdtResult = null;
            fdtResult = fdt.Clone();
            foreach (FeatureDataRow fa in fdt)
            {
                // The comparison uses ToString output and is exact and case-sensitive, so an
                // integer value 3 matches "3" but not "3.0". An unknown fieldName makes the
                // indexer throw.
                if (fa[fieldName].ToString() == fieldValue)
                {
                    fdr = fdtResult.NewRow();
                    fdr.ItemArray = fa.ItemArray;
                    fdr.Geometry = fa.Geometry;
                    fdtResult.AddRow(fdr);
                }
            }
            return fdtResult;
        }

        /// <summary>
        /// Opens the file as a shapefile or DXF layer, adding the extension when it is missing, and
        /// returns null for any other item type. When the source has features, the whole layer is
        /// read, filtered with the DataTable.Select expression and copied into a table with the
        /// same schema. A source without features returns null, and an invalid expression throws.
        /// </summary>
        public static FeatureDataTable Select(string fileName, ItemType itemType, string selectExpression)
        {
            FeatureDataSet fdsResult = new FeatureDataSet();
            VectorLayer vlayer = new VectorLayer("LayerToBeQueried");
            FeatureDataRow[] filteredRows = null;
            FeatureDataRow newRow;
            FeatureDataTable fdtResult = null;

            switch (itemType)
            {
                case ItemType.Shape:
                    try
                    {
                        vlayer.DataSource = 
                            new ShapeFile(fileName.EndsWith(".shp") ? fileName : fileName + ".shp");
                    }
                    catch
                    {
                        throw;
                    }
                    break;
                case ItemType.DXF:
                    try
                    {
                        vlayer.DataSource = 
                            new DxfProvider(fileName.EndsWith(".dxf") ? fileName : fileName + ".dxf");
                    }
                    catch
                    {
                        throw;
                    }
                    
                    break;
                default:
                    return null;
            }

            if (vlayer.DataSource.GetFeatureCount() > 0)
            {
                vlayer.DataSource.Open();

                // Querying with the layer's own envelope returns every feature of the source.
                vlayer.DataSource.ExecuteIntersectionQuery(vlayer.Envelope, fdsResult);

                vlayer.DataSource.Close();

                try
                {
                    filteredRows = (FeatureDataRow[])(fdsResult.Tables[0]).Select(selectExpression);
                }
                catch
                {
                    throw;
                }

                // The result is cloned from the queried table so the copied rows match its
                // columns.
                fdtResult = fdsResult.Tables[0].Clone();

                foreach (FeatureDataRow fdr in filteredRows)
                {
                    newRow = fdtResult.NewRow();
                    newRow.ItemArray = fdr.ItemArray;
                    newRow.Geometry = fdr.Geometry;
                    fdtResult.AddRow(newRow);
                }
            }
            return fdtResult;
        }

        /// <summary>
        /// A null or empty expression returns the input table itself, not a copy, so changes to the
        /// result also change fdt. Otherwise matching rows are copied into a clone. Any exception,
        /// including one from a malformed expression or an unknown column, gives a null result
        /// instead of propagating.
        /// </summary>
        public static FeatureDataTable SelectByAttributes(FeatureDataTable fdt, string selectExpression)
        {
            
            FeatureDataRow[] filteredRows = null;
            FeatureDataRow newRow;
            FeatureDataTable fdtResult = null;
            
            if (selectExpression == null || selectExpression == "")
            {
                fdtResult = fdt;
            }
            else
            try
            {
                filteredRows = (FeatureDataRow[])fdt.Select(selectExpression);
                
                fdtResult = fdt.Clone();
                
                foreach (FeatureDataRow fdr in filteredRows)
                {
                    newRow = fdtResult.NewRow();
                    newRow.ItemArray = fdr.ItemArray;
                    newRow.Geometry = fdr.Geometry;
                    
                    fdtResult.AddRow(newRow);
                }
            }
            catch
            {
                return null;
            }
            return fdtResult;
        }

        /// <summary>
        /// Returns null when the file of the type (.shp, .dxf or .xml) does not exist. It also
        /// returns null when the source has no features or the expression is invalid.
        /// </summary>
        public static FeatureDataTable SelectByAttributes(string fileName, ItemType itemType, string selectExpression)
        {
            // The extension checked for existence follows the item type: ".dxf" for DXF, ".xml"
            // for FoutenXML and ".shp" for every other type. A type outside the three cases ends
            // at the default branch with null.
            string extension = itemType == ItemType.DXF ? ".dxf" : itemType == ItemType.FoutenXML ? ".xml" : ".shp";
            if (!File.Exists(fileName.EndsWith (extension) ? fileName : fileName + extension))
                return null;
            FeatureDataRow newRow;
            FeatureDataTable fdtSelection = null;

            FeatureDataTable fdtComplete;
            int completeFeatureCount, i;
            VectorLayer vlayer = new VectorLayer("LayerToBeQueried");
            IProvider iprov;
            FeatureDataRow fdr;
            
            switch (itemType)
            {
                case ItemType.Shape:
                    try
                    {
                        vlayer.DataSource =
                            new ShapeFile(fileName.EndsWith(".shp") ? fileName : fileName + ".shp");
                    }
                    catch
                    {
                        throw;
                    }
                    break;
                case ItemType.DXF:
                    try
                    {
                        vlayer.DataSource =
                            new DxfProvider(fileName.EndsWith(".dxf") ? fileName : fileName + ".dxf");
                    }
                    catch
                    {
                        throw;
                    }
                    break;
                case ItemType.FoutenXML:
                    try
                    {
                        vlayer.DataSource = 
                    
                        new FoutXmlProvider(
                            fileName.EndsWith(".xml") ? fileName : fileName + ".xml");
                    }
                    catch
                    {
                        throw;
                    }
                    break;
                default:
                    return null;
            }

            // Features are read one by one through GetFeature with indices 0 to count-1, and the
            // table schema is taken from feature 0's table, so every feature's ItemArray has to
            // fit that schema.
            completeFeatureCount = vlayer.DataSource.GetFeatureCount();
            if (completeFeatureCount > 0)
            {
                vlayer.DataSource.Open();

                iprov = vlayer.DataSource;
                fdtComplete = (FeatureDataTable)vlayer.DataSource.GetFeature(0).Table.Clone();
                
                for (i = 0; i < completeFeatureCount; i++)
                {
                    newRow = fdtComplete.NewRow();
                    fdr = iprov.GetFeature((uint) i);
                    newRow.ItemArray = fdr.ItemArray;
                    newRow.Geometry = fdr.Geometry;
                    fdtComplete.AddRow(newRow);
                }

                vlayer.DataSource.Close();

                // The complete table is handed to the table overload, so an empty expression
                // returns this freshly built table and an invalid one returns null.
                fdtSelection = SelectByAttributes(fdtComplete, selectExpression);
            }
            return fdtSelection;
        }

        /// <summary>
        /// intersectionMatrices is upper-cased and split on commas, so "t*f,ff*" becomes the two
        /// patterns "T*F" and "FF*". relateType "relate" (exact and case-sensitive) calls
        /// GRBFeatureDataTable.SelectByTopology; any other value calls SelectInverseByTopology.
        /// Merging into an empty clone of fdtA copies the returned rows into a table with fdtA's
        /// schema; the first table is empty, so no row is dropped as a duplicate. A null fdtA
        /// returns null.
        /// </summary>
        public static FeatureDataTable SelectByTopology(DirectoryInfo workingDirectory, FeatureDataTable fdtA, FeatureDataTable fdtB, string relateType, string intersectionMatrices)
        {
            if (fdtA == null) return null;
            FeatureDataTable fdtSelection;
            GRBFeatureDataTable grbA = new GRBFeatureDataTable(fdtA);

            string[] relations = intersectionMatrices.ToUpper().Split(',');

            fdtSelection = fdtA.Clone();

            if (relateType == "relate")
                fdtSelection = AddFeatureDataTables(fdtSelection, grbA.SelectByTopology(workingDirectory, fdtB, relations));
            else
                fdtSelection = AddFeatureDataTables(fdtSelection, grbA.SelectInverseByTopology(workingDirectory, fdtB, relations));

            return fdtSelection;
        }

        /// <summary>
        /// Same as the overload above, but a null working directory is passed to
        /// GRBFeatureDataTable.
        /// </summary>
        public static FeatureDataTable SelectByTopology(FeatureDataTable fdtA, FeatureDataTable fdtB, string relateType, string intersectionMatrices)
        {
            if (fdtA == null) return null;
            FeatureDataTable fdtSelection;
            GRBFeatureDataTable grbA = new GRBFeatureDataTable(fdtA);

            string[] relations = intersectionMatrices.ToUpper().Split(',');

            fdtSelection = fdtA.Clone();

            if (relateType == "relate")
                fdtSelection = AddFeatureDataTables(fdtSelection, grbA.SelectByTopology(null, fdtB, relations));
            else
                fdtSelection = AddFeatureDataTables(fdtSelection, grbA.SelectInverseByTopology(null, fdtB, relations));

            return fdtSelection;
        }

        /// <summary>
        /// topologyExpressions holds ';'-separated expressions of the form
        /// entity.relate(relation,'matrices') or entity.inverse_relate(relation,'matrices').
        /// Expressions without a quote or without either keyword are skipped. The returned rows
        /// come from the entity B tables; entityA only supplies the directory in which B and the
        /// relation layer are read as shapefiles. Results of all expressions are merged with
        /// AddFeatureDataTables. Null is returned when no expression applies or when a B or
        /// relation layer cannot be loaded.
        /// </summary>
        public static FeatureDataTable SelectByTopology(string entityA, string topologyExpressions)
        {
            FeatureDataTable fdtResult = null;
            string relationType, entityB, attrExprB, attrExprRelation, matrices;
            string[] rules, parts;
            
            string[] expressions = topologyExpressions.Split(';');
            char[] separators = new char[2]{'=', '.'};
            for (int i = 0; i < expressions.Length; i++)    //per entityB
            {
                int firstQuoteIndex = expressions[i].IndexOf("'");
                if (firstQuoteIndex != -1)
                {
                    int lastQuoteIndex = expressions[i].LastIndexOf("'");
                    // matrices is the text between the first and the last quote, so the pattern
                    // list itself may contain commas.
                    matrices = expressions[i].Substring(firstQuoteIndex + 1, lastQuoteIndex - firstQuoteIndex - 1).Trim();

                    if (expressions[i].ToLower().Contains(".relate"))
                    {
                        entityB = expressions[i].ToLower().Substring(0, expressions[i].ToLower().IndexOf(".relate")).Trim();
                        // One character after ".relate" is skipped, and the name ends two
                        // characters before the first quote. Example: "wvb.relate(wbn,'t*f')"
                        // gives entityB "wvb", relationType "wbn" and matrices "t*f". The
                        // expression is lower-cased first, so file names are used in lower case.
                        relationType = expressions[i].ToLower().Substring(expressions[i].ToLower().IndexOf(".relate") + ".relate".Length + 1, firstQuoteIndex - expressions[i].ToLower().IndexOf(".relate") - ".relate".Length - 2).Trim();
                    }
                    else
                    {
                        // ".inverse_relate" does not contain ".relate", so this branch is reached
                        // only for the inverse form; the same offsets apply around the longer
                        // keyword.
                        if (!expressions[i].ToLower().Contains(".inverse_relate")) continue;
                        entityB = expressions[i].ToLower().Substring(0, expressions[i].ToLower().IndexOf(".inverse_relate")).Trim();
                        relationType = expressions[i].ToLower().Substring(expressions[i].ToLower().IndexOf(".inverse_relate") + ".inverse_relate".Length + 1, firstQuoteIndex - expressions[i].ToLower().IndexOf(".inverse_relate") - ".inverse_relate".Length - 2).Trim();
                    }

                    //split off attr=value expressions
                    attrExprB = "";
                    // An "=" in the entity part adds an attribute filter. The text is split on '='
                    // and '.', so "wvb.gvc=3,4" gives entity "wvb" and the expression "gvc in
                    // (3,4)". Only the first three pieces are used, so a value containing '.' is
                    // cut at that point.
                    if (entityB.Contains("="))
                    {
                        parts = entityB.Split(separators);
                        entityB = parts[0];
                        attrExprB = parts[1] + " in (" + parts[2] + ")";
                    }
                    attrExprRelation = "";
                    // The relation layer name accepts the same attr=value suffix, split the same
                    // way.
                    if (relationType.Contains("="))
                    {
                        parts = relationType.Split(separators);
                        relationType = parts[0];
                        attrExprRelation = parts[1] + " in (" + parts[2] + ")";
                    }
                    // The directory is entityA cut just before the last occurrence of entityB,
                    // with one separator character dropped: entityA d\wvb with entityB wvb gives
                    // d. If entityB does not occur in the lower-cased entityA, the Substring call
                    // throws.
                    string directoryNameA = entityA.Substring(0, entityA.ToLower().LastIndexOf(entityB) - 1).Trim(); 

                    //restrict using attr=value expression
                    FeatureDataTable fdtB =
                        SelectByAttributes(directoryNameA + "\\" + entityB, ItemType.Shape, attrExprB);
                    
                    // A missing, empty or unfilterable B layer ends the whole call with null and
                    // discards the results of earlier expressions.
                    if (fdtB == null) 
                        
                        return null;

                    FeatureDataTable fdtRelation =
                        SelectByAttributes(directoryNameA + "\\" + relationType, ItemType.Shape, attrExprRelation);

                    if (fdtRelation == null)
                        return null;
                    
                    GRBFeatureDataTable grbB = new GRBFeatureDataTable(fdtB);

                     
                    rules = matrices.ToUpper().Split(',');

                    // The result table takes its schema from the first B table loaded; later B
                    // tables are merged into it.
                    if (fdtResult == null)
                    {
                        fdtResult = fdtB.Clone();
                    }

                    // The keyword test is repeated on the lower-cased expression to choose between
                    // the relate and inverse-relate selection, with the relation table as the
                    // other side.
                    if (expressions[i].ToLower().Contains(".relate"))
                    {
                        fdtResult = AddFeatureDataTables(fdtResult, grbB.SelectByTopology(new DirectoryInfo (directoryNameA), fdtRelation, rules));
                    }
                    else
                    {
                        fdtResult = AddFeatureDataTables(fdtResult, grbB.SelectInverseByTopology(new DirectoryInfo(directoryNameA), fdtRelation, rules));
                    }
                 }   
             }
             return fdtResult;
         }

        #endregion
        #region fdt operations
        /// <summary>
        /// Returns a new table with every row of the first table, followed by each row of the
        /// second that has no FeatureDataRowEqual match in the first. Duplicates inside either
        /// input are kept. A null second table just gives a copy of the first. The schema comes
        /// from the first table, so second-table rows must fit its columns. The number of
        /// comparisons grows with the product of the two row counts.
        /// </summary>
        public static FeatureDataTable AddFeatureDataTables(FeatureDataTable FeatureDataTable1, FeatureDataTable FeatureDataTable2)
        {
            FeatureDataTable result = FeatureDataTable1.Clone();

            FeatureDataRow newRow;
            bool allColumnsEqual = false;

            foreach (FeatureDataRow fdr1 in FeatureDataTable1)
            {
                newRow = result.NewRow();
                newRow.ItemArray = fdr1.ItemArray;
                newRow.Geometry = fdr1.Geometry;
                result.AddRow(newRow);
            }

            if (FeatureDataTable2 != null)
                foreach (FeatureDataRow fdr2 in FeatureDataTable2)
                {
                    foreach (FeatureDataRow fdr1 in FeatureDataTable1)
                        if (allColumnsEqual = FeatureDataRowEqual(fdr1, fdr2)) break;

                    if (!allColumnsEqual)
                    {
                        newRow = result.NewRow();
                        newRow.ItemArray = fdr2.ItemArray;
                        newRow.Geometry = fdr2.Geometry;
                        result.AddRow(newRow);
                    }
                    allColumnsEqual = false;
                }
            return result;
        }

        /// <summary>
        /// Returns the rows of the first table that have no FeatureDataRowEqual match in the
        /// second, in their original order. Identical rows within the first table are kept or
        /// removed together. The second table must not be null.
        /// </summary>
        public static FeatureDataTable SubtractFeatureDataTables(FeatureDataTable FeatureDataTable1, FeatureDataTable FeatureDataTable2)
        {
            FeatureDataTable result = FeatureDataTable1.Clone();

            FeatureDataRow newRow;
            bool allColumnsEqual = false;
            foreach (FeatureDataRow fdr1 in FeatureDataTable1)
            {
                foreach (FeatureDataRow fdr2 in FeatureDataTable2)
                {
                    allColumnsEqual = FeatureDataRowEqual(fdr1, fdr2);
                    if (allColumnsEqual) break;
                }

                if (!allColumnsEqual)
                {
                    newRow = result.NewRow();
                    newRow.ItemArray = fdr1.ItemArray;
                    newRow.Geometry = fdr1.Geometry;
                    result.AddRow(newRow);
                }
                allColumnsEqual = false;
            }
            return result;
        }

        /// <summary>
        /// Two rows are equal when their attribute arrays have the same length and hold Equals
        /// values position by position, and their geometries are Equals when both are present. If
        /// either geometry is null, only the attributes decide. Equals is type-sensitive, so an
        /// Int32 5 and an Int64 5 in the same position differ.
        /// </summary>
        private static bool FeatureDataRowEqual(FeatureDataRow fdr1, FeatureDataRow fdr2)
        {
            SharpMap.Geometries.Geometry geom1 = fdr1.Geometry;
            SharpMap.Geometries.Geometry geom2 = fdr2.Geometry;
            if (geom1 != null && geom2 != null)
                if (!geom1.Equals(geom2))
                    return false;

            object[] oa1 = fdr1.ItemArray;
            object[] oa2 = fdr2.ItemArray;
            if (oa1.Length != oa2.Length) return false;
            for (int i = 0; i < oa2.Length; i++)
                if (!oa1[i].Equals(oa2[i]))
                    return false;
            return true;
        }
        #region eqt 3.0
        /// <summary>
        /// Produces one row per intersecting pair. For each fdt1 row, fdt2 candidates come from a
        /// bounding-box query, and each candidate that truly intersects contributes the NTS
        /// intersection geometry. The output table has no columns, so only geometry is carried; an
        /// fdt1 row touching three fdt2 features gives three rows.
        /// </summary>
        public static FeatureDataTable IntersectFeatures(FeatureDataTable fdt1, FeatureDataTable fdt2)
        {
            Geometry geomSelf, geomNear, geomInter;

            FeatureDataTable fdt = new FeatureDataTable();
            FeatureDataRow fdr;

            FeatureDataSet intersectingFeatures;

            // The provider over fdt2 is created once and reused for every query.
            VectorLayer vl = new VectorLayer("otherVectorlayer",
                new FeatureDataTableProvider(fdt2));

            FeatureDataTable intersectingDataRows;

            NetTopologySuite.Operation.Overlay.OverlayOp gOverlay;

            foreach (FeatureDataRow fdrOrig in fdt1)
            {
                geomSelf = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrOrig.Geometry, GeometryFactory.Default);

                intersectingFeatures = new FeatureDataSet();
                vl.DataSource.ExecuteIntersectionQuery(fdrOrig.Geometry.GetBoundingBox(), intersectingFeatures);
                intersectingDataRows = intersectingFeatures.Tables[0];
                foreach (FeatureDataRow drNear in intersectingDataRows)
                {
                    geomNear = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(drNear.Geometry, GeometryFactory.Default);
                    if (geomSelf.Intersects(geomNear))
                    {
                        gOverlay = new NetTopologySuite.Operation.Overlay.OverlayOp(geomSelf, geomNear);

                        geomInter = gOverlay.GetResultGeometry(
                            NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection);

                        fdr = fdt.NewRow();
                        fdr.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geomInter);
                        fdt.AddRow(fdr);
                    }
                }
            }
            return fdt;
        }

        /// <summary>
        /// Keeps the fdt1 rows whose geometry intersects at least one fdt2 geometry, with no
        /// tolerance and no self-exclusion. A null input returns an empty table, with fdt1's schema
        /// when fdt1 exists. The fdt2 geometries are converted again for each fdt1 row, up to the
        /// first hit.
        /// </summary>
        public static FeatureDataTable FindIntersectingFeatures(FeatureDataTable FeatureDataTable1, FeatureDataTable FeatureDataTable2)
        {
            FeatureDataTable result = FeatureDataTable1 != null ? FeatureDataTable1.Clone() : new FeatureDataTable();

            FeatureDataRow newRow;
            bool found = false;

            if (FeatureDataTable1 == null || FeatureDataTable2 == null)
                return result; //lege fdt returnen (result)

            foreach (FeatureDataRow fdr1 in FeatureDataTable1)
            {
                Geometry geom1 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr1.Geometry, new GeometryFactory());

                foreach (FeatureDataRow fdr2 in FeatureDataTable2)
                {
                    Geometry geom2 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr2.Geometry, new GeometryFactory());

                    if (found = geom1.Intersects(geom2)) break;
                }

                if (found)
                {
                    newRow = result.NewRow();
                    newRow.ItemArray = fdr1.ItemArray;
                    newRow.Geometry = fdr1.Geometry;
                    result.AddRow(newRow);
                }
                found = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the fdt1 rows that have a FeatureDataRowEqual match in fdt2; it keeps the rows
        /// that SubtractFeatureDataTables would drop.
        /// </summary>
        public static FeatureDataTable FindIdenticalFeatures(FeatureDataTable FeatureDataTable1, FeatureDataTable FeatureDataTable2)
        {
            FeatureDataTable result = FeatureDataTable1.Clone();

            FeatureDataRow newRow;
            bool allColumnsEqual = false;
            foreach (FeatureDataRow fdr1 in FeatureDataTable1)
            {
                foreach (FeatureDataRow fdr2 in FeatureDataTable2)
                {
                    allColumnsEqual = FeatureDataRowEqual(fdr1, fdr2);
                    if (allColumnsEqual) break;
                }

                if (allColumnsEqual)
                {
                    newRow = result.NewRow();
                    newRow.ItemArray = fdr1.ItemArray;
                    newRow.Geometry = fdr1.Geometry;
                    result.AddRow(newRow);
                }
                allColumnsEqual = false;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Copies the table without any row equal to the given row, so several identical rows are
        /// all removed.
        /// </summary>
        public static FeatureDataTable SubtractFeatureDataRowFromTable(FeatureDataTable FeatureDataTable, FeatureDataRow FeatureDataRow)
        {
            FeatureDataTable result = FeatureDataTable.Clone();

            FeatureDataRow newRow;
            bool allColumnsEqual = false;

            foreach (FeatureDataRow fdr in FeatureDataTable)
            {
                allColumnsEqual = FeatureDataRowEqual(fdr, FeatureDataRow);

                if (!allColumnsEqual)
                {
                    newRow = result.NewRow();
                    newRow.ItemArray = fdr.ItemArray;
                    newRow.Geometry = fdr.Geometry;
                    result.AddRow(newRow);
                }
                allColumnsEqual = false;
            }
            return result;
        }

        /// <summary>
        /// Changes and returns the table it is given, appending the row only when no equal row is
        /// already present. Callers use it as an insert that keeps the table free of duplicates.
        /// </summary>
        public static FeatureDataTable AddFeatureDataRowToTable(FeatureDataTable FeatureDataTable, FeatureDataRow FeatureDataRow)
        {
            FeatureDataRow newRow;
            bool allColumnsEqual = false;

            foreach (FeatureDataRow fdr in FeatureDataTable)
                if (allColumnsEqual = FeatureDataRowEqual(fdr, FeatureDataRow)) break;

            if (!allColumnsEqual)
            {
                newRow = FeatureDataTable.NewRow();
                newRow.ItemArray = FeatureDataRow.ItemArray;
                newRow.Geometry = FeatureDataRow.Geometry;
                FeatureDataTable.AddRow(newRow);
            }
            return FeatureDataTable;
        }

        /// <summary>
        /// Rebuilds each row in a clone; adding or removing rows in the result leaves the source
        /// table's rows as they are.
        /// </summary>
        public static FeatureDataTable CopyFeatureDataTable(FeatureDataTable FeatureDataTable)
        {
            FeatureDataTable result = FeatureDataTable.Clone();
            FeatureDataRow newRow;
            foreach (FeatureDataRow fdr in FeatureDataTable)
            {
                newRow = result.NewRow();
                newRow.ItemArray = fdr.ItemArray;
                newRow.Geometry = fdr.Geometry;
                result.AddRow(newRow);
            }
            return result;
        }
        #endregion
        #region eqt specific geometry functions
        /// <summary>
        /// Builds zones from wvb geometries. Each wvb is cut by the nearby swvb features buffered
        /// by 5 and kept if the remaining length exceeds 10. It is then replaced by a square-capped
        /// buffer sized from a wbn feature within tolerance. Zones are optionally clipped to tcz,
        /// dissolved into polygons, filtered by shape and area, and numbered with IDN from 1. Rows
        /// of fdtWvb get the cut geometry written back into them, so the caller's table changes.
        /// </summary>
        public static FeatureDataTable GenerateTelzones(FeatureDataTable fdtWvb, FeatureDataTable fdtSwvb, FeatureDataTable fdtWbn, FeatureDataTable fdtTcz)
        {
            FeatureDataTable fdt = new FeatureDataTable();

            // Columns.Add with only a name creates a string column; newFdrTelzone fills it with 0
            // through ItemArray.
            fdt.Columns.Add("IDN");
            // Buffer on a polygon buffers its exterior ring, so polygon swvb features become
            // 5-unit bands along their outlines rather than filled areas.
            FeatureDataTable fdtSwvbBuffered = Buffer(fdtSwvb, 5);

            FeatureDataRow newRow;
        
            Geometry geomWvb, geomWvbAccuBuff, geomSwvb;

            FeatureDataTable fdtSwvbNear;
            NetTopologySuite.Operation.Overlay.OverlayOp go;

            //for each wvb      
            foreach (FeatureDataRow fdrWvb in fdtWvb)
            {
                // This overload applies a 0.0015 tolerance and leaves out swvb geometries exactly
                // equal to the wvb geometry.
                fdtSwvbNear = FindIntersectingFeatures(fdtSwvbBuffered, fdrWvb);

                geomWvb = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrWvb.Geometry, new GeometryFactory());

                geomWvbAccuBuff = geomWvb;

                for (int i = 0; i < fdtSwvbNear.Rows.Count; i++)
                {
                    geomSwvb = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdtSwvbNear[i].Geometry, new GeometryFactory());
                    go = new NetTopologySuite.Operation.Overlay.OverlayOp(geomWvbAccuBuff, geomSwvb);

                    // Successive differences remove each nearby swvb band from the wvb geometry;
                    // geomWvbAccuBuff carries the running remainder.
                    geomWvbAccuBuff = go.GetResultGeometry(NetTopologySuite.Operation.Overlay.SpatialFunction.Difference);
                }
                // Length is the line length, or the perimeter for areal geometries; a remainder of
                // 10 or less produces no zone.
                if (geomWvbAccuBuff.Length > 10)
                {
                    // The row of the input table is modified here, so newFdrTelzone buffers the
                    // cut geometry.
                    fdrWvb.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geomWvbAccuBuff);

                    newRow = newFdrTelzone(fdt, fdtWbn, fdrWvb);
                    if (newRow != null)
                        fdt.AddRow(newRow);
                }
            }
            #region plakken telzones en fdtTcz
            Geometry intersection;
            if (fdtTcz != null && fdt.Count > 0)
            {
                // Both sides are merged into one geometry so that a single intersection clips all
                // zones to tcz. The table is then rebuilt as one row with IDN 0. MergeFeatures
                // reads row 0, so this is skipped when there are no zones.
                Geometry geomTelzone = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(MergeFeatures(fdt)[0].Geometry, GeometryFactory.Default);
                Geometry geomTcz = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(MergeFeatures(fdtTcz)[0].Geometry, GeometryFactory.Default);

                intersection = new NetTopologySuite.Operation.Overlay.OverlayOp(geomTelzone, geomTcz).GetResultGeometry(
                    NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection);

                fdt = new FeatureDataTable();
                fdt.Columns.Add("IDN");
                newRow = fdt.NewRow();
                newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(intersection);
                newRow["IDN"] = 0;
                fdt.AddRow(newRow);
            }
            #endregion

            #region dissolve telzones
            FeatureDataTable fdtDissolved;
            // Dissolving needs at least one row because the dissolve code reads row 0; an empty
            // set gives an empty clone.
            if (fdt.Count > 0)
                fdtDissolved = DissolveFeaturesToPolygon(fdt);
            else
                fdtDissolved = fdt.Clone();

            //postprocessing to skip small or narrow telzones
            int computedTZCounter = 1;
            int compactness;
            Geometry geomDissolved;
            FeatureDataRow newdr;

            FeatureDataTable fdtadd = fdtDissolved.Clone();
            foreach (FeatureDataRow fdrDissolved in fdtDissolved)
            {
                geomDissolved = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrDissolved.Geometry, new GeometryFactory());

                // compactness is perimeter squared divided by area, truncated to int. A 10 by 10
                // square gives 40*40/100 = 16 and is dropped. A 40 by 5 rectangle gives 90*90/200
                // = 40.5, stored as 40, and with its area of 200 it is kept.
                compactness = (int)(geomDissolved.Length * geomDissolved.Length / geomDissolved.Area);
                if (compactness >= 20 && geomDissolved.Area >= 20)
                {
                    newdr = fdtadd.NewRow();
                    // IDN counts the kept zones from 1 upward, so the numbering has no gaps when
                    // shapes are dropped.
                    newdr["IDN"] = computedTZCounter;
                    newdr.Geometry = fdrDissolved.Geometry;

                    fdtadd.AddRow(newdr);
                    computedTZCounter++;
                }
            }
            return fdtadd;
            #endregion
        }

        /// <summary>
        /// Returns null when no wbn feature lies within tolerance of the wvb geometry. Otherwise
        /// the first such wbn is used: the wvb geometry is buffered by 20 plus its distance to that
        /// wbn, with square end caps. A wbn 3 units away gives a 23-unit buffer, and a touching one
        /// gives 20. ItemArray { 0 } fills the single IDN column.
        /// </summary>
        private static FeatureDataRow newFdrTelzone(FeatureDataTable fdtTelzones, FeatureDataTable fdtWbn, FeatureDataRow fdrWvb)
        {
            FeatureDataRow newRowTelzone = null;

            FeatureDataTable fdtWbnNear = FDTFunctions.FindIntersectingFeatures(fdtWbn, fdrWvb);

            if (fdtWbnNear.Rows.Count > 0)
            {
                Geometry geomWvb = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrWvb.Geometry, new GeometryFactory());
                Geometry geomWbn = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdtWbnNear[0].Geometry, new GeometryFactory());

                double distance = geomWvb.Distance(geomWbn);

                newRowTelzone = fdtTelzones.NewRow();
                newRowTelzone.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geomWvb.Buffer(20 + distance, NetTopologySuite.Operation.Buffer.EndCapStyle.Square));
                newRowTelzone.ItemArray = new object[] { 0 };
            }
            return newRowTelzone;
        }
        #region eqt 3.1 joined methods
        /// <summary>
        /// Keeps each gbg row whose geometry Covers at least one gvp geometry from a bounding-box
        /// query, stopping at the first such gvp. Rows are added through AddFeatureDataRowToTable,
        /// so a gbg row equal to one already kept is not added twice.
        /// </summary>
        public static FeatureDataTable GbgCoversGvp(FeatureDataTable fdtGbg, FeatureDataTable fdtGvp)
        {
            FeatureDataTable fdtGbgCoversGvp = fdtGbg.Clone();
            Geometry geomGbg, geomGvp;
            //overlap testen
            VectorLayer vl_gvp = new VectorLayer("GvpTpcLayer"
                ,new FeatureDataTableProvider(fdtGvp));

            FeatureDataSet fdsIntersectingFeatures;
            foreach (FeatureDataRow fdrGb in fdtGbg)
            {
                geomGbg = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrGb.Geometry, new GeometryFactory());

                // The gvp provider is opened and closed around each query, once per gbg row.
                vl_gvp.DataSource.Open();
                fdsIntersectingFeatures = new FeatureDataSet();
                vl_gvp.DataSource.ExecuteIntersectionQuery(fdrGb.Geometry.GetBoundingBox(), fdsIntersectingFeatures);
                vl_gvp.DataSource.Close();

                foreach (FeatureDataRow fdrGvp in fdsIntersectingFeatures.Tables[0])
                {
                    geomGvp = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrGvp.Geometry, new GeometryFactory());

                    if (geomGbg.Covers(geomGvp))
                    {
                        fdtGbgCoversGvp = AddFeatureDataRowToTable(fdtGbgCoversGvp, fdrGb);
                        break;
                    }
                }
            }
            return fdtGbgCoversGvp;
        }

        /// <summary>
        /// Lowers each feature by one dimension. Points are dropped; a line becomes two point rows
        /// for its start and end, both keeping its attributes; a polygon becomes one line through
        /// its boundary coordinates. Other geometry types, such as multi-part ones, give no rows.
        /// </summary>
        public static FeatureDataTable DimDown(FeatureDataTable fdt)
        {
            FeatureDataTable fdtResult = fdt.Clone();
            FeatureDataRow newRow;

            Geometry geomSelf;

            foreach (FeatureDataRow fdrSelf in fdt)
            {
                geomSelf = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrSelf.Geometry, GeometryFactory.Default);

                if (geomSelf is NetTopologySuite.Geometries.Point)
                    continue;

                if (geomSelf is NetTopologySuite.Geometries.LineString)
                {
                    newRow = fdtResult.NewRow();
                    newRow.ItemArray = fdrSelf.ItemArray;
                    newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(
                        ((NetTopologySuite.Geometries.LineString)geomSelf).
                        StartPoint);
                    fdtResult.AddRow(newRow);

                    newRow = fdtResult.NewRow();
                    newRow.ItemArray = fdrSelf.ItemArray;
                    newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(
                        ((NetTopologySuite.Geometries.LineString)geomSelf).
                        EndPoint);
                    fdtResult.AddRow(newRow);
                }
                else
                    if (geomSelf is NetTopologySuite.Geometries.Polygon)
                    {
                        newRow = fdtResult.NewRow();
                        newRow.ItemArray = fdrSelf.ItemArray;
                        newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(new NetTopologySuite.Geometries.LineString(((NetTopologySuite.Geometries.Polygon)geomSelf).Boundary.Coordinates));
                        fdtResult.AddRow(newRow);
                    }
            }
            return fdtResult;
        }
        #endregion
        #endregion
        #region merge and dissolve
        /// <summary>
        /// Returns null for a null or empty array. Otherwise the rows are copied into a clone of
        /// the first row's table, so each row has to fit that table's columns.
        /// </summary>
        public static FeatureDataTable ToFeatureDataTable(FeatureDataRow[] dr)
        {
            if (dr == null || dr.Length == 0)
                return null;

            FeatureDataTable result = ((FeatureDataTable)dr[0].Table).Clone();
            FeatureDataRow newRow;
            for (int i = 0; i < dr.Length; i++)
            {
                newRow = result.NewRow();
                newRow.ItemArray = dr[i].ItemArray;
                newRow.Geometry = dr[i].Geometry;
                result.AddRow(newRow);
            }
            return result;
        }

        /// <summary>
        /// Collects every geometry into one GeometryCollection and buffers it by 0, which in NTS
        /// unions the areal parts into one polygon or multipolygon. The result is a single row
        /// carrying the attributes of row 0, and an empty table fails at fdt[0]. Points and lines
        /// have no area, so a zero buffer leaves nothing of them.
        /// </summary>
        public static FeatureDataTable MergeFeatures(FeatureDataTable fdt)
        {
            ArrayList geometries = new ArrayList();
            Geometry geom, geomMerged;

            foreach (FeatureDataRow fdr in fdt)
            {
                geom = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, GeometryFactory.Default);
                geometries.Add(geom);
            }

            GeometryCollection collection = new GeometryCollection((Geometry[])geometries.ToArray(typeof(Geometry)));
            geomMerged = collection.Buffer(0);

            FeatureDataTable result = fdt.Clone();
            FeatureDataRow newRow = result.NewRow();
            newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geomMerged);
            newRow.ItemArray = fdt[0].ItemArray;
            result.AddRow(newRow);
            return result;
        }

        /// <summary>
        /// Dissolves without keeping the geometries that NTS cannot union.
        /// </summary>
        public static FeatureDataTable DissolveFeaturesToPolygon(FeatureDataTable fdt)
        {
            return dissolveFeaturesToPolygonRobust(fdt, false);
        }

        /// <summary>
        /// With allowAddNTSProblemGeoms true, geometries that still cannot be unioned after
        /// simplification are appended unchanged as extra rows.
        /// </summary>
        public static FeatureDataTable DissolveFeaturesToPolygonRobust(FeatureDataTable fdt, bool allowAddNTSProblemGeoms)
        {
            return dissolveFeaturesToPolygonRobust(fdt, allowAddNTSProblemGeoms);
        }

        /// <summary>
        /// The buffer-based dissolve is tried first. Any exception from it switches to the pairwise
        /// union in myDissolveFeatures, which keeps only Polygon parts when the union is a
        /// collection.
        /// </summary>
        private static FeatureDataTable dissolveFeaturesToPolygonRobust(FeatureDataTable fdt, bool allowAddNTSProblemGeoms)
        {
            try
            {
                return dissolveFeatures(fdt);
            }
            catch
            {
                return myDissolveFeatures(fdt, typeof(NetTopologySuite.Geometries.Polygon), allowAddNTSProblemGeoms);
            }
        }

        private static FeatureDataTable dissolveFeatures(FeatureDataTable fdt)
        {
            FeatureDataTable fdtMerged = MergeFeatures(fdt);
            // A merge that produced a single polygon is returned directly as the one-row result.
            if (fdtMerged[0].Geometry is SharpMap.Geometries.Polygon)
                return fdtMerged;

            FeatureDataTable result = fdt.Clone();
            // Any other result is treated as a collection, such as a multipolygon, and split into
            // one row per part. A result that is not a collection makes the cast throw, and the
            // robust wrapper then runs the fallback.
            GeometryCollection collection = (GeometryCollection)SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdtMerged[0].Geometry, GeometryFactory.Default);
            bool first = true;
            FeatureDataRow newRow;

            if (collection != null)
            {
                // GeometryCollectionEnumerator yields the collection itself before its parts, so
                // the first item is skipped. Each part row gets row 0's attributes.
                foreach (Geometry part in new GeometryCollectionEnumerator(collection))
                {
                    if (first)
                        first = false;
                    else
                    {
                        newRow = result.NewRow();
                        newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(part);
                        newRow.ItemArray = fdt[0].ItemArray;
                        result.AddRow(newRow);
                    }
                }
            }
            else
            {
                newRow = result.NewRow();
                newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(collection);
                newRow.ItemArray = fdt[0].ItemArray;
                result.AddRow(newRow);
            }
            return result;
        }

        /// <summary>
        /// Unions the rows pairwise in order, starting from row 0, and records the index of each
        /// row whose union throws instead of stopping. With allowAddNTSProblemGeoms true, those
        /// rows are retried after the main pass, simplified with growing tolerances, and any still
        /// failing are appended unchanged at the end; with it false they are left out. The union is
        /// split into parts of the target type, each carrying row 0's attributes. An empty table
        /// throws at fdt[0].
        /// </summary>
        private static FeatureDataTable myDissolveFeatures(FeatureDataTable fdt, Type target, bool allowAddNTSProblemGeoms)
        {
            FeatureDataTable result = fdt.Clone();
            NetTopologySuite.Operation.Overlay.OverlayOp overlay;
            Geometry union = null;
            Geometry accumulated, next;
            List<int> problemRows = new List<int>();
            FeatureDataRow newRow;

            accumulated = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdt[0].Geometry, GeometryFactory.Default);
            union = accumulated;

            int lastIndex = fdt.Rows.Count - 1;
            // The loop runs to Count-1 because it reads row i+1. A table with one row never enters
            // it, so union stays row 0's geometry.
            for (int i = 0; i < lastIndex; i++)
            {
                try
                {
                    next = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdt[i + 1].Geometry, GeometryFactory.Default);
                    overlay = new NetTopologySuite.Operation.Overlay.OverlayOp(accumulated, next);
                    union = overlay.GetResultGeometry(NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
                    accumulated = union;
                }
                catch
                {
                    problemRows.Add(i + 1);
                }
            }

            //retry problem geometries after simplifying them with growing tolerances
            if (problemRows.Count > 0 && allowAddNTSProblemGeoms)
            {
                List<int> solvedRows = new List<int>();
                // Nine tolerances from 0.001 to 1 are tried in order for each problem row, and the
                // first one whose simplified geometry unions without an exception is used.
                // Example: a row that fails at 0.001 and 0.005 but succeeds at 0.01 is merged in
                // simplified by 0.01.
                List<double> tolerances = new List<double> { 0.001, 0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5, 1 };

                foreach (int rowIndex in problemRows)
                {
                    next = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdt[rowIndex].Geometry, GeometryFactory.Default);
                    Geometry simplified;
                    bool solved = false;
                    int toleranceIndex = 0;

                    while (!solved && toleranceIndex < tolerances.Count)
                    {
                        try
                        {
                            simplified = NetTopologySuite.Simplify.TopologyPreservingSimplifier.Simplify(next, tolerances[toleranceIndex]);
                            overlay = new NetTopologySuite.Operation.Overlay.OverlayOp(accumulated, simplified);
                            union = overlay.GetResultGeometry(NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
                            accumulated = union;
                            solved = true;
                        }
                        catch
                        {
                            toleranceIndex++;
                        }
                    }
                    if (solved)
                        solvedRows.Add(rowIndex);
                }
                // Solved indices are removed only after the loop, because problemRows is being
                // enumerated above.
                foreach (int rowIndex in solvedRows)
                    problemRows.Remove(rowIndex);
            }

            bool first = true;
            // When the union is a collection, only parts whose exact type equals target are kept,
            // so lines and points produced by the union are dropped. A union that is not a
            // collection becomes one row, whatever its type.
            if (union is GeometryCollection)
            {
                foreach (Geometry part in new GeometryCollectionEnumerator((GeometryCollection)union))
                {
                    if (first)
                        first = false;
                    else if (part.GetType() == target)
                    {
                        newRow = result.NewRow();
                        newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(part);
                        newRow.ItemArray = fdt[0].ItemArray;
                        result.AddRow(newRow);
                    }
                }
            }
            else
            {
                newRow = result.NewRow();
                newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(union);
                newRow.ItemArray = fdt[0].ItemArray;
                result.AddRow(newRow);
            }

            // Rows that no tolerance could merge are added with their original geometry, so their
            // areas stay separate from the union.
            if (problemRows.Count > 0 && allowAddNTSProblemGeoms)
            {
                foreach (int rowIndex in problemRows)
                {
                    newRow = result.NewRow();
                    newRow.Geometry = fdt[rowIndex].Geometry;
                    newRow.ItemArray = fdt[0].ItemArray;
                    result.AddRow(newRow);
                }
            }
            return result;
        }
        #endregion
        #region eqt 4.0
        /// <summary>
        /// Returns the first GRB row whose geometry intersects the measurement geometry buffered by
        /// bufferSize, or null when none does. The buffer's envelope drives a bounding-box query,
        /// and each candidate is then confirmed with an exact Intersects test. The data source is
        /// opened and closed around the query.
        /// </summary>
        public static FeatureDataRow FindIntersectingGrbData(FeatureDataRow fdrControleMeting, VectorLayer completeGrbDataLayer, double bufferSize)
        {
            bool found = false;
            FeatureDataSet fdsBf;
            FeatureDataRow result = null;
            Geometry geom1, geom2;

            geom1 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrControleMeting.Geometry, new GeometryFactory());

            completeGrbDataLayer.DataSource.Open();
            fdsBf = new FeatureDataSet();
            SharpMap.Geometries.Geometry geomTest = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geom1.Buffer(bufferSize));
            completeGrbDataLayer.DataSource.ExecuteIntersectionQuery(geomTest.GetBoundingBox(), fdsBf);
            completeGrbDataLayer.DataSource.Close();

            foreach (FeatureDataRow fdr in fdsBf.Tables[0])
            {
                geom2 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, new GeometryFactory());
                if (geom1.Buffer(bufferSize).Intersects(geom2))
                {
                    result = fdr;
                    found = true;
                    break;
                    
                }
            }
            if (found) return result;
            return null;
        }
        #region eqt 4.0 joined methods
        #region geometry functions
        public static Geometry AddBuffer(Geometry geom, double buffer)
        {
            return AddBuffer(geom, buffer, NetTopologySuite.Operation.Buffer.EndCapStyle.Round);
        }

        /// <summary>
        /// For buffers above 2, the input is first simplified with tolerance 0.001 while keeping
        /// its topology; smaller buffers use it as it is. The work is done on a Copy. A polygon is
        /// buffered in parts once; if the first three X coordinates of that result are whole
        /// numbers within 1e-9, the original is re-simplified with tolerance 0.0001 and buffered
        /// again below. Example: X values 100, 105, 110 trigger the second pass, while 100.25 among
        /// them returns the first result. Other geometries go straight to AddBufferInParts.
        /// </summary>
        public static Geometry AddBuffer(Geometry originalGeometry, double buffer, NetTopologySuite.Operation.Buffer.EndCapStyle bufferstyle)
        {
            //try creating buffers in parts as from a certain bufferor length the bufferaction will fail
            //we increase the amount of parts by factor 2. This divides the distance with wich the buffer is increased by 2, so increasing the chance the buffering will succeed

            Geometry geomToBuffer = null;

            if (buffer > 2)
            {
                geomToBuffer = NetTopologySuite.Simplify.TopologyPreservingSimplifier.Simplify(originalGeometry, 1e-3);
            }
            else
                geomToBuffer = originalGeometry;

            Geometry geomCopy = geomToBuffer.Copy();

            if (geomCopy is LineString)
            {
                LineString ls = (LineString)geomCopy;

                // A line whose start point equals its end point has its end point's X shifted by
                // 1e-7 before buffering.
                if (ls.StartPoint.Equals(ls.EndPoint))
                    ls.EndPoint.X += 0.0000001;
            }
            if (geomCopy is NetTopologySuite.Geometries.Polygon)
            {
                geomCopy = AddBufferInParts(geomCopy, buffer, bufferstyle);
                
                // The whole-number test reads three coordinates of the buffered polygon, so the
                // result must have at least three.
                Coordinate[] cc = geomCopy.Coordinates;
                double precisionConstant = 0.000000001;
                bool allcoordsAreMeter = true;
                for(int i = 0;i<3;i++)
                    if (Math.Abs(Math.Floor(cc[i].X) - cc[i].X) > precisionConstant)
                        {
                            allcoordsAreMeter = false;
                            break;
                        }

                if (allcoordsAreMeter)
                {
                    geomCopy = NetTopologySuite.Simplify.TopologyPreservingSimplifier.Simplify(
                        originalGeometry, 1e-4);
                }
                else 
                    
                    return geomCopy;
            }
            return AddBufferInParts(geomCopy, buffer, bufferstyle);
        }

        /// <summary>
        /// Buffers in noParts successive steps of buffer/noParts, starting with one step. On an
        /// exception, the partial result is discarded, the input is restored and the step count
        /// doubles. A buffer of 10 is tried as 10, then 5+5, then four steps of 2.5, then eight of
        /// 1.25. If eight steps still fail, the unbuffered input is returned.
        /// </summary>
        private static Geometry AddBufferInParts(Geometry geomCopy, double buffer, NetTopologySuite.Operation.Buffer.EndCapStyle bufferstyle)
        {
            bool succeeded = false;
            int noParts = 1;

            Geometry result = geomCopy;
            while (!succeeded)
            {
                try
                {
                    for (int i = 1; i <= noParts; i++)
                    //repetitive buffering of geometry to get buffering effect of buffer meters
                    {
                        result = result.Buffer(buffer / noParts, bufferstyle);
                    }
                    succeeded = true;
                }
                catch
                {
                    if (noParts >= 8)   //tries with 1,2,4,8 parts. --> return geom as is
                        return geomCopy;

                    result = geomCopy;
                    noParts = noParts * 2;
                }
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Tolerance version: rows within 0.0015 of the row's geometry count as intersecting, and
        /// all matches are returned.
        /// </summary>
        public static FeatureDataTable FindIntersectingFeatures(FeatureDataTable fdt, FeatureDataRow fdr)
        {
            double bufferSize = 0.0015;

            return findIntersectingFeatures(fdt, fdr, bufferSize, false);
        }

        /// <summary>
        /// A zero buffer skips the tolerance test, so only geometries that truly intersect are
        /// returned.
        /// </summary>
        public static FeatureDataTable FindExactIntersectingFeatures(FeatureDataTable fdt, FeatureDataRow fdr)
        {
            double bufferSize = 0.0;

            return findIntersectingFeatures(fdt, fdr, bufferSize, false);
        }

        #region strictFDTMethods
        /// <summary>
        /// Stops at the first match within the 0.0015 tolerance and reports whether one was found.
        /// </summary>
        public static bool HasIntersectingFeatures(FeatureDataTable fdt, FeatureDataRow fdr)
        {
            double fullTolerance = 0.0015;

            FeatureDataTable fdtResult = findIntersectingFeatures(fdt, fdr, fullTolerance, true);

            if (fdtResult.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        private static FeatureDataTable findIntersectingFeatures(FeatureDataTable fdt1, FeatureDataRow fdr2, 
            double bufferSize, bool justOne)
        {
            Geometry geom1, geom2;
            Geometry geomNear = null;

            FeatureDataTable result = fdt1.Clone();
            GeometryFactory factory = new GeometryFactory();

            geom2 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr2.Geometry, factory);

            foreach (FeatureDataRow drOrig in fdt1)
            {
                geom1 = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(drOrig.Geometry, new GeometryFactory());

                if (!geom1.EqualsExact(geom2))
                {
                    if (geom2.Intersects(geom1))
                    {
                        result = AddFeatureDataRowToTable(result, drOrig);
                        
                        if (!justOne) continue;
                        else break;
                    }

                    if (bufferSize != 0)
                    {
                        // The tolerance is applied by buffering the candidate, not fdr2; at these
                        // small sizes AddBuffer skips its simplification step.
                        geomNear = AddBuffer(geom1, bufferSize);
                        if (geom2.Intersects(geomNear))
                        {
                            result = AddFeatureDataRowToTable(result, drOrig);
                            if (justOne) break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Points and lines are buffered as they are, but a polygon is buffered through its
        /// exterior ring. That gives a band on both sides of its outline instead of an enlarged
        /// area, and holes are not used. Geometries of other types, such as multi-part ones, are
        /// left out of the result.
        /// </summary>
        public static FeatureDataTable Buffer(FeatureDataTable fdt, double bufferSize)
        {
            Geometry geomTest = null;
            FeatureDataTable result = fdt.Clone();
        
            foreach (FeatureDataRow fdr in fdt)
            {
                Geometry geom = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, GeometryFactory.Default);

                if (geom is NetTopologySuite.Geometries.Point || geom is NetTopologySuite.Geometries.LineString)
                {
                    geomTest = AddBuffer(geom, bufferSize);
                }
                else if (geom is Polygon)
                {
                    geomTest = AddBuffer(((Polygon)geom).ExteriorRing, bufferSize);
                }
                else continue;

                FeatureDataRow newRow = result.NewRow();
                newRow.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(geomTest);
                newRow.ItemArray = fdr.ItemArray;
                result.AddRow(newRow);
            }
            return result;
        }

        /// <summary>
        /// Intersecting the ring band with the polygon keeps the strip of width bufferSize just
        /// inside the outline. For a 100 by 100 square and size 5, that is the area between it and
        /// the inner 90 by 90 square: 10000 - 8100 = 1900.
        /// </summary>
        public static FeatureDataTable InnerBuffer(FeatureDataTable fdt, double bufferSize)
        {
            return buffer(fdt, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Intersection);
        }

        /// <summary>
        /// Subtracting the polygon from the ring band keeps the strip of width bufferSize just
        /// outside the outline.
        /// </summary>
        public static FeatureDataTable OuterBuffer(FeatureDataTable fdt, double bufferSize)
        {
            return buffer(fdt, bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction.Difference);
        }

        private static FeatureDataTable buffer(FeatureDataTable fdt, double bufferSize, NetTopologySuite.Operation.Overlay.SpatialFunction spatialFunction)
        {
            Geometry geomTest = null;
            FeatureDataTable result = fdt.Clone();
            FeatureDataRow fdrNew;
            NetTopologySuite.Operation.Overlay.OverlayOp go;

            foreach (FeatureDataRow fdr in fdt)
            {
                Geometry geom = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, GeometryFactory.Default);

                if (geom is NetTopologySuite.Geometries.Point || geom is NetTopologySuite.Geometries.LineString)
                {
                    geomTest = AddBuffer(geom, bufferSize);
                }
                else if (geom is Polygon)
                {
                    geomTest = AddBuffer(((Polygon)geom).ExteriorRing, bufferSize);
                }
                else continue;

                // The overlay is taken between the buffered geometry and the original, with the
                // spatial function chosen by the caller.
                go = new NetTopologySuite.Operation.Overlay.OverlayOp(geomTest, geom);

                fdrNew = result.NewRow();
                fdrNew.Geometry = SharpMap.Converters.NTS.GeometryConverter.ToSharpMapGeometry(go.GetResultGeometry(
                    spatialFunction));
                fdrNew.ItemArray = fdr.ItemArray;
                result.AddRow(fdrNew);
            }
            return result;
        }

        /// <summary>
        /// The grz geometry is enlarged by buffer, and each input row that intersects it is copied
        /// whole; row geometries are not cut.
        /// </summary>
        public static FeatureDataTable ClipToBufferedGrz(FeatureDataTable input, Geometry grz, double buffer)
        {
            FeatureDataTable output = input.Clone();

            grz = AddBuffer(grz, buffer);

            FeatureDataRow newRow;
            Geometry gInput;
            
            foreach (FeatureDataRow fdrUit in input)
            {
                gInput = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrUit.Geometry, GeometryFactory.Default);

                if (gInput.Intersects(grz))
                {
                    newRow = output.NewRow();
                    newRow.Geometry = fdrUit.Geometry;
                    newRow.ItemArray = fdrUit.ItemArray;
                    output.AddRow(newRow);
                }
            }
            return output;
        }

        /// <summary>
        /// Maps the NTS shape type to the EasyGIS one: LineString becomes PolyLine, while Point and
        /// Polygon keep their kind. Any other type returns the text "unknown geometry type" and
        /// writes nothing; an empty string means success.
        /// </summary>
        public static string WriteFdtToShapeUsingEasyGis(string filePath, string shapeFileName, FeatureDataTable fdt, NetTopologySuite.IO.ShapeGeometryTypes shapetype)
        {
            switch (shapetype)
            {
                case NetTopologySuite.IO.ShapeGeometryTypes.Point:
                    return WriteFdtToShapeUsingEasyGis(filePath, shapeFileName, fdt, EGIS.ShapeFileLib.ShapeType.Point);
                case NetTopologySuite.IO.ShapeGeometryTypes.LineString:
                    return WriteFdtToShapeUsingEasyGis(filePath, shapeFileName, fdt, EGIS.ShapeFileLib.ShapeType.PolyLine);
                case NetTopologySuite.IO.ShapeGeometryTypes.Polygon:
                    return WriteFdtToShapeUsingEasyGis(filePath, shapeFileName, fdt, EGIS.ShapeFileLib.ShapeType.Polygon);
                default:
                    return "unknown geometry type";
            }
        }
        /// <summary>
        /// Declares one dbf field per column, named in lower case. The field length comes from an
        /// int stored in the column's "Length" extended property; without one it depends on the
        /// name: gvs and verduid get 254, los gets 128, and other columns 32. Int32 and Int64
        /// columns become Number fields, Double becomes FloatingPoint, and other types are written
        /// as Character.
        /// </summary>
        public static string WriteFdtToShapeUsingEasyGis(string filePath, string shapeFileName, FeatureDataTable fdt, EGIS.ShapeFileLib.ShapeType shapeType)
        {
            System.Collections.ArrayList fieldsAL = new ArrayList();
            EGIS.ShapeFileLib.DbfFieldDesc desc;
            EGIS.ShapeFileLib.DbfFieldType fieldType;
            int i, fieldLength;

            object extPropLeng;
            //fields
            for (i = 0; i < fdt.Columns.Count; i++)
            {
                extPropLeng=fdt.Columns[i].ExtendedProperties["Length"];
                if (extPropLeng!=null) fieldLength = (int)extPropLeng; 
                else switch (fdt.Columns[i].ColumnName.ToLower())
                    {
                        case "gvs":
                        case "verduid":
                            fieldLength = 254;
                            break;
                        case "los":
                            fieldLength = 128;
                            break;
                        default:
                            fieldLength = 32;
                            break;
                    }

                switch (fdt.Columns[i].DataType.Name)
                {
                    case "Int":
                    case "Int32":
                    case "Int64":
                            fieldType = EGIS.ShapeFileLib.DbfFieldType.Number;
                            break;
                        case "Float":
                        case "Double":
                            fieldType = EGIS.ShapeFileLib.DbfFieldType.FloatingPoint;
                            break;
                        default:
                            fieldType = EGIS.ShapeFileLib.DbfFieldType.Character;
                            break;
                }

                desc = new EGIS.ShapeFileLib.DbfFieldDesc();
                desc.FieldName = fdt.Columns[i].ColumnName.ToLower();
                desc.FieldType = fieldType;
                desc.FieldLength = fieldLength;

                fieldsAL.Add(desc);
            }

            EGIS.ShapeFileLib.ShapeFileWriter shapeWriter = EGIS.ShapeFileLib.ShapeFileWriter.CreateWriter(filePath, shapeFileName, shapeType, (EGIS.ShapeFileLib.DbfFieldDesc[])fieldsAL.ToArray(typeof(EGIS.ShapeFileLib.DbfFieldDesc)));

            // The writer is closed in the finally block, also when a record fails partway.
            try
            {
                //values
                foreach (FeatureDataRow fdr in fdt)
                {
                    //point deel
                    System.Collections.ObjectModel.Collection<EGIS.ShapeFileLib.PointD[]> parts = new System.Collections.ObjectModel.Collection<EGIS.ShapeFileLib.PointD[]>();

                    NetTopologySuite.Geometries.Geometry geom;
                    geom = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, GeometryFactory.Default);

                    // Polygons are written through their exterior ring only, so holes are not
                    // stored; one part holds all coordinates of the geometry.
                    if (shapeType == EGIS.ShapeFileLib.ShapeType.Polygon)
                            geom = ((NetTopologySuite.Geometries.Polygon)geom).ExteriorRing;

                    EGIS.ShapeFileLib.PointD[] pList = new EGIS.ShapeFileLib.PointD[geom.Coordinates.Length];
                    for (int j = 0; j < geom.Coordinates.Length; j++)
                    {
                        pList[j].X = geom.Coordinates[j].X;
                        pList[j].Y = geom.Coordinates[j].Y;
                    }
                    parts.Add(pList);
                            
                    //record deel
                    string[] recData = new string[fdr.ItemArray.Length];
                    // Attribute values are written as their ToString text, which is empty for
                    // DBNull.
                    for (int j = 0; j < fdr.ItemArray.Length; j++)
                        recData[j] = fdr.ItemArray[j].ToString();


                    shapeWriter.AddRecord(pList, pList.Length, recData);
                }
            }
            finally { shapeWriter.Close(); }
            return "";
        }

        #endregion
        /// <summary>
        /// Uses NullShape as the type, which makes an empty table return false without writing
        /// anything.
        /// </summary>
        public static bool WriteFeatureDataTableToShape(string FilePath, string fileName,
            FeatureDataTable fdt)
        {
            return WriteFeatureDataTableToShape(FilePath, fileName, fdt, NetTopologySuite.IO.ShapeGeometryTypes.NullShape);
        }

        /// <summary>
        /// Returns false without writing when the table is empty and no explicit type is given;
        /// with an explicit type, an empty table is still written. Float and double columns get a
        /// decimal count equal to the most digits after '.' in any value's ToString, so values 1.5
        /// and 2.125 give 3. Field lengths follow the same rules as the EasyGIS writer; Int32,
        /// Int64 and Double columns become 'N' fields and the rest 'C'.
        /// </summary>
        public static bool WriteFeatureDataTableToShape(string FilePath, string fileName,
            FeatureDataTable fdt, NetTopologySuite.IO.ShapeGeometryTypes shapetype)
        {
            if (fdt.Count == 0 && shapetype == NetTopologySuite.IO.ShapeGeometryTypes.NullShape) return false;
            char type = 'C';

            // ".shp" is cut off because ShapefileDataWriter is given the path without an
            // extension.
            if (fileName.EndsWith(".shp")) fileName = fileName.Substring(0, fileName.Length - 4);

            NetTopologySuite.IO.ShapefileDataWriter dw = new NetTopologySuite.IO.ShapefileDataWriter(FilePath + "\\" + fileName);

            int[] fieldDecimal = new int[fdt.Columns.Count];

            for (int i = 0; i < fdt.Columns.Count; i++)
                if (fdt.Columns[i].DataType == typeof(float) || fdt.Columns[i].DataType == typeof(double))
                {
                    foreach (FeatureDataRow fdr in fdt)
                    {
                        string amount = fdr[i].ToString();
                        int decimalAmount = 0;
                        if (amount.Contains("."))
                        {
                            decimalAmount = amount.Substring(amount.IndexOf(".") + 1).Length;
                        }
                        if (decimalAmount > fieldDecimal[i]) fieldDecimal[i] = decimalAmount;
                    }
                }
                else fieldDecimal[i] = 0;

            NetTopologySuite.IO.DbaseFileHeader dbH =
                new NetTopologySuite.IO.DbaseFileHeader();
            for (int i = 0; i < fdt.Columns.Count; i++)
            {
                object extPropLeng = fdt.Columns[i].ExtendedProperties["Length"];
                int fieldLength;
                if (extPropLeng!=null) fieldLength = (int)extPropLeng;
                else
                {
                    switch (fdt.Columns[i].ColumnName.ToLower())
                    {
                        case "gvs":
                        case "verduid":
                            fieldLength = 254;
                            break;
                        case "los":
                            fieldLength = 128;
                            break;
                        default:
                            fieldLength = 32;
                            break;
                    }
                }

                switch (fdt.Columns[i].DataType.Name)
                {
                    case "Int":
                    case "Int32":
                    case "Int64":
                        type = 'N';
                        break;
                    case "Float":
                    case "Double":
                        type = 'N';
                        break;
                    default:
                        type = 'C';
                        break;
                }

                dbH.AddColumn(fdt.Columns[i].ColumnName.ToLower(),
                    type, fieldLength, fieldDecimal[i]);
            }

            dw.Header = dbH;
            
            ArrayList features = new ArrayList();
            foreach (FeatureDataRow fdr in fdt)
            {
                NetTopologySuite.Geometries.Geometry geom;
                geom = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdr.Geometry, new GeometryFactory());

                NetTopologySuite.Features.AttributesTable attr =
                    new NetTopologySuite.Features.AttributesTable();

                for (int i = 0; i < fdr.ItemArray.Length; i++)
                {
                    // Int32, Int64 and Double values are stored as double, with DBNull written as
                    // an empty string. Other values are stored as their ToString text under the
                    // lower-cased column name.
                    switch (fdr.Table.Columns[i].DataType.Name)
                    {
                        case "Int":
                        case "Int32":
                        case "Int64":
                        case "Float":
                        case "Double":
                            if (fdr.ItemArray[i] is DBNull)
                                attr.Add(fdr.Table.Columns[i].ColumnName.ToLower(),"");
                            else
                                attr.Add(fdr.Table.Columns[i].ColumnName.ToLower(), Convert.ToDouble(fdr.ItemArray[i]));
                            break;
                        default:
                            attr.Add(fdr.Table.Columns[i].ColumnName.ToLower(), fdr.ItemArray[i].ToString());

                            break;
                    }
                }

                NetTopologySuite.Features.Feature feat;
                // A single LineString is wrapped in a MultiLineString before it becomes a feature.
                if (geom is NetTopologySuite.Geometries.LineString)
                {
                    NetTopologySuite.Geometries.MultiLineString mls =
                        NetTopologySuite.Geometries.GeometryFactory.Default.CreateMultiLineString(
                            new NetTopologySuite.Geometries.LineString[] { 
                                (NetTopologySuite.Geometries.LineString)geom });

                    feat = new NetTopologySuite.Features.Feature(mls,
                        attr);

                }
                else
                feat = new NetTopologySuite.Features.Feature(geom,
                    attr);

                features.Add(feat);
            }
            if (features.Count==0 && shapetype==NetTopologySuite.IO.ShapeGeometryTypes.NullShape) return false;
            dw.Write(features, shapetype);
            return true;
        }

        /// <summary>
        /// Builds sanobuf.shp in FilePath from sano features near wbn or trn features. Returns
        /// false with ErrorMessage set when sano.shp is missing, when both wbn.shp and trn.shp are
        /// missing, or when a sano feature is not a polygon; in the last case one line per such
        /// feature is appended to ErrorMessage. Otherwise it returns true, whether or not a buffer
        /// was produced and written.
        /// </summary>
        public static bool CreateSanobuf(string FilePath, ref string ErrorMessage)
        {
            if (!System.IO.File.Exists(FilePath + "\\sano.shp"))
            {
                ErrorMessage = FilePath + "\\sano.shp bestaat niet";
                return false;
            }
            FeatureDataTable fdtSano = FDTFunctions.SelectByAttributes
                (FilePath + "\\sano", ItemType.Shape, "") ?? new FeatureDataTable();

            bool ErrorMessageExists = false;
            // The polygon check covers every sano feature before any geometry work starts.
            foreach (FeatureDataRow fdr in fdtSano)
            {
                if (!(fdr.Geometry is SharpMap.Geometries.Polygon))
                {
                    ErrorMessage += "Foutieve geometrie voor sano feature met IDN = " + fdr["IDN"].ToString() + Environment.NewLine;
                    ErrorMessageExists = true;
                }
            }

            if (ErrorMessageExists) return false;

            if (!System.IO.File.Exists(FilePath + "\\wbn.shp") &&
                !System.IO.File.Exists(FilePath + "\\trn.shp"))
            {
                ErrorMessage = FilePath + "\\wbn.shp of " + FilePath + "\\trn.shp bestaat niet";
                return false;
            }

            // gvc 3, 4 and 6 use a buffer of 100, gvc 12 uses 50 and is marked for an extra
            // buffer, and any other value uses 1. The wbn and trn tables are passed to
            // GeometryFunctions.Buffer with 20 before the proximity test.
            double standardSpoor = 100, smalSpoor = 50, precisionDistance = 1;
            double standardSpoorBuffer = 20, smalSpoorBuffer = 20;
            double spoorBuffer;

            FeatureDataRow emptyRow;

            FeatureDataTable wbn = FDTFunctions.SelectByAttributes
                    (FilePath + "\\wbn", ItemType.Shape, "") ?? new FeatureDataTable();

            FeatureDataTable trn = FDTFunctions.SelectByAttributes
                (FilePath + "\\trn", ItemType.Shape, "") ?? new FeatureDataTable();

            FeatureDataTable wbnBuffered = GeometryFunctions.Buffer(wbn, standardSpoorBuffer, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
            FeatureDataTable trnBuffered = GeometryFunctions.Buffer(trn, smalSpoorBuffer, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);

            FeatureDataTable fdtNear;
            FeatureDataTable sanoBuffered = null;
            FeatureDataTable fdtResult = null;
            int gvc;
            bool isSmalSpoor;

            foreach (FeatureDataRow fdrSano in fdtSano)
            {
                try
                {
                    // A sano feature whose gvc value does not parse as an integer is skipped.
                    gvc = int.Parse(fdrSano["gvc"].ToString());
                }
                catch
                {
                    continue;
                }

                isSmalSpoor = false;
                if (gvc == 3 || gvc == 4 || gvc == 6)
                    spoorBuffer = standardSpoor;
                else if (gvc == 12)
                {
                    spoorBuffer = smalSpoor;
                    isSmalSpoor = true;
                }
                else
                    spoorBuffer = precisionDistance;

                // Buffered wbn features within 0.0015 of the sano geometry are selected; the sano
                // buffer is intersected with them and the pieces are merged into the running
                // result.
                fdtNear = FindIntersectingFeatures(wbnBuffered, fdrSano);
                if (fdtNear.Rows.Count > 0)
                {
                    sanoBuffered = GeometryFunctions.Buffer(ToFeatureDataTable(new FeatureDataRow[] { fdrSano }), spoorBuffer, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
                    // The new pieces are the first argument, so their column-less schema is the
                    // one kept, and the null result of the first round is accepted as the second
                    // argument.
                    fdtResult = AddFeatureDataTables(IntersectFeatures(sanoBuffered, fdtNear), fdtResult);
                }

                fdtNear = FindIntersectingFeatures(trnBuffered, fdrSano);
                if (fdtNear.Rows.Count > 0)
                {
                    // The sano buffer is made once and reused when both wbn and trn features are
                    // near.
                    if (sanoBuffered == null)
                        sanoBuffered = GeometryFunctions.Buffer(ToFeatureDataTable(new FeatureDataRow[] { fdrSano }), spoorBuffer, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
                    fdtResult = AddFeatureDataTables(IntersectFeatures(sanoBuffered, fdtNear), fdtResult);
                }

                // For gvc 12, once a wbn or trn feature was near, the sano geometry buffered by 1
                // is added too. It goes in through rows without attributes so they fit the
                // column-less result.
                if (isSmalSpoor && sanoBuffered != null)
                {
                    spoorBuffer = precisionDistance;
                    sanoBuffered = GeometryFunctions.Buffer(ToFeatureDataTable(new FeatureDataRow[] { fdrSano }), spoorBuffer, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
                    foreach (FeatureDataRow fdrBuffered in sanoBuffered)
                    {
                        emptyRow = new FeatureDataTable().NewRow();
                        emptyRow.ItemArray = new object[0];
                        emptyRow.Geometry = fdrBuffered.Geometry;
                        fdtResult = AddFeatureDataTables(ToFeatureDataTable(new FeatureDataRow[] { emptyRow }), fdtResult);
                    }
                }
                // Cleared so the next sano feature does not reuse this feature's buffer.
                sanoBuffered = null;
            }

            if (fdtResult != null && fdtResult.Rows.Count > 0)
            {
                // The dissolve keeps the geometries that NTS cannot union, and IDN is numbered
                // from 0 before the polygon shapefile is written.
                FeatureDataTable fdtDissolved = FDTFunctions.DissolveFeaturesToPolygonRobust(fdtResult, true);
                fdtDissolved.Columns.Add("IDN");
                for (int w = 0; w < fdtDissolved.Rows.Count; w++)
                    fdtDissolved[w]["IDN"] = w;
                FDTFunctions.WriteFeatureDataTableToShape(FilePath, "sanobuf", fdtDissolved, NetTopologySuite.IO.ShapeGeometryTypes.Polygon);
            }
            return true;
        }

        /// <summary>
        /// Reads grz.shp from FilePath and requires every feature to be a polygon. It then writes
        /// grz-gevarenzone.shp, holding the inner strip of width innerBufferSize and the outer
        /// strip of width outerBufferSize along each grz outline. Errors come back as message text;
        /// null means the file was written.
        /// </summary>
        public static string CreateGrzGevarenZone(string FilePath, int innerBufferSize, int outerBufferSize)
        {
            if (!System.IO.File.Exists(FilePath + "\\grz.shp"))
                return (FilePath + "\\grz.shp bestaat niet");

            FeatureDataTable grz = FDTFunctions.SelectByAttributes
                (FilePath + "\\grz", ItemType.Shape, "");

            foreach (FeatureDataRow fdr in grz)
                if (!(fdr.Geometry is SharpMap.Geometries.Polygon))
                    return ("Foutieve geometrie voor grz");

            FeatureDataTable innerBuffer, outerBuffer, gevarenZone;

            innerBuffer = FDTFunctions.InnerBuffer(grz, innerBufferSize);
            outerBuffer = FDTFunctions.OuterBuffer(grz, outerBufferSize);

            // The inner strips go first, and each outer strip not equal to one of them is added
            // after them.
            gevarenZone = FDTFunctions.AddFeatureDataTables (innerBuffer, outerBuffer);
            FDTFunctions.WriteFeatureDataTableToShape(FilePath, "grz-gevarenzone", gevarenZone, NetTopologySuite.IO.ShapeGeometryTypes.Polygon);
            return null;
        }

        /// <summary>
        /// Reads the DXF entities of three layers, then keeps those that intersect at least one
        /// measurement zone. Zones come from a bounding-box query on the Meetzones shapefile,
        /// opened and closed per entity, and are confirmed with Intersects. The Meetzones path is
        /// used as given, without adding ".shp", and kept rows are inserted without duplicates.
        /// </summary>
        public static FeatureDataTable GslLiggingIntersectMeetzones(string ControleMeting, string Meetzones)
        {
            FeatureDataTable fdtResult = null;

            FeatureDataTable gslKern = FDTFunctions.Select(ControleMeting, ItemType.DXF, "(Layer = 'WRI1') OR (Layer = 'GVP1') OR (Layer = 'MKV')");

            VectorLayer MeetZonesLayer = new VectorLayer("MeetZone");
            MeetZonesLayer.DataSource = new ShapeFile(Meetzones);

            fdtResult = gslKern.Clone();
            Geometry geomGsl, geomMeetzone;
            FeatureDataSet fdtMeetzones;

            foreach (FeatureDataRow fdrGsl in gslKern)
            {
                geomGsl = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrGsl.Geometry, new GeometryFactory());

                MeetZonesLayer.DataSource.Open();
                fdtMeetzones = new FeatureDataSet();
                MeetZonesLayer.DataSource.ExecuteIntersectionQuery(fdrGsl.Geometry.GetBoundingBox(), fdtMeetzones);
                MeetZonesLayer.DataSource.Close();

                foreach (FeatureDataRow fdrMeetzone in fdtMeetzones.Tables[0])
                {
                    geomMeetzone = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(fdrMeetzone.Geometry, new GeometryFactory());

                    if (geomGsl.Intersects(geomMeetzone))
                    {
                        fdtResult = AddFeatureDataRowToTable(fdtResult, fdrGsl);
                        break;
                    }
                }
            }
            return fdtResult;
        }
        #endregion
    }
}
