/*
 * Loads a digital elevation model either from a GML wrapper that names a binary grid or from a
 * space-separated XYZ text file, and writes it back out as GML plus binary grid, XYZ text, a point
 * shapefile, an ESRI ASCII grid or a TIFF with a world file. Each read method first calls initDEM.
 * It then fills the extent, cell sizes, counts and z statistics, and leaves the heights either as
 * a column-by-row grid in heights or as loose X, Y, Z arrays, with isgridded telling which. The
 * writers read those same fields, so a load must come before any write, and the GML, ESRI grid and
 * TIFF writers take their cells from heights, nrows and ncolumns. Most public operations come in
 * pairs: one reports progress through a Windows Forms Label and pumps the message loop, the other
 * prints to the console when its flag is true. They return 0 on success and 1 for a failure the
 * code detects.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SharpMap.Data;
using SharpMap.Geometries;
using EGIS.ShapeFileLib;
using JALVATIA.ControleServices;

namespace DHM
{
    /// <summary>
    /// Holds one elevation model at a time, and every read replaces the scalar state through
    /// initDEM. The public properties are read-only except the three no-data settings.
    /// </summary>
    public class DEM
    {
        /// <summary>
        /// Starts from the same reset state a load begins with, so isLoaded is false and the extent
        /// holds the 999999 markers until a read succeeds.
        /// </summary>
        public DEM()
        {
            // Properties can be queried right away; they report this reset state until a read
            // method succeeds.
            initDEM();
        }

        /// <summary>
        /// Input kinds accepted by checkInputData; DEMIDTundefined makes it return 0 without
        /// opening the file.
        /// </summary>
        public enum demInputDataTypes
        {
            XYZ          = 0,
            GML          = 1,
            DEMIDTundefined = 2
        }
        public enum demOutputDataTypes
        {
            XYZ          = 0,
            GML          = 1,
            SHAPE        = 2,
            ESRIASCIIGRID= 3,
            TIFF         = 4,
            DEMODTundefined= 5
        }

        /// <summary>
        /// Chooses what writeToTIFF stores for cells equal to NODATA: the no-data value itself, the
        /// rounded mean height, or noDataReplaceValue.
        /// </summary>
        public enum nodataReplaceMethod
        {
            NONE         = 0,
            MEAN         = 1,
            VALUE        = 2
        }

        /// <summary>
        /// Cell spacing along x and y in map units. 0 means unknown or not gridded, and readFromXYZ
        /// zeroes both whenever either axis fails its regular-spacing test.
        /// </summary>
        private double   celsizex;
        private double   celsizey;
        /// <summary>
        /// Grid dimensions; readFromXYZ sets both to 0 for scattered data.
        /// </summary>
        private int      nrows;
        private int      ncolumns;
        /// <summary>
        /// Every point read, no-data points included; for a grid it is nrows times ncolumns.
        /// </summary>
        private long     npoints;
        /// <summary>
        /// Points whose height differs from nodata; this is the divisor for zmean.
        /// </summary>
        private long     ndatapoints;
        /// <summary>
        /// Grid heights indexed [column, row]. In XYZ loads column 0 is at xmin and row 0 is the
        /// row at ymax; in GML loads row 0 is the first row of samples in the grid file.
        /// </summary>
        private double   [,] heights;
        /// <summary>
        /// Per-point values from the last load. readFromXYZ fills all three in file order, while
        /// readFromGML allocates and fills only Z.
        /// </summary>
        private double[] X;
        private double[] Y;
        private double[] Z;
        /// <summary>
        /// initDEM seeds the minimums with 999999 and the maximums with -999999 so the first real
        /// value replaces them. readFromGML treats a surviving seed as a missing header element.
        /// </summary>
        private double   xmin;
        private double   xmax;
        private double   ymin;
        private double   ymax;
        /// <summary>
        /// Height range of the data points only; heights equal to nodata are kept out of it.
        /// </summary>
        private double   zmin;
        private double   zmax;
        private double   zmean;
        /// <summary>
        /// Height value that marks missing data. 0 means none was found, which readFromGML rejects
        /// as an incomplete header.
        /// </summary>
        private double   nodata;
        /// <summary>
        /// Height written to the TIFF for no-data cells when nodata_rm is VALUE; it is scaled to
        /// hundredths like every TIFF sample.
        /// </summary>
        private double   nodatareplacevalue;
        private bool     isgridded;
        private bool     isloaded;
        /// <summary>
        /// Path of the last loaded file; writeGmlFile emits its file name as gml:name whenever it
        /// is not empty.
        /// </summary>
        private string   sourcefilename;

        /// <summary>
        /// Read only by createFileRasterDataset when it picks the sample for no-data cells.
        /// </summary>
        private nodataReplaceMethod nodata_rm;

        // === PUBLIC PROPERTIES ===
        public bool     isGridded               { get { return isgridded; } }
        /// <summary>
        /// Set only at the end of a successful read, so any early return of 1 from a read leaves it
        /// false after initDEM cleared it.
        /// </summary>
        public bool     isLoaded                { get { return isloaded; } }
        public double   celSizeX                { get { return celsizex; } }
        public double   celSizeY                { get { return celsizey; } }
        public int      nRows                   { get { return nrows; } }
        public int      nColumns                { get { return ncolumns; } }
        public long     nPoints                 { get { return npoints; } }
        public long     nDataPoints             { get { return ndatapoints; } }
        public double   xMin                    { get { return xmin; } }
        public double   xMax                    { get { return xmax; } }
        public double   yMin                    { get { return ymin; } }
        public double   yMax                    { get { return ymax; } }
        public double   zMin                    { get { return zmin; } }
        public double   zMax                    { get { return zmax; } }
        public double   zMean                   { get { return zmean; } }
        /// <summary>
        /// Returns the internal array itself, so changes the caller makes alter what later writers
        /// output; the same holds for the three arrays below.
        /// </summary>
        public double[,] griddedZdata           { get { return heights; } }
        public double[] nonGriddedXcoords       { get { return X; } }
        public double[] nonGriddedYcoords       { get { return Y; } }
        public double[] nonGriddedZdata         { get { return Z; } }
        /// <summary>
        /// Settable so a caller can change which height counts as missing. writeToTIFF compares
        /// cells against this property, while the ESRI grid writer prints it in its header. Every
        /// read resets it through initDEM.
        /// </summary>
        public double   NODATA                  { get { return nodata; }
                                                  set { nodata = value; } }

        /// <summary>
        /// Set this after loading, because every read calls initDEM, which resets it to NONE.
        /// </summary>
        public nodataReplaceMethod noDataReplaceMethod
                                                { get { return nodata_rm; }
                                                  set { nodata_rm = value; } }
        public double   noDataReplaceValue      { get { return nodatareplacevalue; }
                                                  set { nodatareplacevalue = value; } }

        // === PUBLIC METHODS ===
        public int checkInputData(string fileName, demInputDataTypes dataType)
        {
            // Only probes the start of the file. It returns 1 when the file fails the check for
            // its kind, and 0 otherwise, including for DEMIDTundefined.
            if (dataType == demInputDataTypes.GML)
                return checkGML(fileName);
            else if (dataType == demInputDataTypes.XYZ)
                return checkXYZ(fileName);
            
            return 0;
        }

        /// <summary>
        /// Accepts the file when its first line parses as three space-separated numbers; later
        /// lines are never read. A missing file makes the StreamReader constructor throw rather
        /// than return 1.
        /// </summary>
        private int checkXYZ(string fileName)
        {
            string                  line;
            NumberFormatInfo        nfi = new NumberFormatInfo();
            double                  x = 0;
            double                  y = 0;
            double                  z = 0;

            StreamReader sr = new StreamReader(fileName);
            if (sr == null) return 1;

            line = sr.ReadLine();
            if (line == null) { sr.Close(); return 1; }

            // parseXYZ returns false for short lines or lines with too few spaces, and
            // double.Parse throws FormatException on a non-numeric field; both count as failure.
            // The parsed values are discarded.
            try { if (parseXYZ(line, ref x, ref y, ref z, nfi) == false) { sr.Close(); return 1; } }
            catch (FormatException) { sr.Close(); return 1; }
            
            sr.Close();
            return 0;
        }

        /// <summary>
        /// Only checks that the first line begins with an XML declaration, comparing its first 14
        /// characters without regard to case; the GML content is checked later by readFromGML.
        /// </summary>
        private int checkGML(string fileName)
        {
            string                  line;

            StreamReader sr = new StreamReader(fileName);
            if (sr == null) return 1;

            line = sr.ReadLine();
            if (line == null) { sr.Close(); return 1; }

            if (string.Compare(line, 0, "<?xml version=", 0, 14, true) != 0) { sr.Close(); return 1; }
            
            sr.Close();
            return 0;
        }

        /// <summary>
        /// Parses the wrapper element by element, then reads the binary grid it names from the same
        /// folder. Coordinates in the header use a '.' separator, while elevation header values and
        /// every grid sample are integers in hundredths, so a stored 12345 becomes 123.45. Returns
        /// 1 when the grid name, nodata, either cell size or the x or y extent is missing, or when
        /// the grid path leaves the wrapper's folder. A missing zmin or zmax is recomputed from the
        /// data instead.
        /// </summary>
        public int readFromGML(string fileName, ref Label verbose)
        {
            string                  data;
            string                  gridName = "";
            string                  fullGridName;
            string[]                blocks = new string[2];
            int                     rawHeight;
            int                     i, j, k;
            double                  xBase;
            double                  yBase;
            bool                    recalculateZdata = false;
            NumberFormatInfo        nfi = new NumberFormatInfo();

            nfi.NumberDecimalSeparator = ".";
            XmlTextReader reader = new XmlTextReader(fileName);
            // With no resolver, the reader fetches no external resources such as DTDs or external
            // entities while parsing.
            reader.XmlResolver = null;

            // Runs before parsing so that any element absent from the file leaves the sentinels
            // and zeros that the completeness checks look for.
            initDEM();
            verbose.Text = "Parsing GML...";
            // DoEvents lets the form repaint the label while the loops below keep the UI thread
            // busy.
            Application.DoEvents();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only element names matter here; ReadString takes the text content of the
                    // element just entered.
                    switch (reader.Name)
                    {
                        case "gml:lowerCorner":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xmin    = double.Parse(blocks[0],nfi);
                            ymin    = double.Parse(blocks[1],nfi);
                            break;
                        case "gml:upperCorner":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xmax    = double.Parse(blocks[0],nfi);
                            ymax    = double.Parse(blocks[1],nfi);
                            break;
                        // Two offset vectors are expected, one with only an x component and one
                        // with only a y component, and each sets its own cell size. For '10 0',
                        // celsizex becomes 10; a vector with both or neither component non-zero is
                        // ignored.
                        case "gml:offsetVector":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xBase   = double.Parse(blocks[0],nfi);
                            yBase   = double.Parse(blocks[1],nfi);
                            if (xBase == 0 && yBase != 0)   celsizey = yBase;
                            if (xBase != 0 && yBase == 0)   celsizex = xBase;
                            break;
                        // numRows and numColumns are parsed with the current culture; when they
                        // are absent, they are derived from the extent further down.
                        case "numRows":
                            nrows = int.Parse(reader.ReadString());
                            break;
                        case "numColumns":
                            ncolumns = int.Parse(reader.ReadString());
                            break;
                        // Elevation header values are parsed with the current culture rather than
                        // nfi. They are divided by 100 to match the scaled grid samples.
                        case "elevationMin":
                            zmin = double.Parse(reader.ReadString()) / 100;
                            break;
                        case "elevationMax":
                            zmax = double.Parse(reader.ReadString()) / 100;
                            break;
                        case "elevationNoData":
                            nodata = double.Parse(reader.ReadString()) / 100;
                            break;
                        // Name of the binary grid, resolved relative to the wrapper's folder.
                        case "fileName":
                            gridName = reader.ReadString();
                            break;
                    }
                }
            }
            // The reader is closed before validation, so the early returns below leave no XML
            // handle open.
            reader.Close();

            // === CHECK COMPLETENESS ===
            if (gridName == "")         return 1;
            if (nodata == 0)            return 1; // What else should nodata be ???
            if (celsizex == 0 || celsizey == 0)
                                        return 1;
            if (xmin == 999999 || xmax == -999999)
                                        return 1;
            if (ymin == 999999 || ymax == -999999)
                                        return 1;
            // A missing height range is not an error: the read loop below recomputes it, starting
            // from the 999999 and -999999 seeds.
            if (zmin == 999999 || zmax == -999999)
                                        recalculateZdata = true;
            
            // GML input is always treated as a grid.
            isgridded = true;
            sourcefilename = fileName;
            // Fallback dimensions count both edge points: ymin 0, ymax 20 and celsizey 10 give 1 +
            // 2 = 3 rows.
            if (nrows == 0)     nrows = 1 + (int)((ymax - ymin) / celsizey);
            if (ncolumns == 0)  ncolumns = 1 + (int)((xmax - xmin) / celsizex);
            // The product is computed in int before it is stored in the long, so nrows times
            // ncolumns must stay below int.MaxValue.
            npoints = nrows * ncolumns;
            Z = new double[npoints];

            verbose.Text = "Reading DEM data...";
            Application.DoEvents();

            // === READ DATA ===
            fullGridName = Path.Combine(Path.GetDirectoryName(fileName),gridName);
            // Returns 1 for a fileName element that resolves outside the wrapper's folder, such as
            // a name starting with '..' or an absolute path.
            if (!isInsideFolder(Path.GetDirectoryName(fileName), fullGridName))
                                        return 1;
            // The grid file must hold at least npoints 32-bit little-endian integers, which is the
            // order BinaryReader uses. A shorter file makes ReadInt32 throw EndOfStreamException
            // out of this method.
            FileStream grFile = new FileStream(fullGridName,FileMode.Open,FileAccess.Read);
            BinaryReader data_in = new BinaryReader(grFile);
            // zmean accumulates a running sum and becomes the mean after the loop.
            zmean = 0;
            ndatapoints = 0;
            for (i=0; i<npoints; i++)
            {
                rawHeight = data_in.ReadInt32();
                Z[i] = (double)rawHeight / 100.0;

                // === REPORT PROGRESS =====================================
                if (i % 10000 == 0)
                {
                    verbose.Text = "Reading data: point " + i.ToString() + " of " + npoints.ToString();
                    Application.DoEvents();
                }
                // =========================================================

                if (Z[i] != nodata)
                {
                    // Reached only for data samples, so no-data samples never affect the
                    // recomputed range or the mean.
                    if (recalculateZdata == true)
                    {
                        if (Z[i] > zmax) zmax = Z[i];
                        if (Z[i] < zmin) zmin = Z[i];
                    }
                    zmean += Z[i];
                    ndatapoints++;
                }
            }
            // If every sample equals nodata, ndatapoints is 0 and the division leaves zmean as
            // NaN.
            zmean /= ndatapoints;
            data_in.Close();
            grFile.Close();

            // === ARRANGE DATA ===
            verbose.Text = "Arranging height data...";
            Application.DoEvents();
            // Samples fill the grid row after row: sample i lands at column i % ncolumns, row i /
            // ncolumns. With 3 columns, sample 4 goes to heights[1,1].
            heights = new double[ncolumns,nrows];
            i = 0;
            for (k=0; k<nrows; k++)
            {
                for (j=0; j<ncolumns; j++)
                {
                    heights[j,k] = Z[i++];
                }
            }

            sourcefilename = fileName;
            isloaded = true;
            return 0;
        }

        // === READ GML FILE (VERBOSE ON CONSOLE) ===
        public int readFromGML(string fileName, bool verbose)
        {
            // Same parsing, checks and grid layout as the Label overload. Progress goes to the
            // console every 10000 samples, and only when verbose is true.
            string                  data;
            string                  gridName = "";
            string                  fullGridName;
            string[]                blocks = new string[2];
            int                     rawHeight;
            int                     i, j, k;
            double                  xBase;
            double                  yBase;
            bool                    recalculateZdata = false;
            NumberFormatInfo        nfi = new NumberFormatInfo();

            nfi.NumberDecimalSeparator = ".";
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            initDEM();
            if (verbose == true) Console.WriteLine("Parsing GML...");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "gml:lowerCorner":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xmin    = double.Parse(blocks[0],nfi);
                            ymin    = double.Parse(blocks[1],nfi);
                            break;
                        case "gml:upperCorner":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xmax    = double.Parse(blocks[0],nfi);
                            ymax    = double.Parse(blocks[1],nfi);
                            break;
                        case "gml:offsetVector":
                            data    = reader.ReadString();
                            blocks  = data.Split(' ');
                            xBase   = double.Parse(blocks[0],nfi);
                            yBase   = double.Parse(blocks[1],nfi);
                            if (xBase == 0 && yBase != 0)   celsizey = yBase;
                            if (xBase != 0 && yBase == 0)   celsizex = xBase;
                            break;
                        case "numRows":
                            nrows = int.Parse(reader.ReadString());
                            break;
                        case "numColumns":
                            ncolumns = int.Parse(reader.ReadString());
                            break;
                        case "elevationMin":
                            zmin = double.Parse(reader.ReadString()) / 100;
                            break;
                        case "elevationMax":
                            zmax = double.Parse(reader.ReadString()) / 100;
                            break;
                        case "elevationNoData":
                            nodata = double.Parse(reader.ReadString()) / 100;
                            break;
                        case "fileName":
                            gridName = reader.ReadString();
                            break;
                    }
                }
            }
            reader.Close();

            // === CHECK COMPLETENESS ===
            if (gridName == "")         return 1;
            if (nodata == 0)            return 1; // What else should nodata be ???
            if (celsizex == 0 || celsizey == 0)
                                        return 1;
            if (xmin == 999999 || xmax == -999999)
                                        return 1;
            if (ymin == 999999 || ymax == -999999)
                                        return 1;
            if (zmin == 999999 || zmax == -999999)
                                        recalculateZdata = true;
            
            isgridded = true;
            sourcefilename = fileName;
            if (nrows == 0)     nrows = 1 + (int)((ymax - ymin) / celsizey);
            if (ncolumns == 0)  ncolumns = 1 + (int)((xmax - xmin) / celsizex);
            npoints = nrows * ncolumns;
            Z = new double[npoints];

            if (verbose == true) Console.WriteLine("Reading DEM data...");

            // === READ DATA ===
            fullGridName = Path.Combine(Path.GetDirectoryName(fileName),gridName);
            if (!isInsideFolder(Path.GetDirectoryName(fileName), fullGridName))
                                        return 1;
            FileStream grFile = new FileStream(fullGridName,FileMode.Open,FileAccess.Read);
            BinaryReader data_in = new BinaryReader(grFile);
            zmean = 0;
            ndatapoints = 0;
            for (i=0; i<npoints; i++)
            {
                rawHeight = data_in.ReadInt32();
                Z[i] = (double)rawHeight / 100.0;

                // === REPORT PROGRESS =====================================
                if (verbose==true && i % 10000 == 0)
                    Console.WriteLine("Reading data: point {0} of {1}...", i,npoints);
                // =========================================================

                if (Z[i] != nodata)
                {
                    if (recalculateZdata == true)
                    {
                        if (Z[i] > zmax) zmax = Z[i];
                        if (Z[i] < zmin) zmin = Z[i];
                    }
                    zmean += Z[i];
                    ndatapoints++;
                }
            }
            zmean /= ndatapoints;
            data_in.Close();
            grFile.Close();

            // === ARRANGE DATA ===
            if (verbose == true) Console.WriteLine("Arranging height data...");
            heights = new double[ncolumns,nrows];
            i = 0;
            for (k=0; k<nrows; k++)
            {
                for (j=0; j<ncolumns; j++)
                {
                    heights[j,k] = Z[i++];
                }
            }

            sourcefilename = fileName;
            isloaded = true;
            return 0;
        }

        /// <summary>
        /// Loads space-separated 'x y z' lines in five passes: count lines, parse them while
        /// tracking the extent and nodata, test whether x and y each step by one constant spacing,
        /// place the points into a grid if they do, then average the data heights. Lines that
        /// parseXYZ rejects are skipped. A line with two spaces and a non-numeric field throws
        /// FormatException out of the method. Otherwise it returns 0.
        /// </summary>
        public int readFromXYZ(string fileName, ref Label verbose)
        {
            string                  line;
            double                  [] sortedCoords;
            double                  celSizeXYZ;
            long                    i, j, col, row;
            NumberFormatInfo        nfi = new NumberFormatInfo();

            StreamReader sr = new StreamReader(fileName);
            nfi.NumberDecimalSeparator = ".";
            sourcefilename = fileName;
            initDEM();

            // === FIRST PASS: COUNT RECORDS ===
            i=0;
            // The first pass only sizes the arrays, so it counts every line, including lines the
            // second pass will reject.
            while ((line = sr.ReadLine()) != null)
            {
                if (i % 1000 == 0)
                {
                    verbose.Text = "Counting records (" + i.ToString() + ") ...";
                    Application.DoEvents();
                }
                i++;
            }
            
            // === SECOND PASS: CONVERT TO ARRAY ===
            // === LOOK FOR BOUNDARIES         ===
            npoints = i;
            // Rejected lines still take array slots, and those slots stay unused at the tail.
            X = new double[npoints]; Y = new double[npoints]; Z = new double[npoints];
            // The underlying stream is moved back to its start so the same reader can make the
            // second pass.
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            i=0;
            while ((line = sr.ReadLine()) != null)
            {
                // Passing the array slots by ref writes the parsed values in place. i only
                // advances on success, so the next good line overwrites any partial output.
                if (parseXYZ(line,ref X[i], ref Y[i], ref Z[i], nfi) == true)
                {
                    if (X[i] < xmin)    xmin = X[i];
                    if (X[i] > xmax)    xmax = X[i];
                    if (Y[i] < ymin)    ymin = Y[i];
                    if (Y[i] > ymax)    ymax = Y[i];
                    // Any height below -999 is taken as the no-data marker and kept out of the z
                    // range, and the last such height seen becomes nodata. With no such height
                    // nodata stays 0, so later passes treat heights of exactly 0 as missing and
                    // fill empty grid cells with 0.
                    if (Z[i] < -999)    nodata = Z[i];
                    else
                    {
                        if (Z[i] < zmin)    zmin = Z[i];
                        if (Z[i] > zmax)    zmax = Z[i];
                    }
                    if (i % 1000 == 0)
                    {
                        verbose.Text = "Reading data: line " + i.ToString() + " of " + npoints.ToString();
                        Application.DoEvents();
                    }
                    i++;
                }
            }
            sr.Close();
            // npoints shrinks to the lines actually parsed, and every later pass stops at this
            // count rather than at the array length.
            npoints = i;

            // === THIRD PASS: FIND OUT IF DATA IS GRIDDED ===
            verbose.Text = "Calculating cel sizes...";
            Application.DoEvents();

            // Gridded test on x: after sorting, every gap between distinct neighbouring values
            // must equal the first gap, compared exactly. X values 0, 0, 10, 20, 20 give gaps of
            // 10 and 10, so celsizex is 10. Adding a 25 would give a gap of 5 and mark the data as
            // scattered.
            sortedCoords = new double[npoints];
            Array.Copy(X,sortedCoords,npoints);
            Array.Sort(sortedCoords);
            celsizex = 0;
            isgridded = true;
            for (i=0; i<npoints-1; i++)
            {
                if (sortedCoords[i] != sortedCoords[i+1])
                {
                    celSizeXYZ = sortedCoords[i+1] - sortedCoords[i];
                    if (celSizeXYZ < 0) celSizeXYZ = -celSizeXYZ;
                    
                    if (celsizex == 0)
                        celsizex = celSizeXYZ;
                    else if (celsizex != celSizeXYZ)
                    {
                        isgridded = false;
                        celsizex = 0;
                        celsizey = 0;
                        break;
                    }
                }
            }
            // The y test runs only when x passed, and it applies the same rule to the sorted Y
            // values.
            if (isgridded == true)
            {
                Array.Copy(Y,sortedCoords,npoints);
                Array.Sort(sortedCoords);
                celsizey = 0;
                for (i=0; i<npoints-1; i++)
                {
                    if (sortedCoords[i] != sortedCoords[i+1])
                    {
                        celSizeXYZ = sortedCoords[i+1] - sortedCoords[i];
                        if (celSizeXYZ < 0) celSizeXYZ = -celSizeXYZ;
                        
                        if (celsizey == 0)
                            celsizey = celSizeXYZ;
                        else if (celsizey != celSizeXYZ)
                        {
                            isgridded = false;
                            celsizex = 0;
                            celsizey = 0;
                            break;
                        }
                    }
                }
            }
            // A single distinct x or y value leaves that cell size at 0, which also marks the data
            // as not gridded.
            if (celsizex == 0 || celsizey == 0)
            {
                isgridded = false;
                celsizex = 0;
                celsizey = 0;
            }

            // === FOURTH PASS: ARRANGE HEIGHTS ===
            if (isgridded == true)
            {
                // Dimensions count both edge points: xmin 5, xmax 35 and celsizex 10 give 1 + 3 =
                // 4 columns.
                ncolumns = 1 + (int)((xmax - xmin) / celsizex);
                nrows = 1 + (int)((ymax - ymin) / celsizey);
                verbose.Text = "Arranging height data...";
                Application.DoEvents();
                
                // Pre-filling with nodata marks grid positions that no input line supplied.
                heights = new double[ncolumns,nrows];
                for (i=0; i<ncolumns; i++)
                {
                    for (j=0; j<nrows; j++)
                    {
                        heights[i,j] = nodata;
                    }
                }
                for (i=0; i<npoints; i++)
                {
                    col = (int)((X[i] - xmin) / celsizex);
                    // The casts truncate toward the lower cell edge, and rows count down from
                    // ymax. With ymax 100 and celsizey 10, y 80 goes to row 2. A later point at
                    // the same position overwrites an earlier one.
                    row = (int)((ymax - Y[i]) / celsizey);
                    heights[col,row] = Z[i];
                }
            }
            else
            {
                // Scattered data keeps only the X, Y, Z arrays; this load leaves heights
                // untouched.
                ncolumns = 0;
                nrows = 0;
            }
            
            // === FIFTH PASS: Z MEAN ===
            verbose.Text = "Calculating Z mean...";
            Application.DoEvents();

            // The mean covers every parsed point whose height differs from nodata. The guard keeps
            // zmean at 0 when there are no such points.
            ndatapoints = 0;
            zmean = 0;
            for (i=0; i<npoints; i++)
            {
                if (Z[i] != nodata)
                {
                    zmean += Z[i];
                    ndatapoints++;
                }
            }
            if (ndatapoints != 0) zmean /= ndatapoints;
            isloaded = true;
            verbose.Text = "DEM loaded!";
            Application.DoEvents();
            return 0;
        }

        public int readFromXYZ(string fileName, bool verbose)
        {
            // Same five passes and rules as the Label overload, with console output instead of
            // label updates.
            string                  line;
            double                  [] sortedCoords;
            double                  celSizeXYZ;
            long                    i, j, col, row;
            NumberFormatInfo        nfi = new NumberFormatInfo();

            StreamReader sr = new StreamReader(fileName);
            nfi.NumberDecimalSeparator = ".";
            initDEM();
            sourcefilename = fileName;

            // === FIRST PASS: COUNT RECORDS ===
            i=0;
            while ((line = sr.ReadLine()) != null)
            {
                // This overload reports progress every 100000 lines instead of every 1000.
                if (verbose == true && i % 100000 == 0)    Console.WriteLine("Counting records ({0})...",i);
                i++;
            }
            
            // === SECOND PASS: CONVERT TO ARRAY ===
            // === LOOK FOR BOUNDARIES         ===
            npoints = i;
            X = new double[npoints]; Y = new double[npoints]; Z = new double[npoints];
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            i=0;
            while ((line = sr.ReadLine()) != null)
            {
                if (parseXYZ(line,ref X[i], ref Y[i], ref Z[i], nfi) == true)
                {
                    if (X[i] < xmin)    xmin = X[i];
                    if (X[i] > xmax)    xmax = X[i];
                    if (Y[i] < ymin)    ymin = Y[i];
                    if (Y[i] > ymax)    ymax = Y[i];
                    if (Z[i] < -999)    nodata = Z[i];
                    else
                    {
                        if (Z[i] < zmin)    zmin = Z[i];
                        if (Z[i] > zmax)    zmax = Z[i];
                    }
                    if (verbose == true && i % 100000 == 0)    Console.WriteLine("Reading data: line {0} of {1}...",i,npoints);
                    i++;
                }
            }
            sr.Close();
            npoints = i;

            // === THIRD PASS: FIND OUT IF DATA IS GRIDDED ===
            if (verbose == true) Console.WriteLine("Calculating cel sizes...");

            sortedCoords = new double[npoints];
            Array.Copy(X,sortedCoords,npoints);
            Array.Sort(sortedCoords);
            celsizex = 0;
            isgridded = true;
            for (i=0; i<npoints-1; i++)
            {
                if (sortedCoords[i] != sortedCoords[i+1])
                {
                    celSizeXYZ = sortedCoords[i+1] - sortedCoords[i];
                    if (celSizeXYZ < 0) celSizeXYZ = -celSizeXYZ;
                    
                    if (celsizex == 0)
                        celsizex = celSizeXYZ;
                    else if (celsizex != celSizeXYZ)
                    {
                        isgridded = false;
                        celsizex = 0;
                        celsizey = 0;
                        break;
                    }
                }
            }
            if (isgridded == true)
            {
                Array.Copy(Y,sortedCoords,npoints);
                Array.Sort(sortedCoords);
                celsizey = 0;
                for (i=0; i<npoints-1; i++)
                {
                    if (sortedCoords[i] != sortedCoords[i+1])
                    {
                        celSizeXYZ = sortedCoords[i+1] - sortedCoords[i];
                        if (celSizeXYZ < 0) celSizeXYZ = -celSizeXYZ;
                        
                        if (celsizey == 0)
                            celsizey = celSizeXYZ;
                        else if (celsizey != celSizeXYZ)
                        {
                            isgridded = false;
                            celsizex = 0;
                            celsizey = 0;
                            break;
                        }
                    }
                }
            }
            if (celsizex == 0 || celsizey == 0)
            {
                isgridded = false;
                celsizex = 0;
                celsizey = 0;
            }

            // === FOURTH PASS: ARRANGE HEIGHTS ===
            if (isgridded == true)
            {
                // Same placement as the Label overload: columns run from xmin, and rows run down
                // from ymax.
                ncolumns = 1 + (int)((xmax - xmin) / celsizex);
                nrows = 1 + (int)((ymax - ymin) / celsizey);
                if (verbose == true) Console.WriteLine("Arranging height data...");
                
                heights = new double[ncolumns,nrows];
                for (i=0; i<ncolumns; i++)
                {
                    for (j=0; j<nrows; j++)
                    {
                        heights[i,j] = nodata;
                    }
                }
                for (i=0; i<npoints; i++)
                {
                    col = (int)((X[i] - xmin) / celsizex);
                    row = (int)((ymax - Y[i]) / celsizey);
                    heights[col,row] = Z[i];
                }
            }
            else
            {
                ncolumns = 0;
                nrows = 0;
            }
            
            // === FIFTH PASS: Z MEAN ===
            if (verbose == true) Console.WriteLine("Calculating Z mean...");
            ndatapoints = 0;
            zmean = 0;
            for (i=0; i<npoints; i++)
            {
                if (Z[i] != nodata)
                {
                    zmean += Z[i];
                    ndatapoints++;
                }
            }
            if (ndatapoints != 0) zmean /= ndatapoints;
            isloaded = true;

            if (verbose == true) Console.WriteLine ("DEM loaded!");
            return 0;

        }

        /// <summary>
        /// Splits a trimmed line at its first and last space and parses the three pieces with nfi.
        /// The ref parameters X, Y and Z shadow the class arrays inside this method. For '1.0 2.0
        /// 3.0' the spaces are at 3 and 7, giving X 1.0, Y from '2.0 ' (trailing space allowed by
        /// the parse) and Z 3.0. Only the space character separates values, so tab-separated lines
        /// return false.
        /// </summary>
        private bool parseXYZ(string line, ref double X, ref double Y, ref double Z, NumberFormatInfo nfi)
        {
            int                     pos1, pos2, i;

            // REMOVE SPACES FROM THE STING EXTREMITIES
            line = line.Trim();
            char[] arr = line.ToCharArray();
            int length = line.Length;
            // Ten characters is the shortest line accepted, so '1 2 3' is rejected even though it
            // holds three numbers.
            if (length < 10) return false;
            
            // FIND SPACES INSIDE THE STRING (AT LEAST TWO ARE NECESARRY)
            pos1 = -1;      pos2 = -1;
            // pos1 keeps the first space and pos2 ends at the last. Extra spaces between the
            // numbers still parse, but a fourth value lands in the middle piece and makes
            // double.Parse throw.
            for (i=0; i<length; i++)
            {
                if (arr[i] == ' ')
                {
                    if (pos1 == -1)
                        pos1 = i;
                    else
                        pos2 = i;
                }
            }
            if (pos1 == -1) return false;
            if (pos2 == -1) return false;
            
            // PARSE THE THREE NUMBERS IN THE STRING
            X = double.Parse(line.Substring(0,pos1),nfi);
            Y = double.Parse(line.Substring(pos1+1,pos2-pos1),nfi);
            Z = double.Parse(line.Substring(pos2+1),nfi);
            return true;
        }

        /// <summary>
        /// Writes the XML wrapper, then the binary grid next to it, named after the wrapper with a
        /// .grd extension. The wrapper's fileName element carries that same name, which is how
        /// readFromGML finds the grid again. The grid is taken from heights, so this needs gridded
        /// data.
        /// </summary>
        public int writeToGML(string gmlFileName, ref Label verbose)
        {
            verbose.Text = "Writing GML wrapper";
            writeGmlFile(gmlFileName);

            string  dataFileName;
            string  baseFileName = Path.GetFileNameWithoutExtension(gmlFileName) + ".grd";
            dataFileName = Path.Combine(Path.GetDirectoryName(gmlFileName), baseFileName);
            writeGmlDataFile(dataFileName, ref verbose);

            return 0;
        }

        // === VERBOSE ON CONSOLE ===
        public int writeToGML(string gmlFileName, bool verbose)
        {
            // Console counterpart of the overload above; the two files are named the same way.
            if (verbose == true) Console.WriteLine("Writing GML wrapper...");
            writeGmlFile(gmlFileName);

            string  dataFileName;
            string  baseFileName = Path.GetFileNameWithoutExtension(gmlFileName) + ".grd";
            dataFileName = Path.Combine(Path.GetDirectoryName(gmlFileName), baseFileName);
            writeGmlDataFile(dataFileName, verbose);
            
            return 0;
        }
        // === WRITE GML WRAPPER ===
        private void writeGmlFile(string gmlFileName)
        {
            // Builds the wrapper with XmlTextWriter and formats every coordinate with nfi so the
            // decimal separator is '.'. readFromGML looks only for the corners, the offset
            // vectors, the elevation and dimension elements and fileName, so renaming any of those
            // breaks reading the output back.
            NumberFormatInfo        nfi = new NumberFormatInfo();
            string                  gridName = Path.GetFileNameWithoutExtension(gmlFileName) + ".grd";

            nfi.NumberDecimalSeparator = ".";
            // A null encoding makes XmlTextWriter write UTF-8 without an encoding attribute in the
            // declaration; an existing file at this path is overwritten.
            XmlTextWriter gmlFile       = new XmlTextWriter(gmlFileName, null);
            gmlFile.Formatting          = System.Xml.Formatting.Indented;
            gmlFile.Indentation         = 3;

            gmlFile.WriteStartDocument();
            gmlFile.WriteStartElement("","GriddedDEM","");
            gmlFile.WriteAttributeString("xmlns", "http://www.opengis.net/app");
            gmlFile.WriteAttributeString("xmlns:gml", "http://www.opengis.net/gml");
            gmlFile.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/app ./GriddedDEM.xsd");

            // sourcefilename is empty after initDEM, so gml:name appears only once a load has
            // recorded its file.
            if (sourcefilename != "")
            {
                gmlFile.WriteComment("====================Input Filename====================");
                gmlFile.WriteElementString("gml:name","",Path.GetFileName(sourcefilename));
            }

            gmlFile.WriteComment("====================Bounding Box====================");
            gmlFile.WriteStartElement("","gml:boundedBy","");
            gmlFile.WriteStartElement("","gml:Envelope","");
            gmlFile.WriteAttributeString("","srsName","","urn:epsg:v6.5.2:coordinateReferenceSystem:31370");
            gmlFile.WriteElementString("gml:lowerCorner","",
                                        xmin.ToString(nfi) + " " + ymin.ToString(nfi));
            gmlFile.WriteElementString("gml:upperCorner","",
                                        xmax.ToString(nfi) + " " + ymax.ToString(nfi));
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();
            
            gmlFile.WriteComment("====================Rectified Grid Domain====================");
            gmlFile.WriteStartElement("","gml:rectifiedGridDomain","");
            gmlFile.WriteStartElement("","gml:RectifiedGrid","");
            gmlFile.WriteAttributeString("","dimension","","2");
            gmlFile.WriteAttributeString("","srsName","","urn:epsg:v6.5.2:coordinateReferenceSystem:31370");
            
            gmlFile.WriteStartElement("","gml:limits","");
            gmlFile.WriteStartElement("","gml:GridEnvelope","");
            // Grid limits are the coordinate extent widened by half a unit, then converted with
            // Convert.ToInt32, which rounds ties to even. xmin 100 gives 99.5 and so 100, and xmax
            // 200 gives 200.5 and so 200.
            gmlFile.WriteElementString("gml:low","", Convert.ToInt32(xmin - 0.5) + " " + Convert.ToInt32(ymin - 0.5));
            gmlFile.WriteElementString("gml:high","", Convert.ToInt32(xmax + 0.5) + " " + Convert.ToInt32(ymax + 0.5));
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();

            gmlFile.WriteElementString("gml:axisName","","x");
            gmlFile.WriteElementString("gml:axisName","","y");

            gmlFile.WriteStartElement("","gml:origin","");
            gmlFile.WriteStartElement("","gml:Point","");
            gmlFile.WriteAttributeString("","gml:id","","O");
            gmlFile.WriteElementString("gml:coordinates","",xmin.ToString(nfi) +" "+ ymin.ToString(nfi));
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();

            // The offset vectors are written as 'celsizex 0' and '0 celsizey', the two shapes
            // readFromGML maps back onto celsizex and celsizey.
            gmlFile.WriteElementString("gml:offsetVector","", celsizex.ToString(nfi)+" 0");
            gmlFile.WriteElementString("gml:offsetVector","", "0 "+celsizey.ToString(nfi));
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();
            
            gmlFile.WriteComment("====================Range Set====================");
            gmlFile.WriteStartElement("","rangeSet","");
            gmlFile.WriteStartElement("","File","");
            gmlFile.WriteStartElement("","gml:rangeParameters","");
            gmlFile.WriteStartElement("","Elevation","");
            gmlFile.WriteStartElement("","elevationUnitConversionFunction","");
            gmlFile.WriteAttributeString("","uom","","urn:x-si:v1999:uom:metres");
            gmlFile.WriteElementString("gml:factor","","0.01");
            gmlFile.WriteEndElement();  // === CLOSE ELEVATIONUNITSCONVERSIONFUNCTION
            // Height header values are scaled to integer hundredths like the grid samples, so a
            // nodata of -9999 is written as -999900.
            gmlFile.WriteElementString("elevationNoData","",Convert.ToInt32(nodata * 100).ToString());
            gmlFile.WriteElementString("numRows","",nrows.ToString());
            gmlFile.WriteElementString("numColumns","",ncolumns.ToString());
            gmlFile.WriteElementString("elevationMin","",Convert.ToInt32(zmin * 100).ToString());
            gmlFile.WriteElementString("elevationMax","",Convert.ToInt32(zmax * 100).ToString());
            gmlFile.WriteEndElement();  // === CLOSE ELEVATION
            gmlFile.WriteEndElement();  // === CLOSE GML:RANGEPARAMETERS
            gmlFile.WriteElementString("fileName","",gridName);
            gmlFile.WriteElementString("fileStructure","","Record Interleaved");
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();

            gmlFile.WriteComment("====================Coverage Function====================");
            gmlFile.WriteStartElement("","gml:coverageFunction","");
            gmlFile.WriteStartElement("","gml:GridFunction","");
            gmlFile.WriteStartElement("","gml:sequenceRule","");
            // The sequence rule describes the order of the .grd samples, which writeGmlDataFile
            // writes as columns within each row and rows in index order.
            gmlFile.WriteAttributeString("","order","","+x-y");
            gmlFile.WriteString("Linear");
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();
            gmlFile.WriteEndElement();
            gmlFile.Flush();
            gmlFile.Close();
        }

        /// <summary>
        /// Writes heights row by row, each cell as a 32-bit integer in hundredths through
        /// Convert.ToInt32 with ties-to-even rounding: 123.456 becomes 12346 and 0.125 becomes 12.
        /// Any existing file is deleted first because FileMode.CreateNew throws on an existing
        /// file.
        /// </summary>
        private void writeGmlDataFile(string dataFileName, ref Label verbose)
        {
            int                     i,j;

            verbose.Text = "Writing DATA to binary file...";
            if (File.Exists(dataFileName)) File.Delete(dataFileName);
            FileStream  grFile = new FileStream(dataFileName, FileMode.CreateNew);
            BinaryWriter dataOut = new BinaryWriter(grFile);

            for (j=0; j<nrows; j++)
            {
                if (j % 10 == 0)
                {
                    verbose.Text = "Writing data: line " + j.ToString() + " of " + nrows.ToString();
                    Application.DoEvents();
                }
                for (i=0; i<ncolumns; i++)
                {
                    dataOut.Write(Convert.ToInt32(heights[i,j] * 100.0));
                }
            }
            dataOut.Close();
            grFile.Close();
        }

        //=== VERBOSITY = CONSOLE ===
        private void writeGmlDataFile(string dataFileName, bool verbose)
        {
            // Console counterpart with the same byte layout, reporting every 100 rows.
            int                     i,j;

            if (verbose == true)    Console.WriteLine("Writing DATA to binary file...");

            if (File.Exists(dataFileName)) File.Delete(dataFileName);
            FileStream  grFile = new FileStream(dataFileName, FileMode.CreateNew);
            BinaryWriter dataOut = new BinaryWriter(grFile);

            for (j=0; j<nrows; j++)
            {
                if (verbose==true && j % 100 == 0)    Console.WriteLine("Writing data: line {0} of {1}...",j,nrows);
                for (i=0; i<ncolumns; i++)
                {
                    dataOut.Write(Convert.ToInt32(heights[i,j] * 100.0));
                }
            }
            dataOut.Close();
            grFile.Close();
        }

        /// <summary>
        /// Converts the model to point features carrying an IDN counter and a HEIGHT value, then
        /// hands the table to FDTFunctions with the target folder, the base name and the point
        /// shape type. Existing .shp, .shx, .dbf, .sbn and .sbx files with that base name are
        /// deleted first.
        /// </summary>
        public int writeToSHAPE(string shpFileName, ref Label verbose)
        {
            int                 i,j;
            // baseName drops the caller's extension so that each sidecar file can be addressed by
            // adding its own extension.
            string              baseName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(shpFileName), System.IO.Path.GetFileNameWithoutExtension(shpFileName));
            if (File.Exists(baseName + ".shp")) File.Delete(baseName + ".shp");
            if (File.Exists(baseName + ".shx")) File.Delete(baseName + ".shx");
            if (File.Exists(baseName + ".dbf")) File.Delete(baseName + ".dbf");
            if (File.Exists(baseName + ".sbn")) File.Delete(baseName + ".sbn");
            if (File.Exists(baseName + ".sbx")) File.Delete(baseName + ".sbx");

            verbose.Text = "Writing DHM data to SHAPE file...";

            FeatureDataTable    fdt = new FeatureDataTable();
            fdt.Columns.Add("IDN",typeof(int));
            fdt.Columns.Add("HEIGHT", typeof(double));
            FeatureDataRow      fdr;
            // Grid cells become points at their lattice positions. They start at (xmin, ymax),
            // step celsizex to the right along a row and celsizey down per row, in the same
            // [column, row] order as heights. No-data cells are written too, with HEIGHT equal to
            // nodata.
            if (isgridded==true)
            {
                int             pointIndex = 0;
                double          xCoord, yCoord;
                
                yCoord = ymax;
                for (j=0; j<nrows; j++)
                {
                    xCoord = xmin;
                    for (i=0; i<ncolumns; i++)
                    {
                        fdr = fdt.NewRow();
                        fdr.Geometry = new Point(xCoord, yCoord);
                        fdr["IDN"] = pointIndex;
                        fdr["HEIGHT"] = heights[i,j];
                        fdt.AddRow(fdr);

                        // === REPORT PROGRESS =====================================
                        if (pointIndex % 10000 == 0)
                        {
                            verbose.Text = "Writing data: point " + pointIndex.ToString() + " of " + npoints.ToString();
                            Application.DoEvents();
                        }
                        // =========================================================

                        xCoord += celsizex;

                        pointIndex++;
                    }
                    yCoord -= celsizey;
                }
            }
            else
            {
                // Scattered data writes the loaded points unchanged, with IDN set to the array
                // index.
                for (i=0; i<npoints; i++)
                {
                    // === REPORT PROGRESS =====================================
                    if (i % 10000 == 0)
                    {
                        verbose.Text = "Writing data: point " + i.ToString() + " of " + npoints.ToString();
                        Application.DoEvents();
                    }
                    // =========================================================

                    fdr = fdt.NewRow();
                    fdr.Geometry = new Point(X[i], Y[i]);
                    fdr["IDN"] = i;
                    fdr["HEIGHT"] = Z[i];
                    fdt.AddRow(fdr);
                }
                    
            }
            verbose.Text = "Saving data to shapefile";
            FDTFunctions.WriteFdtToShapeUsingEasyGis(Path.GetDirectoryName(shpFileName), 
                                                    Path.GetFileNameWithoutExtension(shpFileName),
                                                    fdt,
                                                    ShapeType.Point);
            verbose.Text = "";
            return 0;
        }



        /// <summary>
        /// Writes one 'x y z' line per point with '.' as the decimal separator, and always uses an
        /// .xyz extension whatever the caller passed. Gridded data is expanded to every cell,
        /// no-data included, with coordinates rebuilt from (xmin, ymax). With xmin 100 and celsizex
        /// 10, the x values run 100, 110, 120 along each row, and rows step down by celsizey.
        /// </summary>
        public int writeToXYZ(string xyzFileName, ref Label verbose)
        {
            int                 i,j;
            NumberFormatInfo    nfi = new NumberFormatInfo();
            double              xp, yp, zp;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberDecimalDigits = 4;

            string              baseFileName = Path.GetFileNameWithoutExtension(xyzFileName) + ".xyz";
            string              dataFileName = Path.Combine(Path.GetDirectoryName(xyzFileName), baseFileName);

            if (File.Exists(dataFileName)) File.Delete(dataFileName);
            StreamWriter        wtr = File.CreateText(dataFileName);

            verbose.Text = "Writing DHM data to XYZ file...";
            Application.DoEvents();

            if (isgridded == true)
            {
                int         pointIndex;
                
                pointIndex = 0;
                yp = ymax;
                for (j=0; j<nrows; j++)
                {
                    xp = xmin;
                    for (i=0; i<ncolumns; i++)
                    {
                        zp = heights[i,j];
                        wtr.WriteLine(xp.ToString(nfi) + " " + yp.ToString(nfi) + " " + zp.ToString(nfi));
                        xp += celsizex;

                        // === REPORT PROGRESS =====================================
                        if (pointIndex % 10000 == 0)
                        {
                            verbose.Text = "Writing data: point " + pointIndex.ToString() + " of " + npoints.ToString();
                            Application.DoEvents();
                        }

                        // =========================================================
                        pointIndex++;
                    }
                    yp -= celsizey;
                }
            }
            else
            {
                // Scattered points are written in load order; lines the reader rejected do not
                // appear.
                for (i=0; i<npoints; i++)
                {
                    wtr.WriteLine(X[i].ToString(nfi) + " " + Y[i].ToString(nfi) + " " + Z[i].ToString(nfi));

                    // === REPORT PROGRESS =====================================
                    if (i % 10000 == 0)
                    {
                        verbose.Text = "Writing data: point " + i.ToString() + " of " + npoints.ToString();
                        Application.DoEvents();
                    }
                    // =========================================================

                }
                    
            }
            wtr.Close();
            return 0;
        }

        // === VERBOSITY = CONSOLE ===
        public int writeToXYZ(string xyzFileName, bool verbose)
        {
            // Console counterpart. Unlike the Label overload, it writes to xyzFileName exactly as
            // given, without forcing an .xyz extension.
            int                 i,j;
            NumberFormatInfo    nfi = new NumberFormatInfo();
            double              xp, yp, zp;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberDecimalDigits = 4;

            if (File.Exists(xyzFileName)) File.Delete(xyzFileName);
            StreamWriter        wtr = File.CreateText(xyzFileName);

            if (verbose == true) Console.WriteLine("Writing DHM data to XYZ file...");

            if (isgridded == true)
            {
                int pointIndex;
                pointIndex = 0;
                yp = ymax;
                for (j=0; j<nrows; j++)
                {
                    xp = xmin;
                    for (i=0; i<ncolumns; i++)
                    {
                        zp = heights[i,j];
                        wtr.WriteLine(xp.ToString(nfi) + " " + yp.ToString(nfi) + " " + zp.ToString(nfi));
                        xp += celsizex;
                        if (verbose==true && pointIndex % 10000 == 0)    Console.WriteLine("Writing data: point {0} of {1}...",pointIndex,npoints);
                        pointIndex++;
                    }
                    yp -= celsizey;
                }
            }
            else
            {
                for (i=0; i<npoints; i++)
                {
                    wtr.WriteLine(X[i].ToString(nfi) + " " + Y[i].ToString(nfi) + " " + Z[i].ToString(nfi));
                    if (verbose==true && i % 10000 == 0) Console.WriteLine("Writing data: point {0} of {1}...",i,npoints);
                }
                    
            }
            wtr.Close();
            return 0;
        }

        /// <summary>
        /// Writes an ESRI ASCII grid from heights: six header lines, then one text line per row,
        /// each cell formatted to three decimals and followed by a space. The header carries a
        /// single cellsize taken from celsizex. The .asc extension replaces whatever extension the
        /// caller gave.
        /// </summary>
        public int writeToESRIASCIIGRID(string ascFileName, ref Label verbose)
        {
            int                 i,j,pointIndex;
            NumberFormatInfo    nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            string              baseName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ascFileName), System.IO.Path.GetFileNameWithoutExtension(ascFileName));
            if (File.Exists(baseName + ".asc")) File.Delete(baseName + ".asc");
            StreamWriter        wtr = File.CreateText(baseName + ".asc");
            wtr.WriteLine("ncols {0}",ncolumns);
            wtr.WriteLine("nrows {0}",nrows);
            // xmin and ymin are cell centres, so the corner lies half a cell outward: xmin 100
            // with celsizex 10 gives xllcorner 95.
            wtr.WriteLine("xllcorner " + (xmin - celsizex/2.0).ToString(nfi));
            wtr.WriteLine("yllcorner " + (ymin - celsizey/2.0).ToString(nfi));
            wtr.WriteLine("cellsize " + celsizex.ToString(nfi));
            // Cells equal to nodata are printed below with three decimals, for example -9999.000,
            // which still matches this value numerically.
            wtr.WriteLine("nodata_value " + nodata.ToString(nfi));

            verbose.Text = "Writing DHM data to ESRI ASCII GRID file...";
            pointIndex = 0;
            for (j=0; j<nrows; j++)
            {
                for (i=0; i<ncolumns; i++)
                {
                    // Row 0 is written first. ESRI ASCII grids list the top row first, and
                    // readFromXYZ puts the row at ymax in row 0.
                    wtr.Write(String.Format(nfi, "{0:0.000}", heights[i,j]));

                    wtr.Write(" ");
                    pointIndex++;

                    // === REPORT PROGRESS =====================================
                    if (pointIndex % 10000 == 0)
                    {
                        verbose.Text = "Writing data: point " + pointIndex.ToString() + " of " + npoints.ToString();
                        Application.DoEvents();
                    }
                    // =========================================================
                }
                // Each row ends with a bare line feed rather than the newline that WriteLine would
                // use.
                wtr.Write('\n');
            }
            wtr.Close();
            return 0;
        }

        // === VERBOSITY = CONSOLE ===
        public int writeToESRIASCIIGRID(string ascFileName, bool verbose)
        {
            // Console counterpart with the same header and cell layout.
            int                 i,j,pointIndex;
            NumberFormatInfo    nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            string              baseName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ascFileName), System.IO.Path.GetFileNameWithoutExtension(ascFileName));
            if (File.Exists(baseName + ".asc")) File.Delete(baseName + ".asc");
            StreamWriter        wtr = File.CreateText(baseName + ".asc");
            wtr.WriteLine("ncols {0}",ncolumns);
            wtr.WriteLine("nrows {0}",nrows);
            wtr.WriteLine("xllcorner " + (xmin - celsizex/2.0).ToString(nfi));
            wtr.WriteLine("yllcorner " + (ymin - celsizey/2.0).ToString(nfi));
            wtr.WriteLine("cellsize " + celsizex.ToString(nfi));
            wtr.WriteLine("nodata_value " + nodata.ToString(nfi));

            if (verbose == true) Console.WriteLine("Writing DHM data to ESRI ASCII GRID file...");

            pointIndex=0;
            for (j=0; j<nrows; j++)
            {
                for (i=0; i<ncolumns; i++)
                {
                    wtr.Write(String.Format(nfi, "{0:0.000}", heights[i,j]));
                    wtr.Write(" ");
                    if (verbose==true && pointIndex % 10000 == 0) Console.WriteLine("Writing data: point {0} of {1}...",pointIndex,npoints);
                    pointIndex++;
                }
                wtr.Write('\n');
            }
            wtr.Close();
            return 0;
        }


        /// <summary>
        /// Marshalled to the 8-byte TIFF header. The two chars become one byte each under the
        /// default ANSI character set, followed by the 16-bit version and the 32-bit offset of the
        /// first image directory.
        /// </summary>
        [ StructLayout(LayoutKind.Sequential) ]
        struct TIFFfileHdr
        {
            public char     MI1;
            public char     MI2;
            public short    revision;
            public int      offset;
        }
        /// <summary>
        /// The 4-byte value field of a directory entry: iVal fills all four bytes, and sVal1
        /// overlays the first two, where a little-endian TIFF keeps a SHORT value that fits inside
        /// the entry.
        /// </summary>
        [ StructLayout(LayoutKind.Explicit) ]
        struct IFDValOffset
        {
            [ FieldOffset(0) ]
            public int      iVal;
            [ FieldOffset(0) ]
            public short    sVal1;
            [ FieldOffset(2) ]
            public short    sVal2;
        }
        /// <summary>
        /// One 12-byte image directory entry: tag, field type, value count, and either the value
        /// itself or the file offset of the values.
        /// </summary>
        struct IFDentry
        {
            public short        Tag;
            public short        fieldType;
            public int          fieldCount;
            public IFDValOffset value_offset;
        }
        /// <summary>
        /// TIFF tag numbers. Directory entries must appear in ascending tag order, which is the
        /// order createFileRasterDataset fills them in.
        /// </summary>
        enum TagNames
        {
              NewSubFileType            = 254
            , SubFileType               = 255
            , ImageWidth                = 256
            , ImageLength               = 257
            , BitsPerSample             = 258
            , Compression               = 259
            , PhotometricInterpretation = 262
            , StripOffsets              = 273
            , Orientation               = 274
            , SamplesPerPixel           = 277
            , RowsPerStrip              = 278
            , StripByteCounts           = 279
            , XResolution               = 282
            , YResolution               = 283
            , PlanarConfiguration       = 284
            , ResolutionUnit            = 296
            , Software                  = 305
            , SampleFormat              = 339
        }
        /// <summary>
        /// TIFF field type codes used for the directory entries.
        /// </summary>
        enum FieldTypes
        {
              FTbyte    = 1
            , FTascii   = 2
            , FTshort   = 3
            , FTlong    = 4
            , FTrational= 5
        }
        /// <summary>
        /// Copies the marshalled bytes of a struct through a temporary unmanaged buffer, so the
        /// byte layout follows the StructLayout attributes rather than the managed layout.
        /// </summary>
        byte[] RawSerialize(object anything) 
        {
            int rawsize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(anything,buffer,false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer,rawdatas,0,rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        /// <summary>
        /// Deletes any .tif, .tfw, .aux and .rrd files sharing the base name, because
        /// createFileRasterDataset opens the .tif with FileMode.CreateNew. It then writes the image
        /// and its world file.
        /// </summary>
        public int writeToTIFF(string tifFileName, bool verbose)
        {
            string      dirName     = Path.GetDirectoryName(tifFileName);
            string      basename    = Path.Combine(dirName, Path.GetFileNameWithoutExtension(tifFileName));
            
            if (File.Exists(basename + ".tif")) File.Delete(basename + ".tif");
            if (File.Exists(basename + ".tfw")) File.Delete(basename + ".tfw");
            if (File.Exists(basename + ".aux")) File.Delete(basename + ".aux");
            if (File.Exists(basename + ".rrd")) File.Delete(basename + ".rrd");

            return createFileRasterDataset(basename, verbose);
        }
        /// <summary>
        /// Label counterpart; the Label is passed on as a plain object and recognised later by its
        /// type name.
        /// </summary>
        public int writeToTIFF(string tifFileName, ref Label verbose)
        {
            string      dirName     = Path.GetDirectoryName(tifFileName);
            string      basename    = Path.Combine(dirName, Path.GetFileNameWithoutExtension(tifFileName));
            
            if (File.Exists(basename + ".tif")) File.Delete(basename + ".tif");
            if (File.Exists(basename + ".tfw")) File.Delete(basename + ".tfw");
            if (File.Exists(basename + ".aux")) File.Delete(basename + ".aux");
            if (File.Exists(basename + ".rrd")) File.Delete(basename + ".rrd");

            return createFileRasterDataset(basename, verbose);
        }

        // Optimal number of strips that will fit = (512*512)/(ncolumns in bytes) 
        // Optimal number of strips = (nrows/optimalnumberofstrips) + 1
        // Extra strip should be written at the end of the file with nrows%optimalnumberofstrips lines
        private int createFileRasterDataset(string baseFileName, object verb)
        {
            // Writes a little-endian TIFF with one 32-bit signed sample per cell in hundredths.
            // The file holds the 8-byte header, then all pixel rows from offset 8, then the
            // directory at 8 + nrows*ncolumns*4. The directory has a 2-byte count, 18 entries of
            // 12 bytes and a 4-byte next offset. After it come the resolution rational at +222,
            // the software string at +230, and the strip offset and byte count arrays at +260 and
            // +260 + 4*num_strips. Any exception returns 1, including division by zero when
            // ncolumns is 0.
            try
            {
                FileStream          tifStream  = new FileStream(baseFileName + ".tif", FileMode.CreateNew);
                BinaryWriter        tifWriter  = new BinaryWriter(tifStream);
    
                int                 strip_size; // Optimum number of rows in a strip
                int                 num_strips; // Optimum number of strips
    
                int[]               strip_offset;
                int[]               strip_bytes;
                int                 ssize;
                int                 final_rows;
    
                // Rows per strip aim at 262144 bytes per strip at 4 bytes per cell: with ncolumns
                // 1000 that is 262144 / 4000 = 65 rows. More than 65536 columns make this 0, the
                // division below throws, and the method returns 1.
                strip_size = 512*512/(ncolumns*4);
                if (strip_size > nrows) strip_size = nrows;
                // A ceiling division: nrows 200 with strip_size 65 gives 1 + 199/65 = 4 strips,
                // and nrows 130 gives 1 + 129/65 = 2, not 3.
                num_strips = 1+(nrows-1) / strip_size;
    
                strip_offset        = new int[num_strips];
                strip_bytes         = new int[num_strips];
                // ssize is the byte size of one full strip.
                ssize               = strip_size * ncolumns * 4;
                strip_offset[0]     = 8;
                strip_bytes[0]      = ssize;

                // Strips are contiguous, and only the last may be shorter. Continuing the example,
                // the offsets are 8, 260008, 520008 and 780008, and the last strip holds 200 % 65
                // = 5 rows, which is 20000 bytes.
                for (int j=1; j<num_strips; j++)
                {
                    strip_offset[j] = strip_offset[j-1] + strip_bytes[j-1];
                    if (j != num_strips-1)
                        strip_bytes[j] = ssize;
                    else
                    {
                        final_rows = nrows % strip_size;
                        if (final_rows != 0)
                            strip_bytes[j] = final_rows * ncolumns * 4;
                        else
                            strip_bytes[j] = ssize;
                    }
                }
    
                TIFFfileHdr     header;
                header.MI1       = 'I';  // BIG Endian MI1 and MI2 == 'M', LITLE Endian MI1 and MI2 == 'I'
                header.MI2       = 'I';
                header.revision  = 42;   // Revision 42 in all cases 
                // The first directory follows the pixel data directly, since the pixels start at
                // offset 8.
                header.offset    = 8 + nrows*ncolumns*4;
    
                byte[]  headerBytes = RawSerialize(header);
                // Only Marshal.SizeOf(header) bytes are written, and that must be 8 for
                // strip_offset[0] and header.offset to hold.
                tifWriter.Write(headerBytes, 0, Marshal.SizeOf(header));
                
                // === WRITE IMAGE DATA ===
                // === DEFINE NUMBER OF ENTRIES IN DIRECTORY ===
                int             tagCount = 18;
                // tagCount must equal the 18 entries filled below, because the directory loop
                // serialises exactly that many.
                IFDentry[]      DirArray = new IFDentry[tagCount];
                int             i = 0;
    
                DirArray[i].Tag             = (short)TagNames.NewSubFileType;
                DirArray[i].fieldType       = (short)FieldTypes.FTlong;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.iVal=0;                    // Full res image
                
                i++;
                DirArray[i].Tag             = (short)TagNames.SubFileType;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 1;                 // full width of image
                
                i++;
                DirArray[i].Tag             = (short)TagNames.ImageWidth;
                DirArray[i].fieldType       = (short)FieldTypes.FTlong;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.iVal = ncolumns;           // number of columns
                
                i++;
                DirArray[i].Tag             = (short)TagNames.ImageLength;
                DirArray[i].fieldType       = (short)FieldTypes.FTlong;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.iVal = nrows;              // number of rows
                
                i++;
                DirArray[i].Tag             = (short)TagNames.BitsPerSample;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                // 32 bits per sample matches the 4-byte int written for every cell.
                DirArray[i].value_offset.sVal1 = 32;                // bits per sample
                
                i++;
                DirArray[i].Tag             = (short)TagNames.Compression;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 1;                 // No compression
                
                i++;
                DirArray[i].Tag             = (short)TagNames.PhotometricInterpretation;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 1;                 // No conversion of color ranges
                
                i++;
                DirArray[i].Tag             = (short)TagNames.StripOffsets;
                DirArray[i].fieldType       = (short)FieldTypes.FTlong;
                DirArray[i].fieldCount      = num_strips;           // one per strip
                // With one strip the offset fits in the entry itself; otherwise the entry points
                // at the offsets array written after the software string.
                DirArray[i].value_offset.iVal = num_strips == 1 ? strip_offset[0] : header.offset + 260;
                
                i++;
                DirArray[i].Tag             = (short)TagNames.Orientation;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;                    // Orientation normal
                DirArray[i].value_offset.sVal1 = 1;
                
                i++;
                DirArray[i].Tag             = (short)TagNames.SamplesPerPixel;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 1;                 // one sample
                
                i++;
                DirArray[i].Tag             = (short)TagNames.RowsPerStrip;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                // RowsPerStrip is stored as a SHORT, so strip_size is narrowed to 16 bits here.
                DirArray[i].value_offset.sVal1 = (short)strip_size;
                                            // number of uncompressed rows per strip
                
                i++;
                DirArray[i].Tag             = (short)TagNames.StripByteCounts;
                DirArray[i].fieldType       = (short)FieldTypes.FTlong;
                DirArray[i].fieldCount      = num_strips;
                DirArray[i].value_offset.iVal = num_strips == 1 ? strip_bytes[0] : header.offset + 260 + num_strips*4;
                                            // number of bytes per strip
                
                i++;
                // XResolution and YResolution share one RATIONAL at directory +222, written later
                // as numerator resUD and denominator resF, which gives 100000/1000 = 100.
                int             resF = 1000;
                int             resUD = 100000;
                DirArray[i].Tag             = (short)TagNames.XResolution;
                DirArray[i].fieldType       = (short)FieldTypes.FTrational;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.iVal = header.offset + 222;     // 222 bytes in the file
                
                i++;
                DirArray[i].Tag             = (short)TagNames.YResolution;
                DirArray[i].fieldType       = (short)FieldTypes.FTrational;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.iVal = header.offset + 222;     // 222 bytes in the file
                
                i++;
                DirArray[i].Tag             = (short)TagNames.PlanarConfiguration;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 1;                 // single image plane
                
                i++;
                DirArray[i].Tag             = (short)TagNames.ResolutionUnit;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 3;
                
                i++;
                // The software string is 30 characters long, the fieldCount given. It occupies the
                // bytes from +230 to +259, so the strip arrays can start at +260.
                string      dhmvml = "ABC-DE DHM TIFF Writer V0.0.0 ";
                DirArray[i].Tag             = (short)TagNames.Software;
                DirArray[i].fieldType       = (short)FieldTypes.FTascii;
                DirArray[i].fieldCount      = 30;
                DirArray[i].value_offset.iVal = header.offset + 230;     // String at 230
                
                i++;
                DirArray[i].Tag             = (short)TagNames.SampleFormat;
                DirArray[i].fieldType       = (short)FieldTypes.FTshort;
                DirArray[i].fieldCount      = 1;
                DirArray[i].value_offset.sVal1 = 2;                 // signed integer
                i++;
    
                int             row, col;
                int             height;
                int             nodataVal;
                nodataVal = 0;
                // Replacement sample for no-data cells, in hundredths. NONE keeps nodata itself,
                // truncated, so -9999 gives -999900. MEAN adds 0.5 before truncating, so a zmean
                // of 1.006 gives 100.6 + 0.5, stored as 101. VALUE rounds noDataReplaceValue the
                // same way.
                if (nodata_rm == nodataReplaceMethod.NONE)
                {
                    nodataVal = (int)(nodata * 100.0);
                }
                else if (nodata_rm == nodataReplaceMethod.MEAN)
                {
                    nodataVal = (int)(zmean * 100.0 + 0.5);
                }
                else if (nodata_rm == nodataReplaceMethod.VALUE)
                {
                    nodataVal = (int)(nodatareplacevalue * 100.0 + 0.5);
                }


                // The output style is chosen by the runtime type name of verb. Exactly Label gets
                // a label update per row; Boolean gets console lines every 100 rows when true.
                // With any other object, no pixel rows are written.
                if (verb.GetType().Name == "Label")
                {
                    Label verbose = (Label)verb;

                    // Rows are written in index order with columns left to right, filling the
                    // strips contiguously from offset 8.
                    for (row=0; row<nrows; row++)
                    {
                        verbose.Text = "Writing data: line " + (row+1).ToString() + " of " + nrows.ToString();
                        Application.DoEvents();
                        for (col=0; col<ncolumns; col++)
                        {
                            // Cells equal to the NODATA property are replaced by nodataVal. The
                            // others are rounded half away from zero: 1.006 becomes 101, and
                            // -1.234 becomes -123.4 - 0.5, truncated to -123.
                            if (heights[col,row] == NODATA)
                            {
                                tifWriter.Write(nodataVal);
                                continue;
                            }
                            if (heights[col,row] > 0)
                            {
                                height = (int)(heights[col,row]*100.0 + 0.5);
                            }
                            else
                            {
                                height = (int)(heights[col,row]*100.0 - 0.5);
                            }
                            tifWriter.Write(height);
                        }
                    }
                }
                else if (verb.GetType().Name == "Boolean")
                {
                    bool verbose = (bool)verb;
                    for (row=0; row<nrows; row++)
                    {
                        if (verbose==true && row % 100 == 0)    Console.WriteLine("Writing data: line {0} of {1}...",row,nrows);
                        for (col=0; col<ncolumns; col++)
                        {
                            if (heights[col,row] == NODATA)
                            {
                                tifWriter.Write(nodataVal);
                                continue;
                            }
                            if (heights[col,row] > 0)
                            {
                                height = (int)(heights[col,row]*100.0 + 0.5);
                            }
                            else
                            {
                                height = (int)(heights[col,row]*100.0 - 0.5);
                            }
                            tifWriter.Write(height);
                        }
                    }
                }
    
                // The directory is written only after all pixel rows, at the offset already stored
                // in header.offset. The pixel bytes must therefore total exactly nrows*ncolumns*4.
                tifWriter.Write((short)tagCount);
                for (i=0; i<tagCount; i++)
                {
                    // Each entry serialises to 12 bytes through RawSerialize, keeping the layout
                    // that the +222, +230 and +260 offsets rely on.
                    byte[]  entryBytes = RawSerialize(DirArray[i]);
                    tifWriter.Write(entryBytes, 0, Marshal.SizeOf(DirArray[i]));
                }
    
                // 0 marks this as the only directory. The two ints that follow land at +222 and
                // +226, forming the rational the resolution entries point to.
                tifWriter.Write(0);        // Offset of next directory
                tifWriter.Write(resUD);    // Write an int at 222
                tifWriter.Write(resF); // Write an int for Resolution x
                
                char[]  softwareChars = new char[dhmvml.Length];
                dhmvml.CopyTo(0, softwareChars, 0, dhmvml.Length);
                tifWriter.Write(softwareChars,0,dhmvml.Length);
    
                // === WRITE STRIP OFFSETS ARRAY ===
                for (i=0; i<num_strips; i++)
                {
                    // The offsets array at directory +260, referenced by the StripOffsets entry
                    // only when num_strips exceeds 1.
                    tifWriter.Write(strip_offset[i]);
                }
    
                // === WRITE STRIP BYTECOUNTS ARRAY ===
                for (i=0; i<num_strips; i++)
                {
                    // The byte counts array follows the offsets directly, matching the offset
                    // stored in the StripByteCounts entry.
                    tifWriter.Write(strip_bytes[i]);
                }
    
                // The world file lists the x pixel size, two zero rotation terms, the negated y
                // pixel size because rows run downward, then the x and y of the top-left cell
                // centre, taken as xmin and ymax.
                StreamWriter tfw = File.CreateText(baseFileName + ".tfw");
                NumberFormatInfo        info = new NumberFormatInfo();
                info.NumberDecimalSeparator     = ".";
                info.NumberDecimalDigits        = 6;
                tfw.WriteLine(celsizex.ToString(info));
                tfw.WriteLine("0.000000");
                tfw.WriteLine("0.000000");
                tfw.WriteLine((0-celsizey).ToString(info));
                tfw.WriteLine(xmin.ToString(info));
                tfw.WriteLine(ymax.ToString(info));
                tfw.Close();

                tifWriter.Close();
                tifStream.Close();
                return 0;

            }
            catch (System.Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks, ignoring case, that the path starts
        /// with the folder plus a trailing separator. The separator stops a sibling such as
        /// data2/x.grd from matching the folder data. An empty folder means the current directory,
        /// and a name like ../x.grd resolves outside and returns false.
        /// </summary>
        private static bool isInsideFolder(string folder, string path)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resets the scalars to the nothing-loaded state. Extents and z range get opposite
        /// sentinels so the first real value wins any min or max comparison. Counts and cell sizes
        /// go to 0, nodata to 0 and the replacement method to NONE. The arrays and
        /// nodatareplacevalue are left as they are, so X, Y, Z and heights from an earlier load
        /// stay reachable until a later load overwrites them.
        /// </summary>
        private void initDEM()
        {
            sourcefilename  = "";
            isgridded       = false;
            isloaded        = false;
            celsizex        = 0;
            celsizey        = 0;
            ncolumns        = 0;
            nrows           = 0;
            npoints         = 0;
            ndatapoints     = 0;
            xmin            = 999999;
            xmax            = -999999;
            ymin            = 999999;
            ymax            = -999999;
            zmin            = 999999;
            zmax            = -999999;
            zmean           = 0;
            nodata          = 0;
            nodata_rm       = nodataReplaceMethod.NONE;
        }

    // === LAST BRACKET CLOSES DEM ===
    }
}
