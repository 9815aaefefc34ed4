// Stand-in for the NTS 1.x dBase classes (GisSharpBlog.NetTopologySuite.IO, not served): the header,
// field descriptor and reader members that FDTFunctions, GeometryFunctions and Utilities.ReadDBF/ReadDBFV2
// call, handing the file work on to NetTopologySuite.IO.Esri.Shapefile's dBase reader and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace NetTopologySuite.IO
{
    /// <summary>One dBase column: name, type letter (C, N, F, D, L), width and decimal count.</summary>
    public class DbaseFieldDescriptor
    {
        internal DbaseFieldDescriptor(string name, char dbaseType, int length, int decimalCount)
        {
            Name = name;
            DbaseType = char.ToUpperInvariant(dbaseType);
            Length = length;
            DecimalCount = decimalCount;
        }

        public string Name { get; }
        public char DbaseType { get; }
        public int Length { get; }
        public int DecimalCount { get; }

        /// <summary>The .NET type of the column's values: N and F without decimals and under 10 wide are int.</summary>
        public Type Type
        {
            get
            {
                switch (DbaseType)
                {
                    case 'N':
                    case 'F': return DecimalCount == 0 && Length < 10 ? typeof(int) : typeof(double);
                    case 'D': return typeof(DateTime);
                    case 'L': return typeof(bool);
                    default: return typeof(string);
                }
            }
        }

        internal DbfField ToDbfField()
        {
            // dBase names hold at most 10 characters; the attribute is still looked up by the full name.
            string name = Name.Length > 10 ? Name.Substring(0, 10) : Name;
            switch (DbaseType)
            {
                case 'N': return new DbfNumericDoubleField(name, Length, DecimalCount);
                case 'F': return new DbfFloatField(name, Length, DecimalCount);
                case 'D': return new List<DbfField>().AddDateField(name);
                case 'L': return new List<DbfField>().AddLogicalField(name);
                default: return new DbfCharacterField(name, Length);
            }
        }

        /// <summary>The value to write: null, DBNull and blank text leave the field empty.</summary>
        internal object ToDbfValue(object value)
        {
            if (value == null || value is DBNull || value is string s && DbaseType != 'C' && s.Trim().Length == 0)
                return null;
            switch (DbaseType)
            {
                case 'N':
                case 'F': return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case 'D': return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case 'L': return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>The value read, as Type; an empty field is "" for text and DBNull otherwise.</summary>
        internal object FromDbfValue(object value)
        {
            if (value == null) return Type == typeof(string) ? (object)"" : DBNull.Value;
            return Convert.ChangeType(value, Type, CultureInfo.InvariantCulture);
        }
    }

    public class DbaseFileHeader
    {
        private readonly List<DbaseFieldDescriptor> fields = new List<DbaseFieldDescriptor>();

        public DbaseFieldDescriptor[] Fields => fields.ToArray();

        public void AddColumn(string fieldName, char fieldType, int fieldLength, int decimalCount)
        {
            fields.Add(new DbaseFieldDescriptor(fieldName, fieldType, fieldLength, decimalCount));
        }
    }

    /// <summary>Reads a .dbf file: the header, and its records as ArrayLists in field order.</summary>
    public class DbaseFileReader : IEnumerable
    {
        private readonly string path;
        private readonly DbaseFileHeader header = new DbaseFileHeader();

        public DbaseFileReader(string fileName)
        {
            path = fileName;
            using (var dbf = new DbfReader(fileName))
                foreach (var f in dbf.Fields)
                    header.AddColumn(f.Name, (char)f.FieldType, f.Length, f.NumericScale);
        }

        public DbaseFileHeader GetHeader() => header;

        /// <summary>Reads all records not marked deleted; the file is closed before enumeration starts.</summary>
        public IEnumerator GetEnumerator()
        {
            var columns = header.Fields;
            var rows = new List<ArrayList>();
            using (var dbf = new DbfReader(path))
                while (dbf.Read(out bool deleted))
                    if (!deleted)
                        rows.Add(new ArrayList(columns.Select((c, i) => c.FromDbfValue(dbf.Fields[i].Value)).ToList()));
            return rows.GetEnumerator();
        }
    }
}
