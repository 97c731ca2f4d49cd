// Stand-in for ArcGIS Desktop's geodatabase library (ESRI.ArcGIS.Geodatabase): a feature class keeps
// its rows in a System.Data.DataTable, and its where clauses run through DataTable.Select. The
// geoprocessing value, message and data-type interfaces that live in this namespace are here too.
using System;
using System.Collections.Generic;
using System.Data;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeInteger = 1, esriFieldTypeDouble = 3, esriFieldTypeString = 4,
        esriFieldTypeOID = 6, esriFieldTypeGeometry = 7
    }
    public enum esriFeatureType { esriFTSimple = 1 }

    public interface IField { string Name { get; set; } esriFieldType Type { get; set; } }
    public interface IFieldEdit : IField { }
    public interface IFields { int FieldCount { get; } IField get_Field(int index); int FindField(string name); }
    public interface IFieldsEdit : IFields { void AddField(IField field); }

    public interface IWorkspace { }
    public interface IDataset { string Name { get; } void Delete(); }
    public interface IGeoDataset { ISpatialReference SpatialReference { get; } }
    public interface IObjectClass { string AliasName { get; } IFields Fields { get; } int FindField(string name); }
    public interface IFeatureClass : IObjectClass
    {
        esriGeometryType ShapeType { get; }
        string ShapeFieldName { get; }
        int FeatureCount(IQueryFilter queryFilter);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        IFeatureCursor Insert(bool useBuffering);
        IFeatureBuffer CreateFeatureBuffer();
    }
    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
    }
    public interface IWorkspaceFactory { IWorkspace OpenFromFile(string fileName, int hWnd); }

    public interface IFeatureBuffer
    {
        IGeometry Shape { get; set; }
        IFields Fields { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
    }
    public interface IFeature : IFeatureBuffer { int OID { get; } IGeometry ShapeCopy { get; } IObjectClass Class { get; } }
    public interface IFeatureCursor
    {
        IFeature NextFeature();
        object InsertFeature(IFeatureBuffer buffer);
        void Flush();
        int FindField(string name);
    }
    public interface IQueryFilter { string WhereClause { get; set; } }
    public interface IEnumIDs { void Reset(); int Next(); }
    public interface ISelectionSet { int Count { get; } IEnumIDs IDs { get; } void Add(int oid); }

    public class QueryFilterClass : IQueryFilter
    {
        public string WhereClause { get; set; }
    }

    public class QueryFilter : QueryFilterClass { }

    public class FieldClass : IFieldEdit
    {
        public string Name { get; set; }
        public esriFieldType Type { get; set; }
        /// <summary>A text field's width in the .dbf.</summary>
        internal int Length = 50;
        /// <summary>A shape field's geometry type and spatial reference.</summary>
        internal esriGeometryType GeometryType;
        internal ISpatialReference SpatialReference;
    }

    public class FieldsClass : IFieldsEdit, IClone
    {
        private readonly List<IField> m_fields = new List<IField>();
        public int FieldCount { get { return m_fields.Count; } }
        public IField get_Field(int index) { return m_fields[index]; }
        public void AddField(IField field) { m_fields.Add(field); }
        public int FindField(string name) { return m_fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }

        public IClone Clone()
        {
            FieldsClass copy = new FieldsClass();
            copy.m_fields.AddRange(m_fields);
            return copy;
        }
    }

    public class SelectionSetClass : ISelectionSet, IEnumIDs
    {
        private readonly List<int> m_oids = new List<int>();
        private int m_next;
        public int Count { get { return m_oids.Count; } }
        public IEnumIDs IDs { get { return this; } }
        public void Add(int oid) { m_oids.Add(oid); }
        public void Reset() { m_next = 0; }
        public int Next() { return m_next < m_oids.Count ? m_oids[m_next++] : -1; }
    }

    /// <summary>A feature class whose rows are held in a DataTable, one column a field.</summary>
    public class FeatureClass : IFeatureClass, IDataset, IGeoDataset
    {
        internal readonly DataTable Table = new DataTable();
        private readonly ShapefileWorkspace m_workspace;
        private readonly int m_oidField;
        private readonly int m_shapeField;

        internal FeatureClass(ShapefileWorkspace workspace, string name, IFields fields)
        {
            m_workspace = workspace;
            Name = name;
            Fields = fields;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField f = fields.get_Field(i);
                if (f.Type == esriFieldType.esriFieldTypeOID)
                    m_oidField = i;
                if (f.Type == esriFieldType.esriFieldTypeGeometry)
                    m_shapeField = i;
                Table.Columns.Add(f.Name, ColumnType(f.Type));
            }
        }

        private static Type ColumnType(esriFieldType type)
        {
            switch (type)
            {
                case esriFieldType.esriFieldTypeOID:
                case esriFieldType.esriFieldTypeInteger: return typeof(int);
                case esriFieldType.esriFieldTypeDouble: return typeof(double);
                case esriFieldType.esriFieldTypeString: return typeof(string);
                default: return typeof(object);
            }
        }

        public string Name { get; private set; }
        public string AliasName { get { return Name; } }
        public IFields Fields { get; private set; }
        private FieldClass ShapeField { get { return (FieldClass)Fields.get_Field(m_shapeField); } }
        public ISpatialReference SpatialReference { get { return ShapeField.SpatialReference; } }
        public esriGeometryType ShapeType { get { return ShapeField.GeometryType; } }
        public string ShapeFieldName { get { return ShapeField.Name; } }
        internal int ShapeFieldIndex { get { return m_shapeField; } }
        public int FindField(string name) { return Fields.FindField(name); }
        public void Delete() { m_workspace.Delete(Name); }

        private DataRow[] Select(IQueryFilter filter)
        {
            // The where clause goes to DataTable.Select, so it must follow DataColumn expression
            // syntax rather than the workspace's SQL, and a clause it cannot parse throws there;
            // rows come back ordered by OID.
            return Table.Select(filter == null ? null : filter.WhereClause, Table.Columns[m_oidField].ColumnName);
        }

        public int FeatureCount(IQueryFilter queryFilter) { return Select(queryFilter).Length; }
        public IFeatureCursor Search(IQueryFilter filter, bool recycling) { return new FeatureCursor(this, Select(filter)); }
        /// <summary>
        /// The buffering flag is ignored: each InsertFeature adds its row to the table at once, and
        /// nothing reaches disk until Flush.
        /// </summary>
        public IFeatureCursor Insert(bool useBuffering) { return new FeatureCursor(this, new DataRow[0]); }
        public IFeatureBuffer CreateFeatureBuffer() { return new Feature(this, Table.NewRow()); }

        /// <summary>Adds a row with the next OID; a DBNull value stands for a null.</summary>
        internal int AddRow(object[] values)
        {
            DataRow row = Table.NewRow();
            row.ItemArray = values;
            row[m_oidField] = Table.Rows.Count;
            Table.Rows.Add(row);
            return Table.Rows.Count - 1;
        }

        private class FeatureCursor : IFeatureCursor
        {
            private readonly FeatureClass m_class;
            private readonly DataRow[] m_rows;
            private int m_next;

            public FeatureCursor(FeatureClass fc, DataRow[] rows) { m_class = fc; m_rows = rows; }
            public IFeature NextFeature() { return m_next < m_rows.Length ? new Feature(m_class, m_rows[m_next++]) : null; }
            public int FindField(string name) { return m_class.FindField(name); }
            public object InsertFeature(IFeatureBuffer buffer) { return m_class.AddRow(((Feature)buffer).Row.ItemArray); }
            /// <summary>
            /// Flush rewrites the whole shapefile from the table, not only the rows inserted since
            /// the last flush; releasing the cursor without flushing writes nothing, where
            /// ArcObjects also writes a buffered cursor's features when it is released.
            /// </summary>
            public void Flush() { m_class.m_workspace.Write(m_class); }
        }

        private class Feature : IFeature
        {
            private readonly FeatureClass m_class;
            internal readonly DataRow Row;

            public Feature(FeatureClass fc, DataRow row) { m_class = fc; Row = row; }
            public int OID { get { return (int)Row[m_class.m_oidField]; } }
            public IFields Fields { get { return m_class.Fields; } }
            public IObjectClass Class { get { return m_class; } }
            public object get_Value(int index) { return Row[index]; }
            /// <summary>
            /// A feature from Search wraps the class's own row, so set_Value changes the class at
            /// once, without any Store step.
            /// </summary>
            public void set_Value(int index, object value) { Row[index] = value ?? DBNull.Value; }

            public IGeometry Shape
            {
                get { return Row[m_class.ShapeFieldIndex] as IGeometry; }
                set { Row[m_class.ShapeFieldIndex] = (object)value ?? DBNull.Value; }
            }

            public IGeometry ShapeCopy { get { return Shape == null ? null : (IGeometry)((IClone)Shape).Clone(); } }
        }
    }
}
