/*
 * Groups static helpers and small classes: zero-padding numbers, packing and unpacking ZIP
 * archives with the Chilkat component, copying directory trees, loading dBase tables into
 * DataTables through NetTopologySuite, and parsing XML from a string. AccessHelper reads the
 * current Windows identity once, when it is constructed. XmlHelper checks a user XML file against
 * an XSD named after it in SchemaFolder and, if the check fails, backs the file up and puts a
 * default copy in its place. VersionHelper maps check types to their versioned types and back. The
 * static helpers keep no shared state, and each ZIP method unlocks a new component before it opens
 * or creates an archive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Xml;
using System.IO;
using System.Data.OleDb;
using NetTopologySuite.IO;

namespace JALVATIA.ControleServices
{
    public class Utilities
    {
        /// <summary>
        /// Left-pads with zeros to three characters: 7 gives "007", 42 gives "042", 123 gives
        /// "123". Values above 999 come back unpadded, so 1234 stays "1234".
        /// </summary>
        public static string toThreeDigits(int nr)
        {
            if (nr > 99)
                return nr.ToString();
            else if (nr > 9)
                return "0" + nr;
            return "00" + nr;
        }

        public static string toThreeDigits(string nr)
        {
            // int.Parse throws on text that is not an integer, so "7" gives "007" but "abc" raises
            // a FormatException before any padding happens.
            return toThreeDigits(int.Parse(nr));
        }

        /// <summary>
        /// Pads to two characters: 5 gives "05", while 12 and anything larger come back as plain
        /// digits.
        /// </summary>
        public static string toTwoDigits(int nr)
        {
            if (nr > 9)
                return nr.ToString();
            return "0" + nr;
        }

        public static string toTwoDigits(string nr)
        {
            return toTwoDigits(int.Parse(nr));
        }

        #region zip/unzip
        /// <summary>
        /// pakt een ZIP-file uit op een bepaalde locatie
        /// </summary>
        /// <param name="zipFilename">volledige pad+filenaam van de te pakken ZIP-file</param>
        /// <param name="destinationPath">volledig pad van de doelmap</param>
        public static void unzip(string zipFilename, string destinationPath)
        {
            Chilkat.Zip zip = new Chilkat.Zip();

            bool success;
            // The component is unlocked before any other call on it, and the unlock string is
            // passed as it stands.
            zip.UnlockComponent("CHILKAT_UNLOCK_CODE");

            success = zip.OpenZip(zipFilename);
            if (success != true)
            {
                throw new System.Exception("Fout tijdens openen van " + zipFilename + "\n" + zip.LastErrorText);
            }

            // UnzipInto returns how many files it extracted, or -1 on failure. Only -1 is treated
            // as an error, so an empty archive that yields 0 does not throw.
            int unzipCount = zip.UnzipInto(destinationPath);
            if (unzipCount == -1)
            {
                throw new System.Exception("Fout tijdens unzippen van " + zipFilename + "\n" + zip.LastErrorText);
            }
        }

        /// <summary>
        /// maakt een ZIP-file aan van de opgegeven bestanden
        /// </summary>
        /// <param name="zipFilename">volledig path met filenaam van de te cree-eren ZIP-file</param>
        /// <param name="filepattern">een string die de te ZIP-pen bestanden aanduidt. Dit kan een sterretje bevatten, of eventueel meerdere</param>
        public static void zip(string zipFilename, string filepattern)
        {
            Chilkat.Zip zip = new Chilkat.Zip();

            bool success;
            zip.UnlockComponent("CHILKAT_UNLOCK_CODE");

            // Creating, appending and writing are each checked in turn. The first step that fails
            // throws with the component's LastErrorText, and the later steps do not run.
            success = zip.NewZip(zipFilename);
            if (success != true)
            {
                throw new System.Exception("Fout tijdens aanmaken van " + zipFilename + "\n" + zip.LastErrorText);
            }

            // The second argument is false, so subdirectories that the pattern matches are not
            // descended into.
            success = zip.AppendFiles(filepattern, false);
            if (success != true)
            {
                throw new System.Exception("Fout tijdens toevoegen van bestanden aan " + zipFilename + "\n" + zip.LastErrorText);
            }

            success = zip.WriteZipAndClose();
            if (success != true)
            {
                throw new System.Exception("Fout bij wegschrijven van zip " + zipFilename + "\n" + zip.LastErrorText);
            }
        }
        #endregion

        //Kopieer de inhoud van de ene dir naar een andere dir
        #region directory copy
        //srcDir = bronmap; destDir = doelmap
        public static void CopyData(String srcdir, String destdir, Boolean recursive)
        {
            // The destination is created before the source is checked, so a missing source throws
            // only after destdir already exists.
            if (!Directory.Exists(destdir)) Directory.CreateDirectory(destdir);
            DirectoryInfo dirInfo = new DirectoryInfo(srcdir);

            if (!dirInfo.Exists)
                throw new ArgumentException("source dir doesn't exist -> " + srcdir);

            FileInfo[] files = dirInfo.GetFiles();

            for (Int32 idx = 0; idx < files.Length; ++idx)
            {
                String srcName = files[idx].Name;
                String destFile = Path.Combine(destdir, srcName);
                // Passing true to CopyTo overwrites any file of the same name already in the
                // destination.
                files[idx].CopyTo(destFile, true);
            }

            files = null;

            // When recursive is false, only the top-level files are copied and subdirectories are
            // ignored.
            if (!recursive)
                return;

            DirectoryInfo[] dirs = dirInfo.GetDirectories();

            for (Int32 idx = 0; idx < dirs.Length; ++idx)
            {
                String srcName = dirs[idx].Name;
                String destFile = Path.Combine(destdir, srcName);
                // Each source subdirectory is mirrored under destdir with the same name, and the
                // recursive flag is passed down so the whole tree is copied.
                CopyData(dirs[idx].FullName, destFile, recursive);
            }

            dirs = null;
            dirInfo = null;
        }

        //Kopieer map + inhoud
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            // Both paths are wrapped as DirectoryInfo objects. CopyAll always recurses, unlike
            // CopyData, which takes a flag.
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // Writes one console line for each file, showing the target folder and the file
                // name.
                System.Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory also succeeds when the subdirectory already exists, so
                // copying into an existing tree merges into it and overwrites files.
                DirectoryInfo nextTargetSubDir =
                target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
        #endregion

        //Lees DBF file naar datatable
        #region dbfreader
        /// <summary>
        /// leest het DBF-bestand uit naar een datatable
        /// </summary>
        /// <param name="fileName">de filenaam</param>
        /// <returns></returns>
        public static DataTable ReadDBF(string fileName)
        {
            // Every column is added by name only, so all columns get the default string type and
            // each value is stored as its ToString text.
            DataTable dBaseDataTable = new DataTable();
            DataRow workRow;
            DbaseFileReader dbfReader;
            try
            {
                // The catch only rethrows, so a failure to open the file reaches the caller
                // unchanged.
                dbfReader = new DbaseFileReader(fileName);
            }
            catch
            {
                throw;
            }

            DbaseFileHeader dbfHeader = dbfReader.GetHeader();
            // The enumerator yields one ArrayList per record, with values in header field order.
            // The value index j lines up with the column index by position.
            IEnumerator dbfObjEnumerator = dbfReader.GetEnumerator();

            for (int i = 0; i < dbfHeader.Fields.Length; i++)
            {
                dBaseDataTable.Columns.Add(dbfHeader.Fields[i].Name);
            }

            while (dbfObjEnumerator.MoveNext())
            {
                workRow = dBaseDataTable.NewRow();
                int j = 0;
                foreach (object o in (System.Collections.ArrayList)dbfObjEnumerator.Current)
                {
                    workRow[j++] = o.ToString();
                }
                dBaseDataTable.Rows.Add(workRow);
            }

            return dBaseDataTable;
        }

        /// <summary>
        /// leest het DBF-bestand uit naar een datatable
        /// </summary>
        /// <param name="fileName">de filenaam</param>
        /// <returns></returns>
        public static DataTable ReadDBFV2(string fileName)
        {
            DataTable dBaseDataTable = new DataTable();
            DataRow workRow;
            DbaseFileReader dbfReader;
            try
            {
                dbfReader = new DbaseFileReader(fileName);
            }
            catch
            {
                throw;
            }

            DbaseFileHeader dbfHeader = dbfReader.GetHeader();
            IEnumerator dbfObjEnumerator = dbfReader.GetEnumerator();

            for (int i = 0; i < dbfHeader.Fields.Length; i++)
            {
                // Unlike ReadDBF, each column takes its type from the dBase field header, so the
                // values keep typed storage.
                dBaseDataTable.Columns.Add(dbfHeader.Fields[i].Name, dbfHeader.Fields[i].Type);
            }

            try
            {
                while (dbfObjEnumerator.MoveNext())
                {
                    workRow = dBaseDataTable.NewRow();
                    int j = 0;
                    foreach (object o in (System.Collections.ArrayList)dbfObjEnumerator.Current)
                    {
                        // For double columns, blank or whitespace-only text becomes DBNull. Any
                        // other value is assigned directly, and if the DataRow refuses it, 0.0 is
                        // stored. For example, "   " becomes DBNull, while a value that will not
                        // convert becomes 0.0.
                        if (dBaseDataTable.Columns[j].DataType == typeof(double))
                        {
                            if (o.ToString().Trim().Length == 0)
                            {
                                workRow[j] = DBNull.Value;
                            }
                            else
                            {
                                try
                                {
                                    workRow[j] = o;
                                }
                                catch
                                {
                                    workRow[j] = 0.0;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // For other columns, a rejected assignment stores 0 only when the
                                // column type is int. For any other type the cell keeps the new
                                // row's default value.
                                workRow[j] = o;
                            }
                            catch
                            {
                                if (dBaseDataTable.Columns[j].DataType == typeof(int))
                                {
                                    workRow[j] = 0;
                                }
                            }                            
                        }

                        j++;
                    }
                    dBaseDataTable.Rows.Add(workRow);
                }
            }
            catch
            {
                throw;
            }

            return dBaseDataTable;
        }
        #endregion

        public static XmlDocument String2Xml(string xml)
        {
            // The string is UTF-8 encoded into a memory stream, and the document is loaded from
            // that stream.
            byte[] byteContent = new byte[xml.Length];
            System.Text.UTF8Encoding utf8encoder = new System.Text.UTF8Encoding();
            byteContent = utf8encoder.GetBytes(xml);

            MemoryStream mStream = new MemoryStream(byteContent);
            mStream.Seek(0, System.IO.SeekOrigin.Begin);

            XmlDocument xDoc = new XmlDocument();
            // With a null resolver, the loader does not fetch external resources such as DTDs or
            // entities that the XML refers to.
            xDoc.XmlResolver = null;
            xDoc.Load(mStream);
            return xDoc;
        }

    }

    /// <summary>
    /// Reads the current Windows identity at construction. IsMiroDeveloper is true when that user
    /// is in one fixed domain group, and it can be overwritten afterwards through its setter.
    /// </summary>
    public class AccessHelper
    {
        //Checken of u Miro developer bent (alle rechten in de applicatie)
        public bool IsMiroDeveloper { get; set; }

        private System.Security.Principal.WindowsIdentity identity;
        private System.Security.Principal.IPrincipal principal;

        public AccessHelper()
        {
            identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            principal = new System.Security.Principal.WindowsPrincipal(identity);

            IsMiroDeveloper = principal.IsInRole(@"EXAMPLEDOM\lg_aoc_MIRO_Database_Developers");
        }

        /// <summary>
        /// geeft een list met alle ldap rollen van een gebruiker
        /// </summary>
        /// <returns>List van strings</returns>
        private List<string> GetAllRoleNames()
        {
            List<string> roleNames = new List<string>();

            // Each group SID is translated to an NTAccount name of the form DOMAIN\name. Translate
            // throws if a SID cannot be mapped, and that stops the whole list.
            foreach (System.Security.Principal.IdentityReference identityRef in  identity.Groups)
            {
                roleNames.Add(((System.Security.Principal.NTAccount)identityRef.Translate(typeof(System.Security.Principal.NTAccount))).Value);                
            }

            return roleNames;
        }
    }

    /// <summary>
    /// Valideren van xml-files tegen hun schema, met terugvallen op de default versie
    /// </summary>
    public class XmlHelper
    {
        public string SchemaFolder { get; set; }

        public XmlHelper(string schemaFolder)
        {
            SchemaFolder = schemaFolder;
        }

        /// <summary>
        /// Nakijken of user xml wel valideert, zoniet default installen
        /// </summary>
        /// <param name="defaultFolder"></param>
        /// <param name="userFolder"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool ValidateAndReplace(string defaultFolder, string userFolder, string filename)
        {
            // Returns true only when an existing user file failed validation and was replaced. It
            // returns false both when the user file was missing and was copied from the default,
            // and when the user file validated.
            string userFile = Path.Combine(userFolder, filename);
            string defaultFile = Path.Combine(defaultFolder, filename);

            if (!File.Exists(userFile))
            {
                // This copy does not overwrite, and a missing default file throws.
                File.Copy(defaultFile, userFile);
            }
            else if (!Validates(userFile))
            {
                // Before the user file is overwritten, it is backed up next to itself with a
                // timestamp: "settings.xml" becomes "settings.<yyyyMMddHHmmss>.xml". An existing
                // backup with that name is overwritten.
                File.Copy(userFile, Path.ChangeExtension(userFile, "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml"), true);
                File.Copy(defaultFile, userFile, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Kijken of xml een geschikt schema heeft en volgens dit schema valideert
        /// </summary>
        /// <param name="inputFile">het voor validatie te gebruiken .xml-document</param>
        /// <returns>true bij succesvolle validatie, anders false</returns>
        public bool Validates(string inputFile)
        {
            bool isValid = true;
            // The schema is found by the input's base name, so "settings.xml" is checked against
            // "settings.xsd" in SchemaFolder. A missing or broken schema throws from Schemas.Add,
            // outside the try.
            string xsdFile = Path.Combine(SchemaFolder, Path.GetFileNameWithoutExtension(inputFile) + ".xsd");

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // A null target namespace means the namespace is taken from the schema file itself.
            readerSettings.Schemas.Add(null, xsdFile);

            readerSettings.ValidationType = ValidationType.Schema;

            // A missing input file throws here, before the try, so it is not reported as a simple
            // false.
            XmlReader reader = XmlReader.Create(inputFile, readerSettings);

            XmlDocument xDoc = new XmlDocument();

            try
            {
                // No ValidationEventHandler is set, so a schema violation throws
                // XmlSchemaValidationException and malformed XML throws XmlException. Both give
                // false, and any other exception still propagates.
                xDoc.Load(reader);
            }
            catch (XmlException)
            {
                //bij een niet valide xml komt hier exception
                isValid = false;
            }
            catch (System.Xml.Schema.XmlSchemaValidationException)
            {
                //bij een niet valide xml komt hier exception
                isValid = false;
            }
            finally
            {
                // The reader is closed whatever the outcome, which releases the input file before
                // it is copied over in ValidateAndReplace.
                reader.Close();
            }

            return isValid;
        }

    }

    /// <summary>
    /// koppelt ontvangstnazicht-types aan hun versietypes
    /// </summary>
    public class VersionHelper
    {
        /// <summary>
        /// geeft de juiste typenaam terug op basis van type en versienr (enkel voor onstantie ontvangstnazicht)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="majorVersion"></param>
        /// <returns></returns>
        public static OntvangstnazichtVersieType MatchingOntvangstnazichtVersieType(OntvangstnazichtType type, decimal majorVersion)
        {
            // Only a major version equal to 3 selects the variants ending in 3; 3.0m also counts
            // because decimal equality ignores scale. Any other version selects the unversioned
            // variants. Any type other than the two named ones falls back to the
            // InitieleAanmaakTerrein variant.
            if (majorVersion == 3)
            {
                switch (type)
                {
                    case OntvangstnazichtType.BijhoudingExtract:
                        return OntvangstnazichtVersieType.BijhoudingExtract3;
                    case OntvangstnazichtType.BijhoudingTerreinCentraalLokaalDiscontinu:
                        return OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu3;
                    default:
                        return OntvangstnazichtVersieType.InitieleAanmaakTerrein3;
                }
            }
            switch (type)
            {
                case OntvangstnazichtType.BijhoudingExtract:
                    return OntvangstnazichtVersieType.BijhoudingExtract;
                case OntvangstnazichtType.BijhoudingTerreinCentraalLokaalDiscontinu:
                    return OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu;
                default:
                    return OntvangstnazichtVersieType.InitieleAanmaakTerrein;
            }
        }

        /// <summary>
        /// geeft het data-type terug behorend bij het versietype
        /// </summary>
        /// <param name="versionType"></param>
        /// <returns></returns>
        public static OntvangstnazichtType MatchingOntvangstnazichtType(OntvangstnazichtVersieType versionType)
        {
            // Both versions of each type map back to the same base type. Any unlisted value also
            // maps to InitieleAanmaakTerrein.
            switch (versionType)
            {
                case OntvangstnazichtVersieType.BijhoudingExtract:
                case OntvangstnazichtVersieType.BijhoudingExtract3:
                    return OntvangstnazichtType.BijhoudingExtract;
                case OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu:
                case OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu3:
                    return OntvangstnazichtType.BijhoudingTerreinCentraalLokaalDiscontinu;
                case OntvangstnazichtVersieType.InitieleAanmaakTerrein:
                case OntvangstnazichtVersieType.InitieleAanmaakTerrein3:
                    return OntvangstnazichtType.InitieleAanmaakTerrein;
                default:
                    return OntvangstnazichtType.InitieleAanmaakTerrein;
            }
        }

        /// <summary>
        /// kijkt of het versietype match met het type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="versionType"></param>
        /// <returns></returns>
        public static bool MatchesOntvangstnazichtType(OntvangstnazichtVersieType versionType, OntvangstnazichtType type)
        {
            // Maps the version type back to its base type and compares. For example,
            // BijhoudingExtract3 matches BijhoudingExtract, and InitieleAanmaakTerrein3 does not
            // match BijhoudingExtract.
            return type.Equals(MatchingOntvangstnazichtType(versionType));
        }

    }

    /// <summary>
    /// Holds a single string that is fixed when the attribute is applied and can be read through
    /// Value but not changed.
    /// </summary>
    public class StringValueAttribute : System.Attribute
    {
        private string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
