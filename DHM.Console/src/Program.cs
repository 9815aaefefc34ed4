/*
 * Converts a DEM file from the command line by checking the arguments, reading the input into a
 * DEM object and writing it out in the requested format. Main does all the checks first and
 * returns with a console message on the first error. It then calls exactly one reader and one
 * writer on the same DEM instance. A Windows Forms Label carries status text, and its TextChanged
 * handler prints every change to the console.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace DHM
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only 4, 6 or 7 arguments are accepted: four plain arguments, six for "nodatareplace
            // MEAN", or seven for "nodatareplace VALUE <replaceValue>". Five is refused because
            // "nodatareplace" would have no method after it.
            if ((args.Length < 4) || (args.Length > 7) || (args.Length == 5))
            {
                //print correct gebruik
                Console.WriteLine("Fout aantal argumenten (" + args.Length + ")" + Environment.NewLine + Environment.NewLine +
                    @"Correct gebruik: " + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + " <inFile> <inType: XYZ|GML> <outFile> <outType: XYZ|GML|SHAPE|ESRIASCIIGRID|TIFF> {nodatareplace <VALUE|MEAN> <replaceValue>}" +
                    Environment.NewLine + Environment.NewLine + @"-<inFile>: volledig pad naar het input bestand (te converteren)" + Environment.NewLine + Environment.NewLine +
                    @"-<inType>: datatype van het inputbestand (keuze uit ASCII (XYZ formaat) en GML)" + Environment.NewLine + Environment.NewLine +
                    @"-<OutFile>: volledig pad naar het output bestand (geconverteerd)" + Environment.NewLine + Environment.NewLine +
                    @"-<outType>: gewenste datatype voor het aangemaakte bestand aan (keuze uit: XYZ, GML, SHAPE, ESRI ASCII GRID en TIFF)" +
                    Environment.NewLine + Environment.NewLine + @"-nodatareplace: duidt aan dat NODATA punten vervangen moeten worden. Kies uit de methode “VALUE” of “MEAN. (optioneel en enkel gebruikt bij conversie naar TIFF)" +
                    Environment.NewLine + Environment.NewLine + @"-<replaceValue>: de constante hoogte die aan de NODATA punten wordt toegewezen (in meter). (optioneel, enkel gebruikt bij “nodatareplace VALUE”)");

                // Only this usage error waits for a key before exiting. The other errors below
                // return straight away.
                Console.WriteLine(Environment.NewLine + "Press any key to continue");
                Console.ReadKey();
                return;
            }

            //default parameters
            DEM.nodataReplaceMethod nodataMethod = DEM.nodataReplaceMethod.NONE;
            // This default reaches the DEM only through the TIFF branch, and only when no
            // "nodatareplace VALUE" argument overrides it.
            double nodataValue = -999999;

            //maak label aan voor status updates
            Label statusLabel = new Label();
            // The label is the status channel handed by ref to every reader and writer. Each time
            // its Text changes, label_TextChanged prints the new text, so progress shows up on the
            // console.
            statusLabel.TextChanged += new EventHandler(label_TextChanged);

            //check inputbestand
            string inFile = args[0];
            // Only the input path is checked for existence; the output path is passed on as given.
            if (!File.Exists(inFile)) { Console.WriteLine("Input file " + inFile + " bestaat niet"); return; }

            //check input type
            DEM.demInputDataTypes inType;
            try { inType = (DEM.demInputDataTypes)Enum.Parse(typeof(DEM.demInputDataTypes), args[1].ToUpper()); }
            catch { Console.WriteLine("Verkeerd input type: " + args[1]); return; }

            //check outputbestand
            string outFile = args[2];

            //check output type
            DEM.demOutputDataTypes outType;
            // Enum.Parse accepts only member names; the branches below write SHAPE, ESRIASCIIGRID,
            // TIFF, XYZ and GML.
            try { outType = (DEM.demOutputDataTypes)Enum.Parse(typeof(DEM.demOutputDataTypes), args[3].ToUpper()); }
            catch { Console.WriteLine("Verkeerd output type: " + args[3]); return; }

            // With six arguments the method must be MEAN, because there is no replace value. Any
            // other parsed method, including NONE, ends the program.
            if (args.Length == 6)
            {
                //check 5de argument
                if (args[4].ToUpper() != "NODATAREPLACE")
                {
                    // The fifth argument is compared without regard to case because of ToUpper.
                    Console.WriteLine("Verkeerd 5de argument: " + args[4]);
                    return;
                }

                //check nodata methode
                try { nodataMethod = (DEM.nodataReplaceMethod)Enum.Parse(typeof(DEM.nodataReplaceMethod), args[5].ToUpper()); }
                catch { Console.WriteLine("Verkeerde nodatareplace methode: " + args[5]); return; }

                //check extra parameter
                if (nodataMethod != DEM.nodataReplaceMethod.MEAN)
                {
                    // This message is printed for any method other than MEAN, not only VALUE.
                    Console.WriteLine("Bij nodatareplace methode value moet een replaceValue opgegeven worden");
                    return;
                }
            }
            else if (args.Length == 7)
            {
                //check 5de argument
                if (args[4].ToUpper() != "NODATAREPLACE")
                {
                    Console.WriteLine("Verkeerd 5de argument: " + args[4]);
                    return;
                }

                //check nodata methode
                try { nodataMethod = (DEM.nodataReplaceMethod)Enum.Parse(typeof(DEM.nodataReplaceMethod), args[5].ToUpper()); }
                catch { Console.WriteLine("Verkeerde nodatareplace methode: " + args[5]); return; }

                //check extra parameter
                if (nodataMethod != DEM.nodataReplaceMethod.VALUE)
                {
                    // With seven arguments only VALUE is allowed, since the seventh argument is
                    // the replace value.
                    Console.WriteLine("Bij nodatareplace methode mean mag geen replaceValue opgegeven worden");
                    return;
                }

                //check nodata replace value
                try { nodataValue = double.Parse(args[6]); }
                catch { Console.WriteLine("Foutieve replace value: " + args[6]); return; }
            }

            //check input/output types
            if ((inType == DEM.demInputDataTypes.DEMIDTundefined) || (outType == DEM.demOutputDataTypes.DEMODTundefined))
            {
                // The undefined enum members can still come out of Enum.Parse, so they are
                // rejected here before any file is read.
                Console.WriteLine("Onbekend input of output type");
                return;
            }
            // XYZ input is allowed only with SHAPE output. GML input may go to any output type.
            if ((inType == DEM.demInputDataTypes.XYZ) && (outType != DEM.demOutputDataTypes.SHAPE))
            {
                Console.WriteLine("Input XYZ kan enkel naar SHAPE worden omgezet");
                return;
            }

            //build DEM
            DEM dem = new DEM();
            // An undefined type was rejected above, so exactly one reader runs.
            if (inType == DEM.demInputDataTypes.XYZ)
            {
                // The reader fills the DEM that the writer branch below then uses on the same
                // instance.
                dem.readFromXYZ(inFile, ref statusLabel);
            }
            else if (inType == DEM.demInputDataTypes.GML)
            {
                dem.readFromGML(inFile, ref statusLabel);
            }

            //write output file
            if (outType == DEM.demOutputDataTypes.SHAPE)
            {
                dem.writeToSHAPE(outFile, ref statusLabel);
            }
            else if (outType == DEM.demOutputDataTypes.ESRIASCIIGRID)
            {
                dem.writeToESRIASCIIGRID(outFile, ref statusLabel);
            }
            else if (outType == DEM.demOutputDataTypes.TIFF)
            {
                // The nodata settings are copied onto the DEM just before writing TIFF. The other
                // writers never receive them, even if they were given on the command line.
                dem.noDataReplaceMethod = nodataMethod;
                dem.noDataReplaceValue = nodataValue;
                dem.writeToTIFF(outFile, ref statusLabel);
            }
            else if (outType == DEM.demOutputDataTypes.XYZ)
            {
                dem.writeToXYZ(outFile, ref statusLabel);
            }
            else if (outType == DEM.demOutputDataTypes.GML)
            {
                dem.writeToGML(outFile, ref statusLabel);
            }

            //done
            Console.WriteLine("Gedaan!");
        }

        /// <summary>
        /// The sender is always statusLabel, the only control this handler is attached to, so the
        /// cast to Label holds.
        /// </summary>
        static void label_TextChanged(object sender, EventArgs e)
        {
            Console.WriteLine(((Label)sender).Text);
        }
    }
}
