/*
 * Tests for the Utilities file helpers: number padding, zip and unzip, folder copies, dBase
 * reading and XML loading. Further tests cover XmlHelper schema checks, the VersionHelper mappings
 * and AccessHelper. Each test builds its inputs in a new temporary folder, often the small tree
 * from Tree or a dBase file from QualityFiles. It then flattens folders with Files or tables with
 * Rows into one string to compare.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JALVATIA.ControleServices;
using Xunit;

namespace Quality.Tests
{
    public class UtilitiesTests
    {
        /// <summary>src with a.txt, b.xml, sub/c.txt and sub/deep/d.txt, each holding its own name.</summary>
        static string Tree(string dir)
        {
            string src = Path.Combine(dir, "src");
            foreach (string f in new[] { "a.txt", "b.xml", "sub/c.txt", "sub/deep/d.txt" })
            {
                // Creates each file's folder first, so sub/deep exists before d.txt is written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(src, f)));
                // Each file holds its own relative name, so a Files entry "name=name" proves both
                // where the file landed and what it holds.
                File.WriteAllText(Path.Combine(src, f), f);
            }
            return src;
        }

        /// <summary>The files under dir as relative path=content, sorted.</summary>
        static string Files(string dir) => string.Join(" ", Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(dir.Length + 1) + "=" + File.ReadAllText(f)).OrderBy(s => s, StringComparer.Ordinal));

        /// <summary>
        /// Shorter numbers get leading zeros; 1234 is longer than either width and comes back
        /// whole, not cut.
        /// </summary>
        [Theory]
        [InlineData(7, "07", "007")]
        [InlineData(42, "42", "042")]
        [InlineData(1234, "1234", "1234")]
        public void NumbersArePaddedToTwoOrThreeDigits(int nr, string two, string three)
        {
            Assert.Equal(two, Utilities.toTwoDigits(nr));
            Assert.Equal(two, Utilities.toTwoDigits(nr.ToString()));
            Assert.Equal(three, Utilities.toThreeDigits(nr));
            // "0" + nr gives "07", "042" and "01234". The string overload pads "07" to "007" but
            // returns "01234" as "1234", so a leading zero beyond the width is dropped.
            Assert.Equal(three, Utilities.toThreeDigits("0" + nr));
        }

        [Fact]
        public void ZipPacksTheTopLevelFilesOfThePatternAndUnzipUnpacksThem()
        {
            string dir = QualityFiles.NewFolder(), src = Tree(dir), zip = Path.Combine(dir, "levering.zip"), uit = Path.Combine(dir, "uit");

            // With the pattern "*.*" only a.txt and b.xml end up in the archive; files in sub
            // folders are left out.
            Utilities.zip(zip, src + "\\*.*");
            Utilities.unzip(zip, uit);

            // Reads the entry names with System.IO.Compression, without going through unzip.
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "a.txt", "b.xml" }, archive.Entries.Select(e => e.FullName).OrderBy(s => s));
            Assert.Equal("a.txt=a.txt b.xml=b.xml", Files(uit));
            // A missing archive throws a plain Exception whose message starts with "Fout tijdens
            // openen van".
            Exception ex = Assert.Throws<Exception>(() => Utilities.unzip(zip + ".ontbreekt", uit));
            Assert.StartsWith("Fout tijdens openen van", ex.Message);
        }

        [Theory]
        [InlineData(false, "a.txt=a.txt b.xml=b.xml")]
        [InlineData(true, "a.txt=a.txt b.xml=b.xml sub/c.txt=sub/c.txt sub/deep/d.txt=sub/deep/d.txt")]
        public void CopyDataCopiesTopLevelFilesAndSubfoldersOnlyWhenRecursive(bool recursive, string expected)
        {
            string dir = QualityFiles.NewFolder(), src = Tree(dir), doel = Path.Combine(dir, "doel");
            Directory.CreateDirectory(doel);
            // doel already holds a.txt with "oud", and the expected "a.txt=a.txt" shows that
            // existing files are overwritten.
            File.WriteAllText(Path.Combine(doel, "a.txt"), "oud");

            Utilities.CopyData(src, doel, recursive);

            Assert.Equal(expected, Files(doel));
            // A missing source throws ArgumentException, yet the target "leeg" exists afterwards,
            // so the target folder is still created.
            Assert.Throws<ArgumentException>(() => Utilities.CopyData(Path.Combine(dir, "ontbreekt"), Path.Combine(dir, "leeg"), true));
            Assert.True(Directory.Exists(Path.Combine(dir, "leeg")));
        }

        [Fact]
        public void CopyCopiesTheWholeTreeIntoANewOrExistingFolder()
        {
            string dir = QualityFiles.NewFolder(), src = Tree(dir), doel = Path.Combine(dir, "doel");
            Directory.CreateDirectory(Path.Combine(doel, "sub"));
            File.WriteAllText(Path.Combine(doel, "sub", "c.txt"), "oud");
            // doel already has sub/c.txt and a file of its own. Afterwards c.txt is overwritten
            // and eigen.txt is kept, so Copy merges into the target instead of replacing it.
            File.WriteAllText(Path.Combine(doel, "eigen.txt"), "blijft");

            Utilities.Copy(src, doel);

            Assert.Equal("a.txt=a.txt b.xml=b.xml eigen.txt=blijft sub/c.txt=sub/c.txt sub/deep/d.txt=sub/deep/d.txt", Files(doel));
        }

        /// <summary>
        /// Two rows: one full, and "Wbn" with blank numeric fields to show how empty numbers are
        /// read.
        /// </summary>
        static string Dbf() => QualityFiles.Dbf(Path.Combine(QualityFiles.NewFolder(), "tabel.dbf"),
            new[] { "Gbg", "3", "12.50" }, new[] { "Wbn", "", "" });

        /// <summary>
        /// Column names with their .NET type names, then each row joined by commas. DBNull prints
        /// as "null", and the invariant culture prints 12.5 with a dot.
        /// </summary>
        static string Rows(DataTable t) => string.Join(" ", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType.Name)) + " | " +
            string.Join(" | ", t.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray.Select(v => v is DBNull ? "null" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))));

        [Fact]
        public void ReadDbfGivesEveryFieldAsText()
        {
            // Every column comes back as String. The stored "12.50" reads as "12.5", and blank
            // numbers give empty text, not null.
            Assert.Equal("NAAM:String AANTAL:String OPP:String | Gbg,3,12.5 | Wbn,,", Rows(Utilities.ReadDBF(Dbf())));
        }

        [Fact]
        public void ReadDbfV2GivesTypedFieldsAndNullForBlankNumbers()
        {
            // The field type decides the column type: N with 0 decimals becomes Int32 and N with
            // decimals becomes Double. A blank number becomes DBNull.
            Assert.Equal("NAAM:String AANTAL:Int32 OPP:Double | Gbg,3,12.5 | Wbn,null,null", Rows(Utilities.ReadDBFV2(Dbf())));
        }

        [Fact]
        public void String2XmlLoadsTextAsAnXmlDocument()
        {
            // The "ë" survives loading from a string that declares utf-8.
            Assert.Equal("Gebouw aan zijde ë", Utilities.String2Xml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Stats><A>Gebouw aan zijde ë</A></Stats>").SelectSingleNode("/Stats/A").InnerText);
        }

        /// <summary>
        /// The schema requires Map followed by an int Aantal, and validation fails on either rule.
        /// </summary>
        const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Instellingen\"><xs:complexType><xs:sequence>" +
            "<xs:element name=\"Map\" type=\"xs:string\"/><xs:element name=\"Aantal\" type=\"xs:int\"/></xs:sequence></xs:complexType></xs:element></xs:schema>";
        const string Goed = "<Instellingen><Map>c:\\data</Map><Aantal>3</Aantal></Instellingen>";
        const string Standaard = "<Instellingen><Map>standaard</Map><Aantal>1</Aantal></Instellingen>";

        /// <summary>
        /// XmlHelper gets the schemas folder; the test below shows that instellingen.xml is checked
        /// against instellingen.xsd, found by name.
        /// </summary>
        static XmlHelper Helper(string dir)
        {
            Directory.CreateDirectory(Path.Combine(dir, "schemas"));
            File.WriteAllText(Path.Combine(dir, "schemas", "instellingen.xsd"), Xsd);
            return new XmlHelper(Path.Combine(dir, "schemas"));
        }

        /// <summary>
        /// Cases: valid, Aantal not an int, and an unclosed root. Both bad cases return false
        /// instead of throwing.
        /// </summary>
        [Theory]
        [InlineData(Goed, true)]
        [InlineData("<Instellingen><Map>x</Map><Aantal>drie</Aantal></Instellingen>", false)]
        [InlineData("<Instellingen><Map>x</Map>", false)]
        public void ValidatesChecksAFileAgainstTheSchemaOfItsName(string xml, bool valid)
        {
            string dir = QualityFiles.NewFolder(), file = Path.Combine(dir, "instellingen.xml");
            File.WriteAllText(file, xml);

            Assert.Equal(valid, Helper(dir).Validates(file));
        }

        /// <summary>
        /// Cases: with no user file it is copied from the default and false is returned. A valid
        /// user file is kept. An invalid one, missing Map, is replaced by the default, true is
        /// returned, and one backup is made.
        /// </summary>
        [Theory]
        [InlineData(null, false, Standaard, 0)]
        [InlineData(Goed, false, Goed, 0)]
        [InlineData("<Instellingen><Aantal>3</Aantal></Instellingen>", true, Standaard, 1)]
        public void ValidateAndReplaceFallsBackOnTheDefaultFile(string user, bool replaced, string after, int backups)
        {
            string dir = QualityFiles.NewFolder(), standaard = Path.Combine(dir, "standaard"), gebruiker = Path.Combine(dir, "gebruiker");
            Directory.CreateDirectory(standaard);
            Directory.CreateDirectory(gebruiker);
            File.WriteAllText(Path.Combine(standaard, "instellingen.xml"), Standaard);
            if (user != null) File.WriteAllText(Path.Combine(gebruiker, "instellingen.xml"), user);

            Assert.Equal(replaced, Helper(dir).ValidateAndReplace(standaard, gebruiker, "instellingen.xml"));

            Assert.Equal(after, File.ReadAllText(Path.Combine(gebruiker, "instellingen.xml")));
            // Backups are named with 14 characters between the file name and ".xml".
            string[] kopie = Directory.GetFiles(gebruiker, "instellingen.??????????????.xml");
            Assert.Equal(backups, kopie.Length);
            // The backup holds the rejected user content as it was.
            if (backups > 0) Assert.Equal(user, File.ReadAllText(kopie[0]));
        }

        /// <summary>
        /// Major version 3.0 picks the version types ending in 3, while 2.0 and 3.1 pick the plain
        /// ones. Geen does not map back to itself, so matches is false.
        /// </summary>
        [Theory]
        [InlineData(OntvangstnazichtType.BijhoudingExtract, 3.0, OntvangstnazichtVersieType.BijhoudingExtract3, true)]
        [InlineData(OntvangstnazichtType.BijhoudingTerreinCentraalLokaalDiscontinu, 3.0, OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu3, true)]
        [InlineData(OntvangstnazichtType.Geen, 3.0, OntvangstnazichtVersieType.InitieleAanmaakTerrein3, false)]
        [InlineData(OntvangstnazichtType.BijhoudingExtract, 2.0, OntvangstnazichtVersieType.BijhoudingExtract, true)]
        [InlineData(OntvangstnazichtType.BijhoudingTerreinCentraalLokaalDiscontinu, 3.1, OntvangstnazichtVersieType.BijhoudingTerreinCentraalLokaalDiscontinu, true)]
        [InlineData(OntvangstnazichtType.Geen, 2.0, OntvangstnazichtVersieType.InitieleAanmaakTerrein, false)]
        public void VersionHelperMapsTypesToVersionTypesAndBack(OntvangstnazichtType type, double major, OntvangstnazichtVersieType versie, bool matches)
        {
            // The version travels as double because attribute arguments cannot be decimal.
            Assert.Equal(versie, VersionHelper.MatchingOntvangstnazichtVersieType(type, (decimal)major));
            Assert.Equal(matches, VersionHelper.MatchingOntvangstnazichtType(versie) == type);
            Assert.Equal(matches, VersionHelper.MatchesOntvangstnazichtType(versie, type));
        }

        [Fact]
        public void AccessHelperFindsNoDeveloperRoleForTheLocalUser()
        {
            // Expects false for the account running the tests.
            Assert.False(new AccessHelper().IsMiroDeveloper);
        }
    }
}
