/*
 * Runs topology checks of the rows of one feature table against another table, and selects rows by
 * spatial relation, using NetTopologySuite for the geometry and SharpMap tables for the data. For
 * each row of the wrapped table, the geometry is buffered by buffersize and candidates are found
 * by bounding box. Each candidate pair is snapped so that vertices within that tolerance coincide,
 * and the pair is then tested against DE-9IM pattern strings with Relate. The Grb test entry
 * points first rebuild errorFds and then record failures through addErrors. For pair failures,
 * addErrors cuts the offending pieces out with getErrorGeometries and the overlay helpers, and
 * stores them without duplicates in polygon, line and point tables. The selection methods return
 * copies of the matching rows, or for the inverse the non-matching ones, either in memory or
 * through a temporary shapefile written to a given directory.
 */
using System;
using System.Collections.Generic;
using SharpMap.Converters.NTS;
using SharpMap.Data;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using System.Data;
using SharpMapNTS = SharpMap.Converters.NTS;
using NetTopologySuite.Operation.Buffer;
using System.Collections;
using System.Collections.ObjectModel;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Algorithm;
using System.IO;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using NetTopologySuite.IO;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// Derives from FeatureDataTable, but every test and selection reads the rows of the table
    /// handed to the constructor, not rows added to this instance.
    /// </summary>
    public class GRBFeatureDataTable:FeatureDataTable
    {
        /// <summary>
        /// Factory used for every SharpMap-to-NTS conversion in this class. It is set to
        /// GeometryFactory.Default in the constructor.
        /// </summary>
        private GeometryFactory grbGeometryFactory;
        /// <summary>
        /// Tolerance shared by buffering, snapping, cleaning and the minimum size of a stored
        /// error: sqrt(2) * 0.002 = 0.0028284..., rounded to five decimals, gives 0.00283.
        /// Distances inside snap are also rounded to five decimals before being compared with it,
        /// so a gap of 0.002834 rounds to 0.00283 and still counts as within reach.
        /// </summary>
        private double buffersize = Math.Round(Math.Sqrt(2.0) * 0.002, 5);
        /// <summary>
        /// The table under test. It is kept by reference, so rows the caller adds to it or removes
        /// from it later are seen by later calls.
        /// </summary>
        FeatureDataTable fdt = null;
        /// <summary>
        /// Errors of the most recent Grb test. It is null until the first test runs and is replaced
        /// with a fresh set of three empty tables at the start of each test.
        /// </summary>
        private FeatureDataSet errorFds = null;
        /// <summary>
        /// Public getter of errorfeaturedata
        /// </summary>
        /// <returns></returns>
        public FeatureDataSet GetTopologyErrors()
        {
            // Returns the live object that the running test fills. Because the next test assigns a
            // new set to errorFds, a reference taken earlier keeps the earlier results.
            return errorFds;
        }

        /// <summary>
        /// Class that contains all GRB FeatureDataTables
        /// </summary>
        /// <param name="fdt"></param>
        public GRBFeatureDataTable(FeatureDataTable fdt)
            : base()
        {
            // Only the reference is stored. No geometry is converted or validated here; conversion
            // happens row by row inside each test.
            this.fdt = fdt;
            // The default factory is used for every ToNTSGeometry call, so all geometries compared
            // in this class come from the same factory.
            grbGeometryFactory = GeometryFactory.Default;
        }

        /// <summary>
        /// Reports each row of fdt that has no neighbour matching any of the patterns, and stops
        /// looking at a row's neighbours at the first match.
        /// </summary>
        public void GrbTestTillMatch(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            // Previous errors are discarded first. There is no null check here: for a null table
            // grbTest skips the query, exactMatch stays false, and every row with a non-empty
            // buffer is recorded as a single-feature error.
            newErrorFds();
            grbTestTillMatch(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Reports every intersecting pair whose snapped relation matches none of the patterns,
        /// with the parts of the pair that break the patterns as error geometry.
        /// </summary>
        public void GrbTestAll(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            // The reset comes before the null check, so a null table leaves three empty error
            // tables instead of the results of an earlier run.
            newErrorFds();
            if (OtherFeatureDataTable == null)
            {
                return;
            }
            grbTestAll(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Same per-pair reporting as GrbTestAll, except that a pair can still pass when the first
        /// or the last segment of the tested line relates to the neighbour by one of
        /// exceptionIntersectionMatrices.
        /// </summary>
        public void GrbTestAllWithException(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, string[] exceptionIntersectionMatrices)
        {
            // Reset first, so a null table returns with empty error tables.
            newErrorFds();
            if (OtherFeatureDataTable == null)
            {
                return;
            }
            grbTestAllWithException(OtherFeatureDataTable, intersectionMatrices, exceptionIntersectionMatrices);
        }

        /// <summary>
        /// Tests each row against the union of all its real neighbours instead of neighbour by
        /// neighbour, and reports failures as pairs between the row and that union.
        /// </summary>
        public void GrbTestAllDissolve(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            newErrorFds();
            if (OtherFeatureDataTable == null)
            {
                return;
            }
            grbTestAllDissolve(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Dissolved variant of GrbTestTillMatch: a row is reported once when the union of its
        /// neighbours matches none of the patterns.
        /// </summary>
        public void GrbTestTillMatchDissolve(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            newErrorFds();
            if (OtherFeatureDataTable == null)
            {
                return;
            }
            grbTestTillMatchDissolve(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// valueRanges is a comma-separated list such as "0,2..3,&gt;5". A row passes when the
        /// number of neighbours that match a pattern falls in any listed range; otherwise the row
        /// is reported on its own.
        /// </summary>
        public void GrbTestAllCount(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, string valueRanges)
        {
            newErrorFds();
            if (OtherFeatureDataTable == null)
            {
                return;
            }
            grbTestAllCount(OtherFeatureDataTable, intersectionMatrices, valueRanges);
        }

        /// <summary>
        /// The four private wrappers below only choose between the pairwise and the dissolved test
        /// and fix the reporting mode.
        /// </summary>
        private void grbTestTillMatch(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            grbTest(OtherFeatureDataTable, intersectionMatrices, testType.Must_TestTillMatch);
        }

        private void grbTestAll(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            grbTest(OtherFeatureDataTable, intersectionMatrices, testType.Must_TestAll);
        }

        private void grbTestTillMatchDissolve(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            grbTestDissolve(OtherFeatureDataTable, intersectionMatrices, testType.Must_TestTillMatch);
        }

        private void grbTestAllDissolve(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            grbTestDissolve(OtherFeatureDataTable, intersectionMatrices, testType.Must_TestAll);
        }
        
        /// <summary>
        /// For every row of fdt it finds the candidates from OtherFeatureDataTable inside the
        /// buffer's bounding box, drops the row's own copy, snaps each remaining pair and tests it
        /// with Relate. In Must_TestAll mode each failing pair is stored with its error pieces. In
        /// Must_TestTillMatch mode the row is stored alone when no candidate matched.
        /// </summary>
        private void grbTest(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, testType typeTest)
        {
            // Declared outside the row loop. It is set to false for every candidate and also when
            // the query returns nothing, so after the candidate loop it is true only when the loop
            // broke on a match, which happens only in TillMatch mode.
            bool exactMatch = false;
            foreach (FeatureDataRow thisRow in fdt)
            {
                // The SharpMap geometry of the row is converted once here. g0 stays unsnapped and
                // is what TillMatch reports.
                Geometry g0 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);

                // The buffer of 0.00283 widens the search, so neighbours that stop just short of
                // this feature are still examined and then snapped onto it.
                Geometry g0Buffer = AddBuffer(g0, buffersize);
                // A row whose buffer is empty is skipped entirely: it is neither tested nor
                // reported.
                if (!g0Buffer.IsEmpty)
                {
                    FeatureDataSet fds = new FeatureDataSet();
                    SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                    if (OtherFeatureDataTable != null)
                    {
                        // The other table is wrapped in a provider on a throwaway layer only to
                        // use its bounding-box intersection query. A new provider is built for
                        // every row, and the results land in fds.Tables[0].
                        VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                        FeatureDataTableProvider fdp = new FeatureDataTableProvider(OtherFeatureDataTable);
                        otherVectorlayer.DataSource = fdp;
                        // Only the envelope of the buffer is queried, so candidates that merely
                        // lie near a corner of the box are returned as well. The Intersects test
                        // below removes them.
                        otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                        if (fds.Tables[0].Count == 0)
                        {
                            // No candidate within the box: in TillMatch mode the row is then
                            // reported as unmatched.
                            exactMatch = false;
                        }
                        foreach (FeatureDataRow thatRow in fds.Tables[0])
                        {
                            // Reset per candidate, so a match from an earlier candidate does not
                            // carry over in TestAll mode.
                            exactMatch = false;
                            Geometry g1 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);
                            try
                            {
                                // A candidate with the same ENT and IDN and an equal geometry is
                                // the row itself, as when a table is tested against itself, and is
                                // skipped. When either table lacks one of these columns the
                                // indexer throws, and the catch skips the candidate as well.
                                if ((thisRow["ENT"].ToString() == thatRow["ENT"].ToString() && thisRow["IDN"].ToString() == thatRow["IDN"].ToString()) && g0.Equals(g1))
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                continue;
                            }

                            // Only candidates that really touch the buffer, not just its bounding
                            // box, go on to snapping and the pattern tests.
                            if (g0Buffer.Intersects(g1))
                            {
                                // snap replaces its arguments through ref, so copies of the
                                // references are passed in. g0 and g1 keep the unsnapped
                                // geometries for the next candidate.
                                Geometry g0Snap = g0;
                                Geometry g1Snap = g1;
                                try
                                {
                                    // After this call the two geometries share every vertex that
                                    // lay within 0.00283 of the other geometry. A geometry that
                                    // collapses during cleaning comes back as null.
                                    snap(ref g0Snap, ref g1Snap);
                                }
                                catch
                                {
                                    continue; //should never happen. Just for safety
                                }
                                // The patterns are alternatives, and the first one that Relate
                                // accepts ends the search. Example: for two polygons sharing one
                                // edge the matrix is FF2F11212. "FF*FF****" fails on the
                                // boundary/boundary cell (1 against F), while "F***1****" matches.
                                foreach (string intersectionMatrix in intersectionMatrices)
                                {
                                    try
                                    {
                                        if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                        {
                                            exactMatch = true;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        // When Relate throws, the pair is counted as a match, so
                                        // such a pair is never reported.
                                        exactMatch = true;
                                        break;
                                    }
                                }

                                // Each unmatched pair is reported with its own error pieces, so
                                // one feature can appear in many error rows, once per failing
                                // neighbour.
                                if (!exactMatch && typeTest == testType.Must_TestAll)
                                {
                                    addErrors(g0Snap, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString(),
                                    g1Snap, thatRow["IDN"].ToString(), thatRow["ENT"].ToString(), thatRow["TPC"].ToString(), intersectionMatrices);
                                }
                                // TillMatch needs only one matching neighbour, so the remaining
                                // candidates of this row are skipped.
                                if (exactMatch && typeTest == testType.Must_TestTillMatch)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // In TillMatch mode the row is reported once, without a partner and with its
                    // unsnapped geometry, when no candidate matched.
                    if (!exactMatch &&   typeTest == testType.Must_TestTillMatch)
                    {
                        addErrors(g0, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Works like grbTest, but first merges every real neighbour of a row into one geometry.
        /// The pattern test then runs once per row against that union, and ENT of the union is the
        /// comma-joined list of the neighbours' distinct ENT values.
        /// </summary>
        private void grbTestDissolve(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, testType typeTest)
        {
            // As in grbTest, this is set explicitly for empty results and before each pattern
            // test, so its value at the end of a row reflects that row only.
            bool exactMatch = false;
            foreach (FeatureDataRow thisRow in fdt)
            {
                Geometry g0 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);

                Geometry g0Buffer = AddBuffer(g0, buffersize);
                if (!g0Buffer.IsEmpty)
                {
                    FeatureDataSet fds = new FeatureDataSet();
                    SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                    if (OtherFeatureDataTable != null)
                    {
                        VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                        FeatureDataTableProvider fdp = new FeatureDataTableProvider(OtherFeatureDataTable);
                        otherVectorlayer.DataSource = fdp;
                        otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                        // An empty bounding-box query leaves exactMatch false, so TillMatch
                        // reports the row.
                        if (fds.Tables[0].Count == 0)
                        {
                            exactMatch = false;
                        }else
                        {
                            // winners keeps only the candidates that really intersect the buffer
                            // and not just its bounding box, leaving out the feature itself as
                            // grbTest does.
                            FeatureDataTable winners = fds.Tables[0].Clone();
                            for (int i = 0; i < fds.Tables[0].Rows.Count; i++)
                            {
                                Geometry candidateGeom = GeometryConverter.ToNTSGeometry(((FeatureDataRow) fds.Tables[0].Rows[i]).Geometry, grbGeometryFactory);
                                // Self-exclusion as in grbTest, but without a try: a missing ENT
                                // or IDN column throws out of the whole test.
                                if (thisRow["ENT"].ToString() == fds.Tables[0].Rows[i]["ENT"].ToString() && thisRow["IDN"].ToString() == fds.Tables[0].Rows[i]["IDN"].ToString() && g0.Equals(candidateGeom))
                                    continue;
                                if (g0Buffer.Intersects(candidateGeom))
                                {
                                    FeatureDataRow winnerRow = winners.NewRow();
                                    // The geometry is copied separately because ItemArray carries
                                    // only the attribute columns of the row.
                                    winnerRow.Geometry = ((FeatureDataRow)fds.Tables[0].Rows[i]).Geometry;
                                    winnerRow.ItemArray = fds.Tables[0].Rows[i].ItemArray;
                                    winners.AddRow(winnerRow);
                                }
                            }
                            // Candidates that were all outside the real buffer count as no
                            // neighbour at all.
                            if (winners.Rows.Count == 0)
                            {
                                exactMatch = false;
                            }else
                            {
                                // Collects the distinct ENT values in first-seen order. Example:
                                // winners with ENT A, B, A give [A, B].
                                ArrayList entNames = new ArrayList();
                                //start union
                                Geometry unionGeom = GeometryConverter.ToNTSGeometry(((FeatureDataRow)winners.Rows[0]).Geometry, grbGeometryFactory);
                                entNames.Add(winners.Rows[0]["ENT"].ToString());
                                for (int i = 1; i < winners.Rows.Count; i++)
                                {
                                    Geometry withGeom = GeometryConverter.ToNTSGeometry(((FeatureDataRow)winners.Rows[i]).Geometry, grbGeometryFactory);
                                    // Each neighbour is snapped onto the union built so far before
                                    // it is merged, so vertices within 0.00283 of the union
                                    // coincide and shared edges line up before the union is taken.
                                    snap(ref unionGeom, ref withGeom);
                                    unionGeom = unionGeom.Union(withGeom);
                                    if (!entNames.Contains(winners.Rows[i]["ENT"].ToString()))
                                    {
                                        entNames.Add(winners.Rows[i]["ENT"].ToString());
                                    }
                                }
                                // A row with the query table's schema, used only to carry the
                                // joined ENT value. IDN and TPC are never filled in, and the row
                                // is never added to any table.
                                FeatureDataRow dissolvedRow = fds.Tables[0].NewRow();
                                string nameOfEnts = "";
                                foreach (string name in entNames)
                                {
                                    nameOfEnts += name + ",";
                                }
                                // The trailing comma is removed. Example: "A,B," becomes "A,B". entNames
                                // always has at least one entry here, so LastIndexOf finds a
                                // comma.
                                dissolvedRow["ENT"] = nameOfEnts.Remove(nameOfEnts.LastIndexOf(","),1);
                                // Reset before the single pattern test against the union.
                                exactMatch = false;
                                Geometry g1 = unionGeom;
                                // A continue here also skips the TillMatch report further down for
                                // this row.
                                if ((thisRow["ENT"].ToString() == dissolvedRow["ENT"].ToString() && thisRow["IDN"].ToString() == dissolvedRow["IDN"].ToString()) && g0.Equals(g1))
                                {
                                    continue;
                                }
                                
                                // Same pattern test as in grbTest, but done once against the
                                // dissolved neighbours.
                                if (g0Buffer.Intersects(g1))
                                {
                                    Geometry g0Snap = g0;
                                    Geometry g1Snap = g1;
                                    // This snap has no try around it, so an exception here leaves
                                    // the whole test.
                                    snap(ref g0Snap, ref g1Snap);
                                    foreach (string intersectionMatrix in intersectionMatrices)
                                    {
                                        try
                                        {
                                            if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                            {
                                                exactMatch = true;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            // As elsewhere, a Relate exception counts as a match.
                                            exactMatch = true;
                                            break;
                                        }
                                    }

                                    // The partner fields of the error come from dissolvedRow, so
                                    // ENT2 holds the joined list such as "A,B".
                                    if (!exactMatch && typeTest == testType.Must_TestAll)
                                    {
                                        addErrors(g0Snap, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString(),
                                        g1Snap, dissolvedRow["IDN"].ToString(),  dissolvedRow["ENT"].ToString(), dissolvedRow["TPC"].ToString(), intersectionMatrices);
                                    }
                                                                       
                                }
                            }
                        }
                        
                        
                    }
                    // Reported when the union did not match, when no neighbour reached the buffer,
                    // or when the query found nothing.
                    if (!exactMatch && typeTest == testType.Must_TestTillMatch)
                    {
                        addErrors(g0, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Chooses how failures are reported. Must_TestAll records every failing pair.
        /// Must_TestTillMatch stops at the first matching neighbour and records the row alone when
        /// none matched.
        /// </summary>
        private enum testType : int
        {
            Must_TestAll = 0,
            Must_TestTillMatch
        };

        /// <summary>
        /// Pairwise test in which a failing pattern can be rescued by an exception pattern that
        /// relates the first or last segment of the tested line to the neighbour. Only LineString
        /// rows of fdt can be tested; rows of other types are dropped by the outer catch.
        /// </summary>
        private void grbTestAllWithException(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, string[] exceptionIntersectionMatrices)
        {
            bool exactMatch = false;
            // The mode is fixed to Must_TestAll, so failures are always recorded per pair.
            testType typeTest = testType.Must_TestAll;
            foreach (FeatureDataRow thisRow in fdt)
            {
                // Everything for one row runs inside this try. Any exception, such as the
                // LineString cast below on a polygon, drops the row silently, including errors not
                // yet stored for it.
                try
                {
                    Geometry g0 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);

                    Geometry g0Buffer = AddBuffer(g0, buffersize);
                    // A row with an empty buffer is skipped without a report.
                    if (g0Buffer.IsEmpty)
                        continue;

                    FeatureDataSet fds = new FeatureDataSet();
                    SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                    if (OtherFeatureDataTable != null)
                    {
                        VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                        FeatureDataTableProvider fdp = new FeatureDataTableProvider(OtherFeatureDataTable);
                        otherVectorlayer.DataSource = fdp;
                        otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                        if (fds.Tables[0].Count == 0)
                        {
                            exactMatch = false;
                        }
                        foreach (FeatureDataRow thatRow in fds.Tables[0])
                        {
                            exactMatch = false;
                            Geometry g1 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);
                            // Here only geometric equality identifies the row itself. ENT and IDN
                            // are not compared, so a different feature with an identical geometry
                            // is skipped too.
                            if (!g0.Equals(g1))
                            {
                                if (g0Buffer.Intersects(g1))
                                {
                                    Geometry g0Snap = g0;
                                    Geometry g1Snap = g1;
                                    snap(ref g0Snap, ref g1Snap);
                                    // Relate is not wrapped in a try here: an exception abandons
                                    // the whole row through the outer catch.
                                    foreach (string intersectionMatrix in intersectionMatrices)
                                    {
                                        if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                        {
                                            exactMatch = true;
                                            break;
                                        }
                                        // The first and last segments of the unsnapped line are
                                        // rebuilt as two-point lines. Example: (0,0),(5,0),(5,5)
                                        // gives a start segment (0,0)-(5,0) and an end segment
                                        // (5,0)-(5,5). A line with one segment gives the same
                                        // segment twice.
                                        LineSegment[] ls0Coordinates = ToLineSegments((LineString) g0);
                                        Geometry ls0BeginIntersection = new LineString(new Coordinate[]{ls0Coordinates[0].P0,
                                            ls0Coordinates[0].P1 });
                                        Geometry ls0EndIntersection = new LineString(new Coordinate[]{ls0Coordinates[ls0Coordinates.Length-1].P0,
                                            ls0Coordinates[ls0Coordinates.Length-1].P1 });
                                        // Each end segment is snapped against its own reference to
                                        // g1, so the snap for the start segment does not change
                                        // the geometry that the end segment is tested against.
                                        Geometry g1Snap1 = g1;
                                        snap(ref ls0BeginIntersection, ref g1Snap1);                                       
                                        Geometry g1Snap2 = g1;
                                        snap(ref ls0EndIntersection, ref g1Snap2);
                                        // The exception patterns are tried on the start segment
                                        // first, then on the end segment, and a hit on either
                                        // counts as a match. A segment shorter than 0.00283
                                        // collapses to one point when cleaned, and snap returns it
                                        // as null, so both ends are checked for null.
                                        foreach (string exceptionIntersectionMatrix in exceptionIntersectionMatrices)
                                        {
                                            if (ls0BeginIntersection != null && ls0BeginIntersection.Relate(g1Snap1, exceptionIntersectionMatrix))
                                            {
                                                exactMatch = true;
                                                break;
                                            }
                                            else
                                                if (ls0EndIntersection != null && ls0EndIntersection.Relate(g1Snap2, exceptionIntersectionMatrix))
                                                {
                                                    exactMatch = true;
                                                    break;
                                                }
                                        }

                                        // A rescue by an exception pattern ends the loop over the
                                        // main patterns just as a direct match does.
                                        if (exactMatch)
                                        {
                                            break;
                                        }
                                    }
                                    // Error pieces are computed from the snapped pair and the main
                                    // patterns only. The exception patterns do not shape the error
                                    // geometry.
                                    if (!exactMatch && typeTest == testType.Must_TestAll)
                                    {
                                        addErrors(g0Snap, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString(),
                                        g1Snap, thatRow["IDN"].ToString(), thatRow["ENT"].ToString(), thatRow["TPC"].ToString(), intersectionMatrices);
                                    }
                                    if (exactMatch && typeTest == testType.Must_TestTillMatch)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (!exactMatch && typeTest == testType.Must_TestTillMatch)
                    {
                        addErrors(g0, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString());
                    } 
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Counts, for each row, the neighbours whose snapped relation matches any pattern, then
        /// checks that count against the ranges. A row outside every range is reported alone with
        /// its unsnapped geometry.
        /// </summary>
        private void grbTestAllCount(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices, string valueRanges)
        {
            bool exactMatch = false;
            bool auxMatch;
            int count;
            Geometry g0;
            Geometry g1;
            Geometry g0Snap;
            Geometry g1Snap;
            // Split once for all rows. A null valueRanges throws here, before any row is tested.
            // Example: "0,2..3,>5" gives three ranges.
            string[] ranges = valueRanges.Split(',');
            foreach (FeatureDataRow thisRow in fdt)
            {
                // count and auxMatch are reset for every row. exactMatch is reset per candidate
                // below.
                count = 0;
                auxMatch = false;
                g0 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);

                Geometry g0Buffer = AddBuffer(g0, buffersize);
                if (!g0Buffer.IsEmpty)
                {
                    FeatureDataSet fds = new FeatureDataSet();
                    SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                    // With no other table every row has zero neighbours. Example: the ranges
                    // "1..2" make every row with a non-empty buffer an error, while "0" makes
                    // none.
                    if (OtherFeatureDataTable == null)
                    {
                        foreach (string range in ranges)
                        {
                            if (ValueIsWithinRange(0, range))
                            {
                                auxMatch = true;
                                break;
                            }
                        }
                        if (!auxMatch)
                        {
                            addErrors(g0, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString());
                        }
                    }else
                    {
                        VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                        FeatureDataTableProvider fdp = new FeatureDataTableProvider(OtherFeatureDataTable);
                        otherVectorlayer.DataSource = fdp;
                        otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                        foreach (FeatureDataRow thatRow in fds.Tables[0])
                        {
                            exactMatch = false;
                            g1 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);
                            // The row's own copy (same ENT, IDN and equal geometry) is not
                            // counted. A missing ENT or IDN column throws out of the whole test,
                            // since there is no try here.
                            if (!(thisRow["ENT"].ToString() == thatRow["ENT"].ToString() && thisRow["IDN"].ToString() == thatRow["IDN"].ToString() && g0.Equals(g1)))
                            {
                                if (g0Buffer.Intersects(g1))
                                {
                                    g0Snap = g0;
                                    g1Snap = g1;
                                    snap(ref g0Snap, ref g1Snap);
                                    foreach (string intersectionMatrix in intersectionMatrices)
                                    {
                                        try
                                        {
                                            // A pattern match or a Relate exception each add one
                                            // to count. A neighbour is counted at most once,
                                            // because the loop breaks on the first hit.
                                            if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                            {
                                                exactMatch = true;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            exactMatch = true;
                                            break;
                                        }
                                    }
                                    if (exactMatch)
                                    {
                                        // Neighbours that touch the buffer but match no pattern
                                        // are not counted at all.
                                        count++;
                                    }
                                }
                            }
                        }
                        // Example: count 3 against "0,2..3,>5" passes on "2..3". Count 4 fails all
                        // three ranges and the row is reported.
                        foreach (string range in ranges)
                        {
                            if (ValueIsWithinRange(count, range))
                            {
                                auxMatch = true;
                                break;
                            }
                        }
                        if (!auxMatch)
                        {
                            addErrors(g0, thisRow["IDN"].ToString(), thisRow["ENT"].ToString(), thisRow["TPC"].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pulls two geometries together so that features digitized a little apart share vertices.
        /// Both arguments are replaced through ref. Multi geometries recurse component by
        /// component. For simple geometries the steps are: clean both vertex lists; move each
        /// vertex of snappingGeometry to the nearest vertex of snapToGeometry within buffersize;
        /// project the remaining close vertices onto snapToGeometry's segments and insert them
        /// there; insert snapToGeometry's close vertices into snappingGeometry. Finally both
        /// geometries are rebuilt. A geometry that collapses while being cleaned comes back as
        /// null.
        /// </summary>
        private void snap(ref Geometry snapToGeometry, ref Geometry snappingGeometry)
        {
            ArrayList oldCoordinates = new ArrayList();
            ArrayList newCoordinates = new ArrayList();
            // Nothing is done when either side is null, so a geometry that collapsed in an earlier
            // snap passes through unchanged.
            if (snapToGeometry == null || snappingGeometry == null)
            {
                return;
            }
            // A polygon contributes its exterior ring first and then each hole. Later code relies
            // on the exterior ring being at index 0.
            if (snapToGeometry is Polygon)
            {
                oldCoordinates.Add(((Polygon)snapToGeometry).ExteriorRing.Coordinates);
                for (int i = 0; i < ((Polygon)snapToGeometry).NumInteriorRings; i++)
                    oldCoordinates.Add(((Polygon)snapToGeometry).InteriorRings[i].Coordinates);
            }
            else if (snapToGeometry is MultiPolygon)
            {
                // Each polygon whose buffer touches the other geometry is snapped on its own.
                // snappingGeometry is passed by ref, so its changes build up over the components.
                // Polygons that collapse to null are left out, and the part is rebuilt as a new
                // MultiPolygon. The early return means the other geometry is handled only inside
                // these recursive calls.
                IList list = (IList)PolygonExtracter.GetPolygons(snapToGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = (Geometry)list[j];
                    Geometry bufferedP2 = AddBuffer(p2, buffersize);
                    if (bufferedP2.Intersects(snappingGeometry))
                        snap(ref p2, ref snappingGeometry);
                    if (p2 != null)
                        p.Add(p2);
                }
                snapToGeometry = new MultiPolygon((Polygon[])p.ToArray(typeof(Polygon)));
                return;
            }
            else if (snapToGeometry is LineString)
                oldCoordinates.Add(snapToGeometry.Coordinates);
            else if (snapToGeometry is MultiLineString)
            {
                // Each line is snapped against p2, a fresh reference to snappingGeometry taken per
                // line. The adjustments made to the other geometry are therefore not kept, and
                // only the snapped lines are rebuilt into a new MultiLineString.
                IList list = LinearComponentExtracter.GetLines(snapToGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = snappingGeometry;
                    Geometry p3 = (Geometry)list[j];
                    Geometry bufferedP3 = AddBuffer(p3, buffersize);
                    if (bufferedP3.Intersects(p2))
                        snap(ref p3, ref p2);
                    if (p3 != null)
                        p.Add(p3);
                }
                snapToGeometry = new MultiLineString((LineString[])p.ToArray(typeof(LineString)));
                return;
            }
            else if (snapToGeometry is Point)
                oldCoordinates.Add(snapToGeometry.Coordinates);
            else if (snapToGeometry is MultiPoint)
            {
                // Points are snapped one by one. snappingGeometry goes in by ref, so it
                // accumulates the changes made for each point.
                IList list = PointExtracter.GetPoints(snapToGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = (Geometry)list[j];
                    Geometry bufferedP2 = AddBuffer(p2, buffersize);
                    if (bufferedP2.Intersects(snappingGeometry))
                        snap(ref p2, ref snappingGeometry);
                    p.Add(p2);
                }
                snapToGeometry = new MultiPoint((Point[])p.ToArray(typeof(Point)));
                return;
            }
            // The snapping side is unpacked the same way. This code is reached only when
            // snapToGeometry is a Polygon, LineString or Point, because every multi type of the
            // first argument has already returned.
            if (snappingGeometry is Polygon)
            {
                newCoordinates.Add(((Polygon)snappingGeometry).ExteriorRing.Coordinates);
                for (int i = 0; i < ((Polygon)snappingGeometry).NumInteriorRings; i++)
                    newCoordinates.Add(((Polygon)snappingGeometry).InteriorRings[i].Coordinates);
            }
            else if (snappingGeometry is MultiPolygon)
            {
                // Each polygon of the snapping side is snapped against the whole first geometry,
                // which is passed by ref and so gains the inserted vertices from every component
                // that was close enough.
                IList list = (IList)PolygonExtracter.GetPolygons(snappingGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = (Geometry)list[j];
                    Geometry bufferedP2 = AddBuffer(p2, buffersize);
                    if (snapToGeometry.Intersects(bufferedP2))
                        snap(ref snapToGeometry, ref p2);
                    if (p2 != null)
                        p.Add(p2);
                }
                snappingGeometry = new MultiPolygon((Polygon[])p.ToArray(typeof(Polygon)));
                return;
            }
            else if (snappingGeometry is LineString)
                newCoordinates.Add(snappingGeometry.Coordinates);
            else if (snappingGeometry is MultiLineString)
            {
                // Each line gets p2, a fresh reference to snapToGeometry, so snapToGeometry itself
                // keeps its vertices. Only the snapped lines are gathered into the new
                // MultiLineString.
                IList list = LinearComponentExtracter.GetLines(snappingGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = snapToGeometry;
                    Geometry p3 = (Geometry)list[j];
                    Geometry bufferedP3 = AddBuffer(p3, buffersize);
                    if (p2.Intersects(bufferedP3))
                        snap(ref p2, ref p3);
                    if (p3 != null)
                        p.Add(p3);
                }
                snappingGeometry = new MultiLineString((LineString[])p.ToArray(typeof(LineString)));
                return;
            }
            else if (snappingGeometry is Point)
                newCoordinates.Add(snappingGeometry.Coordinates);
            else if (snappingGeometry is MultiPoint)
            {
                IList list = PointExtracter.GetPoints(snappingGeometry);
                ArrayList p = new ArrayList();
                for (int j = 0; j < list.Count; j++)
                {
                    Geometry p2 = (Geometry)list[j];
                    Geometry bufferedP2 = AddBuffer(p2, buffersize);
                    if (snapToGeometry.Intersects(bufferedP2))
                        snap(ref snapToGeometry, ref p2);
                    p.Add(p2);
                }
                snappingGeometry = new MultiPoint((Point[])p.ToArray(typeof(Point)));
                return;
            }
            // ca and cb hold one coordinate array per ring or line. Index 0 is the exterior ring
            // or the only vertex list, which is what the rebuild at the end uses.
            Coordinate[][] ca = (Coordinate[][])oldCoordinates.ToArray(typeof(Coordinate[]));
            Coordinate[][] cb = (Coordinate[][])newCoordinates.ToArray(typeof(Coordinate[]));
            for (int i = 0; i < ca.Length; i++)
            {
                // Vertices closer than buffersize to the previously kept vertex are dropped before
                // any snapping, so a dense run of vertices does not produce several snap targets.
                ca[i] = clean(ca[i]);
            }
            // A line left with fewer than 2 vertices, or a polygon whose exterior ring is left
            // with fewer than 3, is returned as null and the other geometry is left as it came in.
            // Example: a line (0,0),(0.001,0) cleans down to one vertex and is set to null.
            if (snapToGeometry is LineString && ca[0].Length < 2 || snapToGeometry is Polygon && ca[0].Length < 3)
            {
                snapToGeometry = null;
                return;
            }
            for (int i = 0; i < cb.Length; i++)
            {
                cb[i] = clean(cb[i]);
            }
            if (snappingGeometry is LineString && cb[0].Length < 2 || snappingGeometry is Polygon && cb[0].Length < 3)
            {
                snappingGeometry = null;
                return;
            }
            // First pass: every vertex of the snapping side moves to the nearest vertex of the
            // snapped-to side within buffersize. Example: (10.001,5) moves onto (10,5), 0.001
            // away.
            for (int i = 0; i < ca.Length; i++)
            {
                for (int j = 0; j < cb.Length; j++)
                {
                    for (int k = 0; k < cb[j].Length; k++)
                    {
                        // A starting value far above any distance that can be accepted (at most
                        // 0.00283), so the first vertex within reach is always taken.
                        double minimum = 99999d;
                        Point p1 = new Point(cb[j][k]);
                        for (int l = 0; l < ca[i].Length; l++)
                        {
                            Point p2 = new Point(ca[i][l]);
                            // Rounding to five decimals makes distances of 0.002834 or less
                            // compare as 0.00283, so vertices at the edge of the tolerance still
                            // snap.
                            double d = System.Math.Round(p2.Distance(p1), 5);

                            if (d <= buffersize && d < minimum)
                            {
                                minimum = d;
                                // The vertex is replaced by the target coordinate itself, so later
                                // Relate and Equals calls see identical coordinates instead of
                                // near-equal ones.
                                cb[j][k] = ca[i][l];
                                // An exact hit cannot be improved, so the remaining vertices of
                                // this ring are not examined.
                                if (minimum == 0) break; //if equality break
                            }
                        }
                    }
                }
            }
            // Second pass, for a snapped-to line or polygon: each vertex of the snapping side that
            // lies within buffersize of a segment moves to its projection on the nearest segment,
            // and that projected point is inserted into the snapped-to side. Example: a vertex
            // (5,0.002) near the segment (0,0)-(10,0) becomes (5,0), and the ring becomes
            // (0,0),(5,0),(10,0).
            for (int i = 0; i < ca.Length; i++)
            {
                for (int j = 0; j < cb.Length; j++)
                {
                    Coordinate[] newGeom = ca[i];
                    if (snapToGeometry is LineString || snapToGeometry is Polygon)
                    {
                        LineString l1 = new LineString(ca[i]);
                        LineSegment[] segments = ToLineSegments(l1);
                        for (int k = 0; k < cb[j].Length; k++)
                        {
                            double minimum = 99999d;
                            Point p1 = new Point(cb[j][k]);
                            // The distance to the whole line decides whether this vertex is within
                            // reach at all. The loop below only picks the segment.
                            double d = System.Math.Round(l1.Distance(p1), 5);
                            if (d <= buffersize)
                            {
                                Coordinate closestcoordinate = null;
                                int index = 0;
                                minimum = d;
                                // Using <= lets a later segment at equal distance win. This
                                // happens when the vertex lies closest to the point shared by two
                                // consecutive segments.
                                for (int l = 0; l < segments.Length; l++)
                                {
                                    d = System.Math.Round(segments[l].Distance(p1.Coordinate), 5);
                                    if (d <= minimum)
                                    {
                                        minimum = d;
                                        // ClosestPoint is the perpendicular foot on the segment,
                                        // or the nearer endpoint when the foot falls outside the
                                        // segment.
                                        closestcoordinate = segments[l].ClosestPoint(p1.Coordinate);
                                        index = l;
                                    }
                                }
                                if (closestcoordinate != null)
                                {
                                    cb[j][k] = closestcoordinate;
                                    // Rings are closed, so when the first or last vertex moves,
                                    // the other end moves with it to keep the ring's first and
                                    // last coordinates equal.
                                    if (snappingGeometry is Polygon)
                                    {
                                        if (k == 0) cb[j][cb[j].Length - 1] = closestcoordinate;
                                        else if (k == cb[j].Length - 1) cb[j][0] = closestcoordinate;
                                    }
                                    // The projected point is placed after the start of segment
                                    // index. insertVertex leaves the array unchanged when an equal
                                    // coordinate is already present, so snapping onto an existing
                                    // vertex adds nothing.
                                    newGeom = insertVertex(newGeom, index, closestcoordinate);
                                    // Segments and line are rebuilt, because a later vertex must
                                    // be measured against the edge split by this insertion.
                                    segments = ToLineSegments(newGeom);
                                    l1 = new LineString(newGeom);
                                }
                            }
                        }
                    }
                    // Written back per ring pair, so the next ring of the snapping side sees the
                    // vertices already inserted.
                    ca[i] = newGeom;
                }
            }
            // Third pass, the mirror of the second for a snapping line or polygon: every vertex of
            // the snapped-to side within buffersize of the snapping side is inserted into it
            // unchanged, not projected. Example: a vertex (5,0.001) next to the segment
            // (0,0)-(10,0) turns that segment into (0,0),(5,0.001),(10,0).
            for (int i = 0; i < ca.Length; i++)
            {
                for (int j = 0; j < cb.Length; j++)
                {
                    Coordinate[] newGeom = cb[j];
                    if (snappingGeometry is LineString || snappingGeometry is Polygon)
                    {
                        LineString l1 = new LineString(cb[j]);
                        LineSegment[] segments = ToLineSegments(l1);
                        for (int k = 0; k < ca[i].Length; k++)
                        {
                            double minimum = 99999d;
                            Point p1 = new Point(ca[i][k]);
                            double d = System.Math.Round(l1.Distance(p1), 5);
                            if (d <= buffersize)
                            {
                                Coordinate closestcoordinate = null;
                                int index = 0;
                                minimum = d;
                                for (int l = 0; l < segments.Length; l++)
                                {
                                    d = System.Math.Round(segments[l].Distance(p1.Coordinate), 5);
                                    if (d <= minimum)
                                    {
                                        minimum = d;
                                        // The vertex itself is used rather than the point on the
                                        // segment, so both sides end up holding that exact
                                        // coordinate.
                                        closestcoordinate = ca[i][k];
                                        index = l;
                                    }
                                }
                                if (closestcoordinate != null)
                                {
                                    newGeom = insertVertex(newGeom, index, closestcoordinate);
                                    segments = ToLineSegments(newGeom);
                                    l1 = new LineString(newGeom);
                                }
                            }
                        }
                    }
                    cb[j] = newGeom;
                }
            }
            // Rebuild. Points take the first coordinate and lines the first array. For polygons,
            // only ring 0 becomes the shell, and any other ring becomes a hole only if it still
            // has more than 3 coordinates, the least a closed ring can have.
            if (snapToGeometry is Point)
                snapToGeometry = new Point(ca[0][0]);
            else if (snapToGeometry is LineString)
                snapToGeometry = new LineString(ca[0]);
            else if (snapToGeometry is Polygon)
            {
                ArrayList list = new ArrayList();
                for (int i = 1; i < ca.Length; i++)
                {
                    if (ca[i].Length > 3) 
                        list.Add(new LinearRing(ca[i]));
                }
                // Any holes that shrank to 3 or fewer coordinates during cleaning are dropped
                // rather than rebuilt.
                snapToGeometry = new Polygon(new LinearRing(ca[0]), (LinearRing[])list.ToArray(typeof(LinearRing)));
            }
            // The snapping side is rebuilt by the same rules from cb.
            if (snappingGeometry is Point)
                snappingGeometry = new Point(cb[0][0]);
            else if (snappingGeometry is LineString)
                snappingGeometry = new LineString(cb[0]);
            else if (snappingGeometry is Polygon)
            {
                ArrayList list = new ArrayList();
                for (int i = 1; i < cb.Length; i++)
                {
                    if (cb[i].Length > 3)
                        list.Add(new LinearRing(cb[i]));
                }
                snappingGeometry = new Polygon(new LinearRing(cb[0]), (LinearRing[])list.ToArray(typeof(LinearRing)));
            }
        }


        /// <summary>
        /// Thins a vertex list. Starting from the first vertex, it keeps a vertex only when it lies
        /// more than buffersize from the last kept one. The final kept vertex is replaced by the
        /// first one when the two are closer than buffersize. Example: (0,0),(0.001,0),(1,0)
        /// becomes (0,0),(1,0).
        /// </summary>
        Coordinate[] clean(Coordinate[] dirtyCoordinates)
        {
            Coordinate[] cleanCoordinates;
            CoordinateList cl = new CoordinateList();
            // The first vertex is always kept, so an empty array throws here.
            cl.Add(dirtyCoordinates[0]);
            for (int i = 0; i < dirtyCoordinates.Length; i++)
            {
                Coordinate d1 = dirtyCoordinates[i];
                // The inner loop walks forward from the last kept vertex and skips every vertex
                // that is still within reach of it.
                for (int j = i; j < dirtyCoordinates.Length; j++)
                {
                    if (j < dirtyCoordinates.Length - 1)
                    {
                        Coordinate d2 = dirtyCoordinates[j + 1];
                        // The comparison is strict and unrounded: a vertex exactly 0.00283 from
                        // the last kept one is dropped.
                        if (d1.Distance(d2) > buffersize)
                        {
                            cl.Add(d2);
                            // Setting i to j makes the outer loop continue, after its own
                            // increment, from the vertex just added, which becomes the new
                            // reference.
                            i = j;
                            break;
                        }
                    }else
                    {
                        // On reaching the end, the last kept vertex is compared with the first
                        // one. For a closed ring the final vertex equals the first and is swapped
                        // for it, so the ring stays closed. An open line whose end lies within the
                        // tolerance of its start becomes closed in the same way.
                        Coordinate d2 = dirtyCoordinates[0];
                        if (d1.Distance(d2) < buffersize)
                        {
                            // Replaces the last kept vertex rather than appending, so the result
                            // does not end in two near-duplicate points.
                            cl.RemoveAt(cl.Count - 1);
                            cl.Add(d2);
                        }
                        i = j;
                        break;
                    }
                }
            }
            cleanCoordinates = cl.ToCoordinateArray();
            return cleanCoordinates;
        }

        /// <summary>
        /// Returns a new array with closestPoint placed after the element at index j. Example:
        /// [A,B,C] with j 0 and point P gives [A,P,B,C]. When j lies past the end, nothing is
        /// inserted.
        /// </summary>
        Coordinate[] insertVertex(Coordinate[] coordinates, int j, Coordinate closestPoint)
        {
            ArrayList coordinateList = ArrayList.Adapter(coordinates);
            // Contains compares coordinates with Equals, so a point that already exists in the
            // list is not inserted a second time and the original array is returned.
            if (coordinateList.Contains(closestPoint))
                return coordinates;
            ArrayList result = new ArrayList();
            int index = 0;
            foreach (Coordinate c in coordinateList)
            {
                result.Add(coordinates[index]);
                if (index == j)
                    result.Add(closestPoint);
                index++;
            }
            return (Coordinate[])result.ToArray(typeof(Coordinate));
        }

        /// <summary>
        /// Splits a line into consecutive segments: n coordinates give n-1 segments, and fewer than
        /// 2 coordinates give an empty array.
        /// </summary>
        LineSegment[] ToLineSegments(LineString lineString)
        {
            Coordinate[] coordinates = lineString.Coordinates;
            ArrayList segments = new ArrayList();
            for (int i = 0; i < coordinates.Length - 1; i++)
            {
                LineSegment ls = new LineSegment(coordinates[i], coordinates[i + 1]);
                segments.Add(ls);
            }
            return (LineSegment[])segments.ToArray(typeof(LineSegment));
        }

        /// <summary>
        /// Same split for a raw coordinate array. snap uses it after insertVertex, when no
        /// LineString has been rebuilt yet.
        /// </summary>
        LineSegment[] ToLineSegments(Coordinate[] coordinates)
        {
            ArrayList segments = new ArrayList();
            for (int i = 0; i < coordinates.Length - 1; i++)
            {
                LineSegment ls = new LineSegment(coordinates[i], coordinates[i + 1]);
                segments.Add(ls);
            }
            return (LineSegment[])segments.ToArray(typeof(LineSegment));
        }

        /// <summary>
        /// Creates the three error tables that addError writes to and that addErrors searches. All
        /// three have the same six text columns: the first three describe the tested feature, the
        /// last three its partner, which stay empty for single-feature errors.
        /// </summary>
        void newErrorFds()
        {
            errorFds = new FeatureDataSet();
            FeatureDataTable topologyErrorFdtPolygon = new FeatureDataTable();
            topologyErrorFdtPolygon.Columns.Add("IDN1");
            topologyErrorFdtPolygon.Columns.Add("ENT1");
            topologyErrorFdtPolygon.Columns.Add("TPC1");
            topologyErrorFdtPolygon.Columns.Add("IDN2");
            topologyErrorFdtPolygon.Columns.Add("ENT2");
            topologyErrorFdtPolygon.Columns.Add("TPC2");
            topologyErrorFdtPolygon.TableName = "PolygonError";
            FeatureDataTable topologyErrorFdtLine = new FeatureDataTable();
            topologyErrorFdtLine.Columns.Add("IDN1");
            topologyErrorFdtLine.Columns.Add("ENT1");
            topologyErrorFdtLine.Columns.Add("TPC1");
            topologyErrorFdtLine.Columns.Add("IDN2");
            topologyErrorFdtLine.Columns.Add("ENT2");
            topologyErrorFdtLine.Columns.Add("TPC2");
            topologyErrorFdtLine.TableName = "LineError";
            FeatureDataTable topologyErrorFdtPoint = new FeatureDataTable();
            topologyErrorFdtPoint.Columns.Add("IDN1");
            topologyErrorFdtPoint.Columns.Add("ENT1");
            topologyErrorFdtPoint.Columns.Add("TPC1");
            topologyErrorFdtPoint.Columns.Add("IDN2");
            topologyErrorFdtPoint.Columns.Add("ENT2");
            topologyErrorFdtPoint.Columns.Add("TPC2");
            topologyErrorFdtPoint.TableName = "PointError";
            errorFds.Tables.Add(topologyErrorFdtPolygon);
            errorFds.Tables.Add(topologyErrorFdtLine);
            errorFds.Tables.Add(topologyErrorFdtPoint);
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted DataTable.Select literal.
        /// Example: a'b becomes a''b. A null value is returned as null.
        /// </summary>
        static string escapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Records a feature without a partner. It is skipped when any existing error row, paired
        /// or not, already names this IDN and ENT with a geometry equal to g0.
        /// </summary>
        void addErrors(Geometry g0, string thisIdn, string thisEnt, string thisTpc)
        {
            // Matches rows in which the feature appears on either side of a pair. Example: IDN 7
            // and ENT X gives (IDN1 = '7' AND ENT1 = 'X') OR (IDN2 = '7' AND ENT2 = 'X').
            string selectString = "(IDN1 = '" + escapeFilterValue(thisIdn) + "' AND ENT1 = '" + escapeFilterValue(thisEnt) + "') OR (IDN2 = '" + escapeFilterValue(thisIdn) + "' AND ENT2 = '" + escapeFilterValue(thisEnt) + "')";
            DataRow[] drArrayPolygon = errorFds.Tables["PolygonError"].Select(selectString);
            DataRow[] drArrayLine = errorFds.Tables["LineError"].Select(selectString);
            DataRow[] drArrayPoint = errorFds.Tables["PointError"].Select(selectString);

            // A feature not yet mentioned anywhere is simply added.
            if (drArrayPolygon.Length == 0 && drArrayLine.Length == 0 && drArrayPoint.Length == 0)
            {
                addError(g0, thisIdn, thisEnt, thisTpc, "", "", "");
            }
            else if (Array.Find(drArrayPolygon, delegate(DataRow d)
                                {
                                    return GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory).Equals(g0);
                                })==null &&
                 Array.Find(drArrayLine, delegate(DataRow d)
                                {
                                    return GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory).Equals(g0);
                                })==null &&
                 Array.Find(drArrayPoint, delegate(DataRow d)
                                {
                                    return GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory).Equals(g0);
                                })==null)
            {
                addError(g0, thisIdn, thisEnt, thisTpc, "", "", "");
            }
        }

        /// <summary>
        /// Records the parts of a failing pair. getErrorGeometries computes the pieces, and each
        /// piece is stored unless the same pair, in either order, already has a reasonably equal
        /// piece in the table for its type.
        /// </summary>
        void addErrors(Geometry g0, string thisIdn, string thisEnt, string thisTpc, Geometry g1, string otherIdn, string otherEnt, string otherTpc, string[] intersectionMatrices)
        {
            // Matches the pair in both orders, so testing A against B and later B against A does
            // not store the same piece twice.
            string selectString = "(IDN1 = '" + escapeFilterValue(thisIdn) + "' AND ENT1 = '" + escapeFilterValue(thisEnt) + "' AND IDN2 = '" + escapeFilterValue(otherIdn) + "' AND ENT2 = '" + escapeFilterValue(otherEnt) + "') OR (IDN1 = '" + escapeFilterValue(otherIdn) + "' AND ENT1 = '" + escapeFilterValue(otherEnt) + "' AND IDN2 = '" + escapeFilterValue(thisIdn) + "' AND ENT2 = '" + escapeFilterValue(thisEnt) + "')";
            // Pieces are computed from the geometries as passed in, which the callers have already
            // snapped.
            ArrayList errorGeometries = getErrorGeometries(g0, g1, intersectionMatrices);
            DataRow[] drArrayPolygon = errorFds.Tables["PolygonError"].Select(selectString);
            DataRow[] drArrayLine = errorFds.Tables["LineError"].Select(selectString);
            DataRow[] drArrayPoint = errorFds.Tables["PointError"].Select(selectString);
            // A pair that has never been reported gets all its pieces. addError itself drops the
            // pieces that are too small or of an unsupported type.
            if (drArrayPolygon.Length == 0 && drArrayLine.Length == 0 && drArrayPoint.Length == 0)
            {
                foreach (Geometry errorGeometry in errorGeometries)
                {
                    addError(errorGeometry,
                        thisIdn, thisEnt, thisTpc, otherIdn, otherEnt, otherTpc);
                }
            }
            else
            {
                foreach (Geometry errorGeometry in errorGeometries)
                {
                    // A piece counts as new only when it is a Polygon, LineString or Point and no
                    // row of the matching table is reasonably equal to it by
                    // GeometryFunctions.GeometriesReasonablyEqual. Pieces of any other type
                    // evaluate to false and are not stored.
                    bool isNewError =
                        (errorGeometry is Polygon &&
                        Array.Find(drArrayPolygon, delegate(DataRow d)
                                {
                                    return GeometryFunctions.GeometriesReasonablyEqual(GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory), errorGeometry);
                                })==null) ||
                        (errorGeometry is LineString &&
                        Array.Find(drArrayLine, delegate(DataRow d)
                                {
                                    return GeometryFunctions.GeometriesReasonablyEqual(GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory), errorGeometry);
                                })==null) ||
                        (errorGeometry is Point &&
                        Array.Find(drArrayPoint, delegate(DataRow d)
                                {
                                    return GeometryFunctions.GeometriesReasonablyEqual(GeometryConverter.ToNTSGeometry(((FeatureDataRow)d).Geometry, grbGeometryFactory), errorGeometry);
                                })==null);

                    if (isNewError)
                    {
                        addError(errorGeometry,
                            thisIdn, thisEnt, thisTpc, otherIdn, otherEnt, otherTpc);
                    }
                }
            }
        }

        /// <summary>
        /// Variant of getErrorGeometries with the loops nested the other way round: for each of the
        /// nine cells, all patterns are tried, and the cell is left alone when any single pattern
        /// accepts it. When every pattern rejects it, the cell's pieces are filtered against all
        /// the dimensions those patterns asked for.
        /// </summary>
        ArrayList getErrorGeometriesOriginal(Geometry g0, Geometry g1, string[] intersectionMatrices)
        {
            ArrayList alErrorGeometries = null;
            ArrayList alDone = new ArrayList();
            ArrayList alException = null;
            // The full DE-9IM matrix of the pair is computed once, and each cell is then read from
            // it with Get.
            IntersectionMatrix imRelationCompleteGeometry = g0.Relate(g1);
            IntersectionMatrix imCodeFromTopologyErrors;
            // The nine cells are visited as interior, boundary and exterior of g0 against the same
            // three locations of g1.
            Location[] lc0 = new Location[] { Location.Interior, Location.Boundary, Location.Exterior };
            Location[] lc1 = new Location[] { Location.Interior, Location.Boundary, Location.Exterior };
            foreach (Location l0 in lc0)
            {
                foreach (Location l1 in lc1)
                {
                    bool isException = false;
                    // Collects the pattern dimensions that rejected this cell up to the first
                    // pattern that accepts it. It is rebuilt for every cell.
                    alException = new ArrayList();
                    Dimension dRelationCompleteGeometry = imRelationCompleteGeometry.Get(l0, l1);
                    for (int i = 0; i < intersectionMatrices.Length; i++)
                    {
                        imCodeFromTopologyErrors = new IntersectionMatrix(intersectionMatrices[i]);
                        Dimension dCodeFromTopologyErrors = imCodeFromTopologyErrors.Get(l0, l1);
                        // A pattern cell accepts the actual value when it is '*', when it is 'T'
                        // and the actual value is 0, 1 or 2, or when both are identical. Example:
                        // pattern 'T' against an actual F is rejected, while pattern '1' against
                        // an actual 1 is accepted.
                        if (dCodeFromTopologyErrors == Dimension.Dontcare ||
                             (dCodeFromTopologyErrors == Dimension.True &&
                             (dRelationCompleteGeometry == Dimension.Point ||
                             dRelationCompleteGeometry == Dimension.Curve ||
                             dRelationCompleteGeometry == Dimension.Surface))
                             || dRelationCompleteGeometry == dCodeFromTopologyErrors)
                        {
                            isException = true;
                            break;
                        }
                        alException.Add(dCodeFromTopologyErrors);
                    }
                    if (!isException)
                    {
                        // Dispatches on the cell. When the actual value is F, the whole g0 is
                        // taken as the error. Otherwise the overlay helper for that cell cuts out
                        // the part where the relation occurs.
                        switch (l1)
                        {
                            case Location.Interior:
                                if (l0 == Location.Interior)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionInteriorTwoGeometries(g0, g1);
                                    }
                                }
                                else if (l0 == Location.Boundary)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionBoundaryFirstGeometryWithInteriorSecondGeometry(g0, g1);
                                    }
                                }
                                else
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionExteriorFirstGeometryWithInteriorSecondGeometry(g0, g1);
                                    }
                                }
                                break;

                            case Location.Boundary:
                                if (l0 == Location.Interior)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionInteriorFirstGeometryWithBoundarySecondGeometry(g0, g1);
                                    }
                                }
                                else if (l0 == Location.Boundary)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionBoundaryFirstWithBoundarySecondGeometry(g0, g1);
                                    }
                                }
                                else
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionExteriorFirstGeometryWithBoundarySecondGeometry(g0, g1);
                                    }
                                }
                                break;

                            case Location.Exterior:
                                if (l0 == Location.Interior)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionInteriorFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                    }
                                }
                                else if (l0 == Location.Boundary)
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionBoundaryFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                    }
                                }
                                else
                                {
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alErrorGeometries = addGeometry(g0);
                                    }
                                    else
                                    {
                                        alErrorGeometries = getIntersectionExteriorFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                    }
                                }
                                break;
                        }
                        // Each piece is kept only once across all cells, and pieces equal to one
                        // already kept are skipped.
                        foreach (Geometry errorGeometry in alErrorGeometries)
                        {
                            bool notLegal = false;
                            foreach (Geometry g in alDone)
                            {
                                if (g.Equals(errorGeometry))
                                {
                                    notLegal = true;
                                }
                            }

                            if (!notLegal)
                            {
                                // A piece whose type has the very dimension some rejecting pattern
                                // asked for is not reported. Every piece is kept when the cell was
                                // empty (F).
                                if (dRelationCompleteGeometry == Dimension.False)
                                {
                                    alDone.Add(errorGeometry);
                                }
                                else if (errorGeometry is Point &&
                                    (!alException.Contains(Dimension.Point)))
                                {
                                    alDone.Add(errorGeometry);
                                }
                                else if (errorGeometry is LineString &&
                                    (!alException.Contains(Dimension.Curve)))
                                {
                                    alDone.Add(errorGeometry);
                                }
                                else if (errorGeometry is Polygon &&
                                    (!alException.Contains(Dimension.Surface)))
                                {
                                    alDone.Add(errorGeometry);
                                }
                            }
                        }
                    }
                }
            }
            return alDone;
        }

        /// <summary>
        /// Builds the error pieces of a pair. Every pattern is checked cell by cell against the
        /// pair's actual matrix. For each cell a pattern rejects, the part of the geometries where
        /// that cell's relation occurs, or the whole g0 when the cell is empty, is collected. The
        /// result is a list of distinct geometries over all patterns. Example: two overlapping
        /// polygons tested with "FF*FF****" fail the interior/interior cell, which yields the
        /// overlap area, and the interior/boundary cell, which yields the part of g1's boundary
        /// inside g0.
        /// </summary>
        ArrayList getErrorGeometries(Geometry g0, Geometry g1, string[] intersectionMatrices)
        {
            ArrayList alErrorGeometries = null;
            ArrayList alDone = new ArrayList();
            ArrayList alException = null;
            IntersectionMatrix imRelationCompleteGeometry = g0.Relate(g1);
            IntersectionMatrix imCodeFromTopologyErrors;
            Location[] lc0 = new Location[] { Location.Interior, Location.Boundary, Location.Exterior };
            Location[] lc1 = new Location[] { Location.Interior, Location.Boundary, Location.Exterior };

            // The outer loop runs over the patterns, so a cell that one pattern accepts can still
            // produce pieces for another pattern that rejects it.
            for (int i = 0; i < intersectionMatrices.Length; i++)                
            {
                imCodeFromTopologyErrors = new IntersectionMatrix(intersectionMatrices[i]);
                foreach (Location l0 in lc0)
                {
                    foreach (Location l1 in lc1)
                    {
                        bool isException = false;
                        // Fresh for each cell and pattern, so it holds at most the one dimension
                        // this pattern wanted for this cell.
                        alException = new ArrayList();
                        Dimension dRelationCompleteGeometry = imRelationCompleteGeometry.Get(l0, l1);
                        Dimension dCodeFromTopologyErrors = imCodeFromTopologyErrors.Get(l0, l1);
                        // Same acceptance rule as in the variant above: '*', 'T' against 0, 1 or
                        // 2, or an exact match.
                        if (dCodeFromTopologyErrors == Dimension.Dontcare ||
                             (dCodeFromTopologyErrors == Dimension.True &&
                             (dRelationCompleteGeometry == Dimension.Point ||
                             dRelationCompleteGeometry == Dimension.Curve ||
                             dRelationCompleteGeometry == Dimension.Surface))
                             || dRelationCompleteGeometry == dCodeFromTopologyErrors)
                        {
                            isException = true;
                        }
                        else
                        {
                            // The dimension the pattern wanted is remembered, so that pieces which
                            // already have that dimension are not reported as errors.
                            alException.Add(dCodeFromTopologyErrors);
                        }
                        if (!isException)
                        {
                            switch (l1)
                            {
                                case Location.Interior:
                                    if (l0 == Location.Interior)
                                    {
                                        // An actual F means the two parts do not meet at all, so
                                        // the whole of g0 is reported for this cell.
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionInteriorTwoGeometries(g0, g1);
                                        }
                                    }
                                    else if (l0 == Location.Boundary)
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionBoundaryFirstGeometryWithInteriorSecondGeometry(g0, g1);
                                        }
                                    }
                                    else
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionExteriorFirstGeometryWithInteriorSecondGeometry(g0, g1);
                                        }
                                    }
                                    break;

                                case Location.Boundary:
                                    if (l0 == Location.Interior)
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionInteriorFirstGeometryWithBoundarySecondGeometry(g0, g1);
                                        }
                                    }
                                    else if (l0 == Location.Boundary)
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionBoundaryFirstWithBoundarySecondGeometry(g0, g1);
                                        }
                                    }
                                    else
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionExteriorFirstGeometryWithBoundarySecondGeometry(g0, g1);
                                        }
                                    }
                                    break;

                                case Location.Exterior:
                                    if (l0 == Location.Interior)
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionInteriorFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                        }
                                    }
                                    else if (l0 == Location.Boundary)
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionBoundaryFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                        }
                                    }
                                    else
                                    {
                                        if (dRelationCompleteGeometry == Dimension.False)
                                        {
                                            alErrorGeometries = addGeometry(g0);
                                        }
                                        else
                                        {
                                            alErrorGeometries = getIntersectionExteriorFirstGeometryWithExteriorSecondGeometry(g0, g1);
                                        }
                                    }
                                    break;
                            }
                            // Pieces equal to one already collected, from an earlier cell or
                            // pattern, are not added again.
                            foreach (Geometry errorGeometry in alErrorGeometries)
                            {
                                bool notLegal = false;
                                foreach (Geometry g in alDone)
                                {
                                    if (g.Equals(errorGeometry))
                                    {
                                        notLegal = true;
                                    }
                                }

                                if (!notLegal)
                                {
                                    // Example: the pattern asks '1' for interior/interior and the
                                    // actual value is 2, so alException holds Curve. Polygon
                                    // pieces of the overlap are reported, while line pieces would
                                    // not be.
                                    if (dRelationCompleteGeometry == Dimension.False)
                                    {
                                        alDone.Add(errorGeometry);
                                    }
                                    else if (errorGeometry is Point &&
                                        (!alException.Contains(Dimension.Point)))
                                    {
                                        alDone.Add(errorGeometry);
                                    }
                                    else if (errorGeometry is LineString &&
                                        (!alException.Contains(Dimension.Curve)))
                                    {
                                        alDone.Add(errorGeometry);
                                    }
                                    else if (errorGeometry is Polygon &&
                                        (!alException.Contains(Dimension.Surface)))
                                    {
                                        alDone.Add(errorGeometry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The pieces are still NTS geometries. addErrors decides which of them are stored.
            return alDone;
        }

        /// <summary>
        /// Wraps a single geometry in a list so that every branch of the cell dispatch yields a
        /// list.
        /// </summary>
        ArrayList addGeometry(Geometry g0)
        {
            return new ArrayList() { g0 };
        }

        /// <summary>
        /// Interior/interior: the intersection of the two geometries, minus both boundaries, which
        /// leaves only the parts where the interiors overlap.
        /// </summary>
        ArrayList getIntersectionInteriorTwoGeometries(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g0, g1,
                SpatialFunction.Intersection);
            Geometry[] geomsArray;
            // The boundaries are subtracted as a collection in a second overlay. If that overlay
            // fails, getResultGeometry retries with buffered inputs.
            Geometry[] errorGeometries = new Geometry[] { g0.Boundary, g1.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Interior of g0 against boundary of g1: the part of g1's boundary lying inside g0, with
        /// g0's own boundary removed.
        /// </summary>
        ArrayList getIntersectionInteriorFirstGeometryWithBoundarySecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g0, g1.Boundary,
                SpatialFunction.Intersection);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g0.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Interior of g0 against exterior of g1: g0 minus g1, with both boundaries removed.
        /// </summary>
        ArrayList getIntersectionInteriorFirstGeometryWithExteriorSecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g0, g1,
                SpatialFunction.Difference);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g0.Boundary, g1.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Boundary of g0 against interior of g1: g0's boundary inside g1, minus g1's boundary.
        /// </summary>
        ArrayList getIntersectionBoundaryFirstGeometryWithInteriorSecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g0.Boundary, g1,
                SpatialFunction.Intersection);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g1.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Boundary/boundary: the shared boundary parts, with nothing removed, so shared edges come
        /// out as lines and single touch points as points.
        /// </summary>
        ArrayList getIntersectionBoundaryFirstWithBoundarySecondGeometry(Geometry g0, Geometry g1)
        {
            return getResultGeometry(g0.Boundary, g1.Boundary,
                SpatialFunction.Intersection);
        }

        /// <summary>
        /// Boundary of g0 against exterior of g1: the part of g0's boundary outside g1, minus g1's
        /// boundary.
        /// </summary>
        ArrayList getIntersectionBoundaryFirstGeometryWithExteriorSecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g0.Boundary, g1,
                SpatialFunction.Difference);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g1.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Exterior of g0 against interior of g1: g1 minus g0, with both boundaries removed. The
        /// operands are swapped relative to the interior/exterior case.
        /// </summary>
        ArrayList getIntersectionExteriorFirstGeometryWithInteriorSecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g1, g0,
                SpatialFunction.Difference);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g0.Boundary, g1.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Exterior of g0 against boundary of g1: the part of g1's boundary outside g0, minus g0's
        /// boundary.
        /// </summary>
        ArrayList getIntersectionExteriorFirstGeometryWithBoundarySecondGeometry(Geometry g0, Geometry g1)
        {
            ArrayList geometries = getResultGeometry(g1.Boundary, g0,
                SpatialFunction.Difference);
            Geometry[] geomsArray;
            Geometry[] errorGeometries = new Geometry[] { g0.Boundary };
            geomsArray = (Geometry[])geometries.ToArray(typeof(Geometry));
            geometries = getResultGeometry(new GeometryCollection(geomsArray), new GeometryCollection(errorGeometries),
                SpatialFunction.Difference);
            return geometries;
        }

        /// <summary>
        /// Exterior/exterior produces no pieces, so this cell is only ever reported as the whole
        /// g0, when its actual value is F.
        /// </summary>
        ArrayList getIntersectionExteriorFirstGeometryWithExteriorSecondGeometry(Geometry g0, Geometry g1)
        {
            return new ArrayList();
        }

        /// <summary>
        /// Runs one NTS overlay and flattens the result into a list of its members. When the plain
        /// overlay throws, it is retried with g0 and then with g1 widened by 0.0001. The 0.0001
        /// band added by the widening is subtracted from the result again. A failure in the last
        /// retry propagates to the caller.
        /// </summary>
        ArrayList getResultGeometry(Geometry g0, Geometry g1, SpatialFunction spatialFunction)
        {
            ArrayList alResultGeometry = new ArrayList();
            Geometry resultGeometry = null;
            try
            {
                OverlayOp op = new OverlayOp(g0, g1);
                resultGeometry = op.GetResultGeometry(spatialFunction);
            }
            catch
            {
                try
                {
                    // First retry: g0 widened by 0.0001. A polygon then loses a 0.0001 band along
                    // its boundary from the result, while any other geometry type has its whole
                    // widened shape subtracted.
                    OverlayOp op = new OverlayOp(g0.Buffer(0.0001), g1);
                    resultGeometry = op.GetResultGeometry(spatialFunction);
                    if (g0 is Polygon)
                    {
                        resultGeometry = resultGeometry.Difference(((Polygon)g0).Boundary.Buffer(0.0001));
                    }else
                    {
                        resultGeometry = resultGeometry.Difference(g0.Buffer(0.0001));
                    }
                }
                catch
                {
                    // Second retry: the same with g1 widened instead. It has no catch, so its
                    // exception reaches addErrors and from there the calling test.
                    OverlayOp op = new OverlayOp(g0, g1.Buffer(0.0001));
                    resultGeometry = op.GetResultGeometry(spatialFunction);
                    if (g1 is Polygon)
                    {
                        resultGeometry = resultGeometry.Difference(((Polygon)g1).Boundary.Buffer(0.0001));
                    }
                    else
                    {
                        resultGeometry = resultGeometry.Difference(g1.Buffer(0.0001));
                    }
                }
            }
            // Multi geometries are GeometryCollections in NTS, so a MultiPolygon result is split
            // into Polygon members. This is how pieces end up as single polygons, lines or points.
            // An empty collection yields an empty list.
            if (resultGeometry is GeometryCollection)
            {
                for (int i = 0; i < ((GeometryCollection)resultGeometry).NumGeometries; i++)
                {
                    alResultGeometry.Add(((GeometryCollection)resultGeometry).GetGeometryN(i));
                }
            }
            else
            {
                // A single geometry is added as it is, even when it is empty.
                alResultGeometry.Add(resultGeometry);
            }
            return alResultGeometry;
        }

        /// <summary>
        /// Stores one error geometry in the table for its type, with both features' attributes.
        /// Slivers below the tolerance are dropped, and any exception, including the one for an
        /// unsupported type, is swallowed, so the error is then silently not stored.
        /// </summary>
        void addError(Geometry error, string thisIdn, string thisEnt, string thisTpc, string otherIdn, string otherEnt, string otherTpc)
        {
            try
            {
                // Minimum sizes come from buffersize: a line must be at least 0.00283 long and a
                // polygon must cover at least 0.00283 * 0.00283 = 0.0000080089. Points are never
                // dropped by size.
                if ((error is LineString && ((LineString)error).Length < buffersize) ||
                    (error is Polygon && ((Polygon)error).Area < (buffersize * buffersize)))
                {
                    return;
                }
                FeatureDataRow fdrTopologyError = null;
                // Only Polygon, LineString and Point get a row. Any other type leaves
                // fdrTopologyError null, and the exception at the next step is caught below.
                if (error is Polygon)
                {
                    fdrTopologyError = errorFds.Tables["PolygonError"].NewRow();
                }
                else if (error is LineString)
                {
                    fdrTopologyError = errorFds.Tables["LineError"].NewRow();
                }
                else if (error is Point)
                {
                    fdrTopologyError = errorFds.Tables["PointError"].NewRow();
                }
                // The geometry is converted back to SharpMap, because the error tables are
                // SharpMap FeatureDataTables.
                fdrTopologyError.Geometry = GeometryConverter.ToSharpMapGeometry(error);
                fdrTopologyError["IDN1"] = thisIdn;
                fdrTopologyError["ENT1"] = thisEnt;
                fdrTopologyError["TPC1"] = thisTpc;
                fdrTopologyError["IDN2"] = otherIdn;
                fdrTopologyError["ENT2"] = otherEnt;
                fdrTopologyError["TPC2"] = otherTpc;
                if (error is Polygon)
                {
                    errorFds.Tables["PolygonError"].AddRow(fdrTopologyError);
                }
                else if (error is LineString)
                {
                    errorFds.Tables["LineError"].AddRow(fdrTopologyError);
                }
                else if (error is Point)
                {
                    errorFds.Tables["PointError"].AddRow(fdrTopologyError);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the in-memory selection. The workingDirectory argument is not passed on.
        /// </summary>
        public FeatureDataTable SelectByTopology(DirectoryInfo workingDirectory, FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            return selectByTopology(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Returns copies of the rows of fdt that have at least one neighbour in
        /// OtherFeatureDataTable whose snapped relation matches any pattern. Every row is compared
        /// with every row of the other table, without a spatial index, after all geometries and
        /// keys have been prepared once.
        /// </summary>
        FeatureDataTable selectByTopology(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            // Clone copies the schema only, so the result starts empty with fdt's columns. A null
            // other table returns this empty table.
            FeatureDataTable fdtTargets = fdt.Clone();
            if (OtherFeatureDataTable == null)
            {
                return fdtTargets;
            }
            FeatureDataTable feature = fdt;
            bool hasMatch = false;
            Geometry bufferedG0;
            Geometry g0;
            Geometry g1;
            string idnentG0;
            string idnentG1;
            // Geometries, buffers and keys for fdt are prepared once in parallel arrays indexed
            // like the rows, so the pair loop does no conversions.
            string[] idnEnts = new string[feature.Count];
            Geometry[] geomsG0 = new Geometry[feature.Count];
            Geometry[] geomsG0Buffered = new Geometry[feature.Count];   
            SharpMap.Geometries.Geometry[] sharpmapsG0Buffered = new SharpMap.Geometries.Geometry[feature.Count];
            for (int i = 0; i < feature.Count; i++)
            {
                geomsG0[i] = GeometryConverter.ToNTSGeometry(feature[i].Geometry, grbGeometryFactory);
                geomsG0Buffered[i] = AddBuffer(geomsG0[i], buffersize);
                sharpmapsG0Buffered[i] = GeometryConverter.ToSharpMapGeometry(geomsG0Buffered[i]);
                FeatureDataRow fdr = feature[i];
                string idnEnt = "";
                // The key joins ENT and IDN, each only when its column exists. Example: ENT X and
                // IDN 7 give "ent=Xidn=7". When both columns are missing the key is empty, and
                // rows with equal geometry are then taken to be the same feature.
                if (fdr.Table.Columns.Contains("ENT"))
                {
                    idnEnt += "ent=" + fdr["ENT"];
                }
                if (fdr.Table.Columns.Contains("IDN"))
                {
                    idnEnt += "idn=" + fdr["IDN"];
                }
                idnEnts[i] = idnEnt;
            }
            // The other table's geometries and keys are prepared the same way, but without
            // buffers.
            Geometry[] geomsG1 = new Geometry[OtherFeatureDataTable.Count];
            string[] idnEntsG1 = new string[OtherFeatureDataTable.Count];
            for (int i = 0; i < OtherFeatureDataTable.Count; i++)
            {
                FeatureDataRow feature2 = OtherFeatureDataTable[i];
                geomsG1[i] = GeometryConverter.ToNTSGeometry(feature2.Geometry, grbGeometryFactory);
                string idnEnt = "";
                if (feature2.Table.Columns.Contains("ENT"))
                {
                    idnEnt += "ent=" + feature2["ENT"];
                }
                if (feature2.Table.Columns.Contains("IDN"))
                {
                    idnEnt += "idn=" + feature2["IDN"];
                }
                idnEntsG1[i] = idnEnt;
            }
            // Each row of fdt is checked against every row of the other table. An exception for
            // one row only leaves that row out of the result.
            for (int i = 0; i < geomsG0.Length; i++)
            {
                g0 = geomsG0[i];
                bufferedG0 = geomsG0Buffered[i];
                idnentG0 = idnEnts[i];
                try
                {
                    for (int j = 0; j < geomsG1.Length; j++)
                    {
                        g1 = geomsG1[j];
                        idnentG1 = idnEntsG1[j];
                        hasMatch = false;
                        // The same key with an equal geometry means the row itself, which is
                        // skipped.
                        if (!((idnentG0.Equals(idnentG1)) && (g0.Equals(g1))))
                        {
                            if (bufferedG0.Intersects(g1))
                            {
                                Geometry g0Snap = g0;
                                Geometry g1Snap = g1;
                                snap(ref g0Snap, ref g1Snap);
                                // A pair that becomes identical only after snapping, with the same
                                // key, is also treated as the row itself.
                                if (g0Snap.Equals(g1Snap) && (idnentG0.Equals(idnentG1)))
                                { 
                                    continue; 
                                }
                                foreach (string intersectionMatrix in intersectionMatrices)
                                {
                                    // only one intersection matrix needed
                                    try
                                    {
                                        if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                        {
                                            hasMatch = true;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        hasMatch = true;
                                        break;
                                    }
                                }
                                if (hasMatch) //if a highest IM that matches it does not matter anymore -> match
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // A row is copied once, as soon as one neighbour matched. The geometry is set
                    // apart from ItemArray because it is not one of the columns.
                    if (hasMatch)
                        {
                            FeatureDataRow newRow = fdtTargets.NewRow();
                            newRow.Geometry = feature[i].Geometry;
                            newRow.ItemArray = feature[i].ItemArray;
                            fdtTargets.AddRow(newRow);
                        }
                }
                catch
                {
                }
            }
            return fdtTargets;
        }

        /// <summary>
        /// Same selection as the in-memory version, but the other table is first written to a
        /// temporary shapefile so that candidates come from the shapefile's bounding-box lookup.
        /// The files are deleted again at the end. In this method thatRow is the row of fdt and
        /// thisRow the candidate read from the shapefile.
        /// </summary>
        FeatureDataTable selectByTopology(DirectoryInfo workingDirectory, FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            FeatureDataTable fdtTargets = fdt.Clone();
            if (OtherFeatureDataTable == null)
            {
                return fdtTargets;
            }
            bool hasMatch = false;
            
            Geometry bufferedG0;
            Geometry g0;
            Geometry g1;
            ShapeGeometryTypes shapeType = ShapeGeometryTypes.NullShape;
            // The shape type is taken from the first row only, so an empty other table makes this
            // access throw. Geometry types other than Point, Point3D, LineString and Polygon leave
            // NullShape.
            if (OtherFeatureDataTable[0].Geometry is SharpMap.Geometries.Point ||
                OtherFeatureDataTable[0].Geometry is SharpMap.Geometries.Point3D)
                shapeType = ShapeGeometryTypes.Point;
            else if (OtherFeatureDataTable[0].Geometry is SharpMap.Geometries.LineString)
                shapeType = ShapeGeometryTypes.LineString;
            else if (OtherFeatureDataTable[0].Geometry is SharpMap.Geometries.Polygon)
                shapeType = ShapeGeometryTypes.Polygon;
            // A random name avoids clashes with other files in the working directory. The same
            // name, with the extensions listed below, is deleted after the loop.
            string randomFile = Path.GetRandomFileName();
            FDTFunctions.WriteFeatureDataTableToShape(workingDirectory.FullName, randomFile, OtherFeatureDataTable, shapeType);
            // The path is joined with a backslash separator.
            ShapeFile otherShape = new ShapeFile(workingDirectory.FullName + @"\" +
                        randomFile + ".shp", true);
            otherShape.Open();
            foreach (FeatureDataRow thatRow in fdt)
            {
                try
                {
                    g0 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);
                    bufferedG0 = AddBuffer(g0, buffersize);
                    if (bufferedG0.IsEmpty)
                        continue;

                    SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(bufferedG0);
                    // Object ids of the shapes whose extent meets the buffer's bounding box. The
                    // precise test follows later.
                    Collection<uint> idList = otherShape.GetObjectIDsInView(sg0.GetBoundingBox());
                    if (idList.Count == 0)
                    {
                        hasMatch = false;
                    }
                    
                    foreach (uint i in idList)
                    {
                        hasMatch = false;
                        // Each candidate is read back from the shapefile, so its attributes are
                        // those written by FDTFunctions.WriteFeatureDataTableToShape.
                        FeatureDataRow thisRow = otherShape.GetFeature(i);
                        g1 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);
                        try
                        {
                            // Self-exclusion falls back step by step when columns are missing: ENT
                            // and IDN first, then IDN alone, then geometry alone. Each failing
                            // indexer moves on to the next check.
                            if ((thatRow["ENT"].ToString() == thisRow["ENT"].ToString() && thatRow["IDN"].ToString() == thisRow["IDN"].ToString()) && g0.Equals(g1))
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            try
                            {
                                if (thatRow["IDN"].ToString() == thisRow["IDN"].ToString() && g0.Equals(g1))
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                if (g0.Equals(g1))
                                {
                                    continue;
                                }
                            }
                        }

                        if (bufferedG0.Intersects(g1))
                        {
                            Geometry g0Snap = g0;
                            Geometry g1Snap = g1;
                            // Snapped copies are tested. g0 and g1 stay unsnapped for the
                            // remaining candidates.
                            snap(ref g0Snap, ref g1Snap);
                            try
                            {
                                // The same fallback chain is repeated on the snapped pair, so a
                                // neighbour that becomes identical after snapping is also skipped
                                // as the row itself.
                                if ((thatRow["ENT"].ToString() == thisRow["ENT"].ToString() && thatRow["IDN"].ToString() == thisRow["IDN"].ToString()) && g0Snap.Equals(g1Snap))
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                try
                                {
                                    if (thatRow["IDN"].ToString() == thisRow["IDN"].ToString() && g0Snap.Equals(g1Snap))
                                    {
                                        continue;
                                    }
                                }
                                catch
                                {
                                    if (g0Snap.Equals(g1Snap))
                                    {
                                        continue;
                                    }
                                }
                            }
                            foreach (string intersectionMatrix in intersectionMatrices)
                            {
                                // only one intersection matrix needed
                                try
                                {
                                    if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                    {
                                        hasMatch = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    hasMatch = true;
                                    break;
                                }
                            }
                            if (hasMatch) //if a highest IM that matches it does not matter anymore -> match
                            {
                                break;
                            }
                        }
                    }
                    // hasMatch is reset per candidate and the loop breaks only on a match, so this
                    // is true only when some candidate matched.
                    if (hasMatch)
                    {
                        FeatureDataRow newRow = fdtTargets.NewRow();
                        newRow.Geometry = thatRow.Geometry;
                        newRow.ItemArray = thatRow.ItemArray;
                        fdtTargets.AddRow(newRow);
                    }
                }
                catch
                {
                }
            }
            // The shapefile is closed before its side files are deleted. Each file is deleted only
            // if it exists, since not every index file is necessarily created.
            otherShape.Close();
            string[] extensionsToBeDeleted = new string[] {".shp", ".shx", ".sbn", ".sbx", ".dbf", ".shp.sidx"};
            for (int i = 0; i < extensionsToBeDeleted.Length; i++)
            {
                if (File.Exists(workingDirectory.FullName + @"\" +
                        randomFile + extensionsToBeDeleted[i]))
                    File.Delete(workingDirectory.FullName + @"\" +
                        randomFile + extensionsToBeDeleted[i]);
            }
            return fdtTargets;
        }

        /// <summary>
        /// Row-by-row selection that uses the provider's bounding-box query instead of comparing
        /// every pair. It has the same self-exclusion fallbacks and the same match rule as the
        /// shapefile version.
        /// </summary>
        FeatureDataTable selectByTopologySlowLane(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            FeatureDataTable fdtTargets = fdt.Clone();
            bool hasMatch = false;
            foreach (FeatureDataRow thatRow in fdt)
            {
                try
                {
                    Geometry g0 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);

                    Geometry g0Buffer = AddBuffer(g0, buffersize);
                    if (!g0Buffer.IsEmpty)
                    {
                        FeatureDataSet fds = new FeatureDataSet();
                        SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                        // A null other table leaves hasMatch false, and no row is selected.
                        if (OtherFeatureDataTable != null)
                        {
                            VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                            FeatureDataTableProvider fdp = new FeatureDataTableProvider(OtherFeatureDataTable);
                            otherVectorlayer.DataSource = fdp;
                            otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                            if (fds.Tables[0].Count == 0)
                            {
                                hasMatch = false;
                            }
                            foreach (FeatureDataRow thisRow in fds.Tables[0])
                            {
                                hasMatch = false;
                                Geometry g1 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);
                                try
                                {
                                    if ((thatRow["ENT"].ToString() == thisRow["ENT"].ToString() && thatRow["IDN"].ToString() == thisRow["IDN"].ToString()) && g0.Equals(g1))
                                    {
                                        continue;
                                    }
                                }
                                catch
                                {
                                    try
                                    {
                                        if (thatRow["IDN"].ToString() == thisRow["IDN"].ToString() && g0.Equals(g1))
                                        {
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                        if (g0.Equals(g1))
                                        {
                                            continue;
                                        }
                                    }
                                }

                                if (g0Buffer.Intersects(g1))
                                {
                                    Geometry g0Snap = g0;
                                    Geometry g1Snap = g1;
                                    snap(ref g0Snap, ref g1Snap);
                                    try
                                    {
                                        if ((thatRow["ENT"].ToString() == thisRow["ENT"].ToString() && thatRow["IDN"].ToString() == thisRow["IDN"].ToString()) && g0Snap.Equals(g1Snap))
                                        {
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            if (thatRow["IDN"].ToString() == thisRow["IDN"].ToString() && g0Snap.Equals(g1Snap))
                                            {
                                                continue;
                                            }
                                        }
                                        catch
                                        {
                                            if (g0Snap.Equals(g1Snap))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    foreach (string intersectionMatrix in intersectionMatrices)
                                    {
                                        // only one intersection matrix needed
                                        try
                                        {
                                            if (g0Snap.Relate(g1Snap, intersectionMatrix))
                                            {
                                                hasMatch = true;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            hasMatch = true;
                                            break;
                                        }
                                    }
                                    if (hasMatch) //if a highest IM that matches it does not matter anymore -> match
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (hasMatch)
                        {
                            FeatureDataRow newRow = fdtTargets.NewRow();
                            newRow.Geometry = thatRow.Geometry;
                            newRow.ItemArray = thatRow.ItemArray;
                            fdtTargets.AddRow(newRow);
                        }
                    }
                }
                catch
                {
                }
            }
            return fdtTargets;
        }

        /// <summary>
        /// In-memory selection of the rows of fdt that have a neighbour matching any pattern.
        /// </summary>
        public FeatureDataTable SelectByTopology(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            return selectByTopology(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Rows of fdt that have no neighbour matching any pattern.
        /// </summary>
        public FeatureDataTable SelectInverseByTopology(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            return selectInverseByTopology(OtherFeatureDataTable, intersectionMatrices);
        }

        /// <summary>
        /// Uses the shapefile-backed selection when a directory is given. When there is none, or
        /// when that path throws (for example on an empty other table), it falls back to the
        /// in-memory selection.
        /// </summary>
        public FeatureDataTable SelectInverseByTopology(DirectoryInfo workingDirectory, FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            try
            {
                if (workingDirectory == null)
                {
                    return selectInverseByTopology(OtherFeatureDataTable, intersectionMatrices);
                }
                return selectInverseByTopology(workingDirectory, OtherFeatureDataTable, intersectionMatrices);
            }
            catch
            {
                return selectInverseByTopology(OtherFeatureDataTable, intersectionMatrices);
            }
        }

        /// <summary>
        /// The inverse is computed by removing the selected rows from fdt, so its result depends on
        /// FeatureDataRowEqual recognizing the copied rows.
        /// </summary>
        FeatureDataTable selectInverseByTopology(DirectoryInfo workingDirectory,
            FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            FeatureDataTable topologyTargets = selectByTopology(
                workingDirectory,
                OtherFeatureDataTable, intersectionMatrices);
            return SubtractFeatureDataTables(fdt, topologyTargets);
        }

        /// <summary>
        /// Same inverse, built on the in-memory selection.
        /// </summary>
        FeatureDataTable selectInverseByTopology(FeatureDataTable OtherFeatureDataTable, string[] intersectionMatrices)
        {
            FeatureDataTable topologyTargets = selectByTopology(
                OtherFeatureDataTable, intersectionMatrices);
            return SubtractFeatureDataTables(fdt, topologyTargets);
        }

        /// <summary>
        /// Returns the rows of the first table that have no equal row in the second, in their
        /// original order. Every pair is compared, so the cost grows with the product of the two
        /// row counts.
        /// </summary>
        FeatureDataTable SubtractFeatureDataTables(FeatureDataTable FeatureDataTable1, FeatureDataTable FeatureDataTable2)
        {
            // This local fdt shadows the field, so the result is built in a clone of
            // FeatureDataTable1, not of the wrapped table.
            FeatureDataTable fdt = FeatureDataTable1.Clone();
            bool rowsEqual = false;
            foreach (FeatureDataRow fdtRow in FeatureDataTable1)
            {
                foreach (FeatureDataRow fdtRow2 in FeatureDataTable2)
                {
                    // The inner loop stops at the first equal row. rowsEqual is reset after each
                    // outer row, so a match does not leak into the next one.
                    rowsEqual = FeatureDataRowEqual(fdtRow, fdtRow2);
                    if (rowsEqual)
                        break;
                }
                if (!rowsEqual)
                {
                    FeatureDataRow newRow = fdt.NewRow();
                    newRow.ItemArray = fdtRow.ItemArray;
                    newRow.Geometry = fdtRow.Geometry;
                    fdt.AddRow(newRow);
                }
                rowsEqual = false;
            }
            return fdt;
        }

        /// <summary>
        /// Two rows are equal when their geometries are equal (checked only when both have one) and
        /// every attribute of fdr2 equals the attribute of fdr1 at the same index. The comparison
        /// runs over fdr2's column count, so fdr1 must have at least as many columns.
        /// </summary>
        bool FeatureDataRowEqual(FeatureDataRow fdr1, FeatureDataRow fdr2)
        {
            bool eql = true;
            // When either geometry is null, only the attributes decide.
            if (fdr1.Geometry != null && fdr2.Geometry != null && !fdr1.Geometry.Equals(fdr2.Geometry)) 
                return false;
            for (int j = 0; j < fdr2.ItemArray.Length; j++)
            {
                // Object Equals is used, so DBNull values compare equal to each other, and a boxed
                // number equals only the same value of the same type.
                if (!fdr1.ItemArray[j].Equals(fdr2.ItemArray[j]))
                {
                    eql = false;
                    break;
                }
            }
            return eql;
        }

        /// <summary>
        /// For each row of fdt, every row of fdt whose geometry meets the row's buffer is split,
        /// together with the row, into two-point segments, and the two segment sets are snapped
        /// together. Rows enter the returned table only when hasMatch is set.
        /// </summary>
        public FeatureDataTable SelfSnap()
        {
            FeatureDataTable fdtTargets = fdt.Clone();
            bool hasMatch = false;
            foreach (FeatureDataRow thatRow in fdt)
            {
                Geometry g0 = GeometryConverter.ToNTSGeometry(thatRow.Geometry, grbGeometryFactory);

                Geometry g0Buffer = AddBuffer(g0, buffersize);
                FeatureDataSet fds = new FeatureDataSet();
                SharpMap.Geometries.Geometry sg0 = GeometryConverter.ToSharpMapGeometry(g0Buffer);
                // The bounding-box query fills fds, but the loop below walks the whole of fdt and
                // uses the exact Intersects test instead.
                if (fdt != null)
                {
                    VectorLayer otherVectorlayer = new VectorLayer("otherVectorlayer");
                    FeatureDataTableProvider fdp = new FeatureDataTableProvider(fdt);
                    otherVectorlayer.DataSource = fdp;
                    otherVectorlayer.DataSource.ExecuteIntersectionQuery(sg0.GetBoundingBox(), fds);
                    if (fds.Tables[0].Count == 0)
                    {
                        hasMatch = false;
                    }
                    // The row is also compared with itself, since its own geometry always meets
                    // its own buffer.
                    foreach (FeatureDataRow thisRow in fdt)
                    {
                        hasMatch = false;
                        Geometry g1 = GeometryConverter.ToNTSGeometry(thisRow.Geometry, grbGeometryFactory);
                        if (g0Buffer.Intersects(g1))
                        {
                            Geometry g0Snap = g0;
                            Geometry g1Snap = g1;
                            // Both geometries are cast to LineString, so any other geometry type
                            // throws, and there is no catch in this method.
                            LineString g0SelfSnap = (LineString)g0;
                            // Splitting into single segments makes snap take the MultiLineString
                            // branch and work segment by segment.
                            MultiLineString g0SelfSnapMulti = new MultiLineString(ToMultiLineStrings(g0SelfSnap));
                            LineString g1SelfSnap = (LineString)g1;
                            MultiLineString g1SelfSnapMulti = new MultiLineString(ToMultiLineStrings(g1SelfSnap));
                            g0Snap = g0SelfSnapMulti;
                            g1Snap = g1SelfSnapMulti;
                            snap(ref g0Snap, ref g1Snap);
                        }
                    }
                    if (hasMatch)
                    {
                        FeatureDataRow newRow = fdtTargets.NewRow();
                        newRow.Geometry = thatRow.Geometry;
                        newRow.ItemArray = thatRow.ItemArray;
                        fdtTargets.AddRow(newRow);
                    }
                }
            }
            return fdtTargets;
        }

        /// <summary>
        /// Splits a line into two-point lines. Example: (0,0),(1,0),(1,1) gives (0,0)-(1,0) and
        /// (1,0)-(1,1). A line with fewer than 2 coordinates gives an empty array.
        /// </summary>
        LineString[] ToMultiLineStrings(LineString lineString)
        {
            Coordinate[] coordinates = lineString.Coordinates;
            ArrayList lines = new ArrayList();
            for (int i = 0; i < coordinates.Length - 1; i++)
            {
                LineString ls = new LineString(new Coordinate[]{coordinates[i], coordinates[i + 1]});
                lines.Add(ls);
            }
            return (LineString[])lines.ToArray(typeof(LineString));
        }
        
        /// <summary>
        /// Checks a count against one range. "a..b" is inclusive at both ends, "&gt;n" and "&lt;n"
        /// are strict, and a bare number must match exactly. The checks are made in that order, so
        /// a text containing ".." is always read as a span.
        /// </summary>
        private static bool ValueIsWithinRange(double value, string range)
        {
            if(range.Contains(".."))
            {
                // Both limits are required: "..5" leaves a single part after empty entries are
                // removed, and reading limits[1] then throws. Example: "2..3" accepts 2 and 3.
                string[] limits = range.Split(new string[]{".."}, StringSplitOptions.RemoveEmptyEntries);
                // double.Parse reads the limits with the current culture's number format.
                return value >= double.Parse(limits[0]) && value <= double.Parse(limits[1]);
            }else if(range.Contains(">"))
            {
                // Example: ">5" accepts 6 but not 5. A text such as ">=5" leaves "=5", which does
                // not parse and throws.
                return value > double.Parse(range.Replace(">",""));
            }
            else if (range.Contains("<"))
            {
                // Example: "<2" accepts 0 and 1.
                return value < double.Parse(range.Replace("<", "")); 
            }else
            {
                // Example: "0" accepts only a count of zero.
                return value == double.Parse(range);
            }
        }

        /// <summary>
        /// Buffers a SharpMap geometry by converting it to NTS with the default factory, buffering
        /// it through the NTS overload and converting it back.
        /// </summary>
        public static SharpMap.Geometries.Geometry AddBuffer(SharpMap.Geometries.Geometry geom, double buffer)
        {
            return  SharpMapNTS.GeometryConverter.ToSharpMapGeometry(AddBuffer(
                SharpMapNTS.GeometryConverter.ToNTSGeometry(geom, GeometryFactory.Default), buffer));
        }
        /// <summary>
        /// All buffering in this class goes through this overload, which hands the work to
        /// FDTFunctions.AddBuffer with round end caps.
        /// </summary>
        public static Geometry AddBuffer(Geometry geom, double buffer)
        {
            return FDTFunctions.AddBuffer(geom, buffer, EndCapStyle.Round);
        }
    }
}
