// Stand-in for ArcGIS Desktop's shapefile and file-geodatabase workspaces (ESRI.ArcGIS.DataSourcesFile,
// ESRI.ArcGIS.DataSourcesGDB). Shapefiles are read and written by NetTopologySuite.IO.Esri.Shapefile.
// No package writes a file geodatabase: its plain stand-in is a folder named *.gdb of shapefiles.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            string path = ShapefileWorkspace.LocalPath(fileName);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("no workspace at " + path);
            return new ShapefileWorkspace(path);
        }
    }

    /// <summary>A folder of shapefiles.</summary>
    public class ShapefileWorkspace : IWorkspace, IFeatureWorkspace
    {
        private static readonly string[] s_extensions = { ".shp", ".shx", ".dbf", ".prj", ".cpg" };

        internal ShapefileWorkspace(string path) { PathName = path; }

        public string PathName { get; private set; }

        /// <summary>Paths reach the workspace in Windows form.</summary>
        internal static string LocalPath(string path) { return path.Replace('\\', Path.DirectorySeparatorChar); }

        private static string ClassName(string name)
        {
            return name.EndsWith(".shp", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }

        private string FilePath(string className, string extension) { return Path.Combine(PathName, className + extension); }

        public IFeatureClass OpenFeatureClass(string name)
        {
            string className = ClassName(name);
            string shp = FilePath(className, ".shp");
            if (!File.Exists(shp))
                throw new FileNotFoundException("no feature class " + className + " in " + PathName, shp);
            using (ShapefileReader reader = Shapefile.OpenRead(shp))
            {
                string type = reader.ShapeType.ToString();
                FieldsClass fields = new FieldsClass();
                fields.AddField(new FieldClass { Name = "FID", Type = esriFieldType.esriFieldTypeOID });
                fields.AddField(new FieldClass
                {
                    Name = "Shape",
                    Type = esriFieldType.esriFieldTypeGeometry,
                    SpatialReference = SpatialReference.FromPrj(reader.Projection),
                    GeometryType = type.StartsWith("Polygon") ? esriGeometryType.esriGeometryPolygon
                        : type.StartsWith("PolyLine") ? esriGeometryType.esriGeometryPolyline
                        : type.StartsWith("Point") ? esriGeometryType.esriGeometryPoint : esriGeometryType.esriGeometryNull
                });
                foreach (DbfField f in reader.Fields)
                    fields.AddField(new FieldClass
                    {
                        Name = f.Name,
                        Length = f.Length,
                        Type = f.FieldType == DbfType.Character ? esriFieldType.esriFieldTypeString
                            : f.NumericScale == 0 ? esriFieldType.esriFieldTypeInteger : esriFieldType.esriFieldTypeDouble
                    });
                FeatureClass fc = new FeatureClass(this, className, fields);
                while (reader.Read())
                {
                    List<object> values = new List<object> { DBNull.Value, GeometryBase.Wrap(reader.Geometry, fc.SpatialReference) };
                    foreach (DbfField f in reader.Fields)
                        values.Add(f.Value ?? DBNull.Value);
                    fc.AddRow(values.ToArray());
                }
                return fc;
            }
        }

        /// <summary>An empty class, written when its insert cursor is flushed.</summary>
        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            // No files are created here and the clsid, feature type, shape field name and keyword
            // are ignored; ArcObjects creates the dataset on disk at once.
            return new FeatureClass(this, ClassName(name), fields);
        }

        internal void Delete(string className)
        {
            foreach (string extension in s_extensions)
                File.Delete(FilePath(className, extension));
        }

        internal void Write(FeatureClass fc)
        {
            List<DbfField> dbfFields = new List<DbfField>();
            List<int> columns = new List<int>();
            for (int i = 0; i < fc.Fields.FieldCount; i++)
            {
                FieldClass f = (FieldClass)fc.Fields.get_Field(i);
                if (f.Type == esriFieldType.esriFieldTypeString)
                    dbfFields.Add(new DbfCharacterField(f.Name, f.Length));
                else if (f.Type == esriFieldType.esriFieldTypeInteger)
                    dbfFields.Add(new DbfNumericInt32Field(f.Name));
                else if (f.Type == esriFieldType.esriFieldTypeDouble)
                    dbfFields.Add(new DbfNumericDoubleField(f.Name));
                else
                    continue;
                columns.Add(i);
            }
            ShapeType shapeType = fc.ShapeType == esriGeometryType.esriGeometryPoint ? ShapeType.Point
                : fc.ShapeType == esriGeometryType.esriGeometryPolyline ? ShapeType.PolyLine : ShapeType.Polygon;
            SpatialReference sr = fc.SpatialReference as SpatialReference;
            ShapefileWriterOptions options = new ShapefileWriterOptions(shapeType, dbfFields.ToArray()) { Projection = sr == null ? null : sr.Wkt };
            using (ShapefileWriter writer = Shapefile.OpenWrite(FilePath(fc.Name, ".shp"), options))
                foreach (DataRow row in fc.Table.Rows)
                {
                    writer.Geometry = ((GeometryBase)row[fc.ShapeFieldIndex]).Geo;
                    for (int j = 0; j < columns.Count; j++)
                        writer.Fields[j].Value = row[columns[j]] is DBNull ? null : row[columns[j]];
                    writer.Write();
                }
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>Plain stand-in: a file geodatabase is a folder named *.gdb holding shapefiles.</summary>
    public class FileGDBWorkspaceFactoryClass : ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass { }
}
