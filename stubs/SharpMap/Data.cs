// Stand-in for SharpMap.Data (SharpMap is not served): FeatureDataTable, a DataTable whose rows are
// all FeatureDataRows (also the rows DataTable.Select returns), FeatureDataRow, a DataRow with a
// geometry beside its attributes, and FeatureDataSet, a DataSet whose Tables hands out
// FeatureDataTables.
using System;
using System.Collections;
using System.Data;

namespace SharpMap.Data
{
    public class FeatureDataTable : DataTable, IEnumerable
    {
        public FeatureDataTable() { }

        public FeatureDataRow this[int index] => (FeatureDataRow)Rows[index];

        public int Count => Rows.Count;

        public new FeatureDataRow NewRow() => (FeatureDataRow)base.NewRow();

        public void AddRow(FeatureDataRow row) => Rows.Add(row);

        /// <summary>Copies the schema (columns, name, constraints), not the rows.</summary>
        public new FeatureDataTable Clone() => (FeatureDataTable)base.Clone();

        public IEnumerator GetEnumerator() => Rows.GetEnumerator();

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FeatureDataRow(builder);

        // DataTable sizes the arrays that Select returns by this type, so they are FeatureDataRow[].
        protected override Type GetRowType() => typeof(FeatureDataRow);
    }

    public class FeatureDataRow : DataRow
    {
        protected internal FeatureDataRow(DataRowBuilder builder) : base(builder) { }

        public Geometries.Geometry Geometry { get; set; }

        public new FeatureDataTable Table => (FeatureDataTable)base.Table;
    }

    public class FeatureDataSet : DataSet
    {
        public FeatureDataSet() { Tables = new FeatureTableCollection(base.Tables); }

        public new FeatureTableCollection Tables { get; }
    }

    /// <summary>The tables of a FeatureDataSet, by position or by name.</summary>
    public class FeatureTableCollection
    {
        private readonly DataTableCollection _tables;

        internal FeatureTableCollection(DataTableCollection tables) { _tables = tables; }

        public FeatureDataTable this[int index] => (FeatureDataTable)_tables[index];

        public FeatureDataTable this[string name] => (FeatureDataTable)_tables[name];

        public void Add(FeatureDataTable table) => _tables.Add(table);

        public void Remove(FeatureDataTable table) => _tables.Remove(table);
    }
}
