// Stand-in for ArcGIS Desktop's geoprocessing framework (ESRI.ArcGIS.Geoprocessing and the GP types
// of ESRI.ArcGIS.Geodatabase): parameters hold their definition and value, layer and feature-class
// values hold a catalog path in Windows form, messages are kept for the host to print.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriGPParameterDirection { esriGPParameterDirectionInput = 0, esriGPParameterDirectionOutput = 1 }
    public enum esriGPParameterType { esriGPParameterTypeRequired = 0, esriGPParameterTypeOptional = 1, esriGPParameterTypeDerived = 2 }

    public interface IGPValue { string GetAsText(); void SetAsText(string text); }
    public interface IDataElement { string CatalogPath { get; set; } }
    public interface IGPDomain { }
    public interface IGPMessage { string Description { get; } bool IsError(); }
    public interface IGPMessages { void AddMessage(string message); void AddError(int errorCode, string message); }
    public interface IGPDataType { string Name { get; } IGPValue CreateValue(string text); IGPMessage ValidateValue(IGPValue value, IGPDomain domain); }
    public interface IGPEnvironmentManager { }
    public interface IEnumGPEnvironment { }
    public interface IGPName
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Category { get; set; }
        string Description { get; set; }
        IGPFunctionFactory Factory { get; set; }
    }
    public interface IEnumGPName { void Reset(); IGPName Next(); }

    public class GPMessageClass : IGPMessage
    {
        internal bool Error;
        public string Description { get; internal set; }
        public bool IsError() { return Error; }
    }

    /// <summary>The messages of a run, kept in order; as an IGPMessage it is an error when any is.</summary>
    public class GPMessagesClass : IGPMessages, IGPMessage
    {
        private readonly List<GPMessageClass> m_messages = new List<GPMessageClass>();
        public void AddMessage(string message) { m_messages.Add(new GPMessageClass { Description = message }); }
        public void AddError(int errorCode, string message) { m_messages.Add(new GPMessageClass { Description = message, Error = true }); }
        public bool IsError() { return m_messages.Exists(m => m.Error); }

        /// <summary>Every message, one a line, errors marked.</summary>
        public string Description
        {
            get { return string.Join(Environment.NewLine, m_messages.ConvertAll(m => (m.Error ? "ERROR: " : "") + m.Description)); }
        }
    }

    /// <summary>A feature-class value: the catalog path of the class.</summary>
    public class DEFeatureClassClass : IGPValue, IDataElement
    {
        private string m_path = "";
        /// <summary>Kept in Windows form, as the framework keeps it.</summary>
        public string CatalogPath { get { return m_path; } set { m_path = value.Replace('/', '\\'); } }
        public string GetAsText() { return CatalogPath; }
        public void SetAsText(string text) { CatalogPath = text; }
    }

    public class DEFeatureClassTypeClass : IGPDataType
    {
        public string Name { get { return "DEFeatureClass"; } }
        public IGPValue CreateValue(string text) { return new DEFeatureClassClass { CatalogPath = text }; }
        public IGPMessage ValidateValue(IGPValue value, IGPDomain domain) { return new GPMessageClass(); }
    }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    using ESRI.ArcGIS.Geodatabase;

    public interface IGPFunction
    {
        string Name { get; }
        IArray ParameterInfo { get; }
        IName FullName { get; }
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message);
    }
    public interface IGPFunction2 : IGPFunction { }
    public interface IGPFunctionFactory
    {
        IGPFunction GetFunction(string Name);
        IGPName GetFunctionName(string Name);
        IEnumGPName GetFunctionNames();
    }
    public interface IGPFunctionName { esriProductCode MinimumProduct { get; set; } }
    public interface IGPString { string Value { get; set; } }
    public interface IGPSchema { bool CloneDependency { get; set; } }
    public interface IGPFeatureSchema : IGPSchema { }
    public interface IGPParameter
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        IGPDataType DataType { get; set; }
        IGPValue Value { get; set; }
        esriGPParameterDirection Direction { get; set; }
        esriGPParameterType ParameterType { get; set; }
    }
    public interface IGPParameter3 : IGPParameter { }
    public interface IGPParameterEdit3 : IGPParameter3 { IGPSchema Schema { get; set; } void AddDependency(string name); }
    public interface IGPUtilities
    {
        IGPMessages InternalValidate(IArray parameters, IArray values, bool updateValues, bool validateDataType, IGPEnvironmentManager envMgr);
        IGPValue UnpackGPValue(object value);
        void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter);
        IFeatureClass OpenFeatureClassFromString(string catalogPath);
    }

    public class GPParameterClass : IGPParameterEdit3
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public IGPDataType DataType { get; set; }
        public IGPValue Value { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParameterType { get; set; }
        public IGPSchema Schema { get; set; }
        public readonly List<string> Dependencies = new List<string>();
        public void AddDependency(string name) { Dependencies.Add(name); }
    }

    public class GPFeatureSchemaClass : IGPFeatureSchema
    {
        public bool CloneDependency { get; set; }
    }

    public class GPStringClass : IGPString, IGPValue
    {
        public string Value { get; set; }
        public string GetAsText() { return Value; }
        public void SetAsText(string text) { Value = text; }
    }

    public class GPStringTypeClass : IGPDataType
    {
        public string Name { get { return "GPString"; } }
        public IGPValue CreateValue(string text) { return new GPStringClass { Value = text }; }
        public IGPMessage ValidateValue(IGPValue value, IGPDomain domain) { return new GPMessageClass(); }
    }

    /// <summary>A feature-layer value: the catalog path of the layer's class.</summary>
    public class GPFeatureLayerClass : DEFeatureClassClass { }

    public class GPFeatureLayerTypeClass : IGPDataType, IClone
    {
        public virtual UID ControlCLSID { get { return null; } }
        public virtual string DisplayName { get { return "Feature Layer"; } }
        public virtual IName FullName { get { return null; } }
        public virtual int HelpContext { get { return 0; } }
        public virtual string HelpFile { get { return ""; } }
        public virtual string MetadataFile { get { return ""; } }
        public virtual string Name { get { return "GPFeatureLayer"; } }

        public virtual IGPValue CreateValue(string text) { return new GPFeatureLayerClass { CatalogPath = text }; }

        public virtual IGPMessage ValidateDataType(IGPDataType Type)
        {
            if (Type is GPFeatureLayerTypeClass)
                return new GPMessageClass();
            return new GPMessageClass { Error = true, Description = "not a feature layer type: " + Type.Name };
        }

        /// <summary>An error when the value's class does not open.</summary>
        public virtual IGPMessage ValidateValue(IGPValue Value, IGPDomain Domain)
        {
            try
            {
                new GPUtilitiesClass().OpenFeatureClassFromString(Value.GetAsText());
                return new GPMessageClass();
            }
            catch (Exception ex)
            {
                return new GPMessageClass { Error = true, Description = ex.Message };
            }
        }

        public virtual void Assign(IClone src) { }
        public virtual IClone Clone() { return (IClone)Activator.CreateInstance(GetType()); }
        public virtual bool IsEqual(IClone other) { return other is GPFeatureLayerTypeClass; }
        public virtual bool IsIdentical(IClone other) { return ReferenceEquals(this, other); }
    }

    public class GPUtilitiesClass : IGPUtilities
    {
        /// <summary>An error for each required value that is empty and each input that does not open.</summary>
        public IGPMessages InternalValidate(IArray parameters, IArray values, bool updateValues, bool validateDataType, IGPEnvironmentManager envMgr)
        {
            GPMessagesClass messages = new GPMessagesClass();
            for (int i = 0; i < parameters.Count; i++)
            {
                IGPParameter definition = (IGPParameter)parameters.get_Element(i);
                IGPValue value = UnpackGPValue(values.get_Element(i));
                if (value == null || string.IsNullOrEmpty(value.GetAsText()))
                {
                    if (definition.ParameterType == esriGPParameterType.esriGPParameterTypeRequired)
                        messages.AddError(1, definition.DisplayName + ": a value is required");
                    continue;
                }
                if (definition.Direction != esriGPParameterDirection.esriGPParameterDirectionInput)
                    continue;
                IGPMessage result = definition.DataType.ValidateValue(value, null);
                if (result.IsError())
                    messages.AddError(1, definition.DisplayName + ": " + result.Description);
            }
            return messages;
        }

        public IGPValue UnpackGPValue(object value)
        {
            IGPParameter parameter = value as IGPParameter;
            return parameter != null ? parameter.Value : value as IGPValue;
        }

        /// <summary>Opens the layer's class; null when it does not open. A layer here has no query filter.</summary>
        public void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            // In ArcGIS, a layer that has a definition query or a selection decodes to a query
            // filter for it; in this stub the filter is always null.
            queryFilter = null;
            try { featureClass = OpenFeatureClassFromString(value.GetAsText()); }
            catch (Exception) { featureClass = null; }
        }

        /// <summary>Opens FOLDER\NAME through the shapefile or file-geodatabase workspace.</summary>
        public IFeatureClass OpenFeatureClassFromString(string catalogPath)
        {
            string path = catalogPath.Replace('\\', Path.DirectorySeparatorChar);
            // Only the catalog path's parent folder is opened as a workspace, so in this stub a
            // class inside a feature dataset, as in x.gdb\dataset\class, goes to the shapefile
            // factory and does not open; ArcGIS opens such paths.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            IWorkspaceFactory factory = folder.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase)
                ? new FileGDBWorkspaceFactoryClass() : new ShapefileWorkspaceFactoryClass();
            return ((IFeatureWorkspace)factory.OpenFromFile(folder, 0)).OpenFeatureClass(Path.GetFileName(path));
        }
    }

    public class GPFunctionNameClass : IGPName, IGPFunctionName, IName
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public IGPFunctionFactory Factory { get; set; }
        public esriProductCode MinimumProduct { get; set; }

        /// <summary>Asks the factory for the function of this name.</summary>
        public object Open() { return Factory.GetFunction(Name); }
    }

    public class EnumGPNameClass : ArrayClass, IEnumGPName
    {
        private int m_next;
        public void Reset() { m_next = 0; }
        public IGPName Next() { return m_next < Count ? (IGPName)get_Element(m_next++) : null; }
    }
}
