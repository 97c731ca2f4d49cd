/*
 * Registers a geoprocessing function factory that offers one tool, SmoothOutlines, to ArcGIS. COM
 * registration adds the class to the GP function factory category, and ArcGIS then asks it for
 * tool names and tool instances by name. GetFunctionName and GetFunctionNames both build the
 * tool's name object through CreateGPFunctionNames, while GetFunction creates a new
 * SmoothFunction. LayerDataType is a feature layer data type whose members each defer to the base
 * class.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using System;
using System.Runtime.InteropServices;

namespace TALTATIA.Smoothing
{
    [ComVisible(true)]
    [GuidAttribute("91E798C4-7B05-4fb1-97A1-0E23D5E96C0B")]
    public class SmoothFunctionFactory : IGPFunctionFactory
    {
        /// <summary>
        /// Adding the class to the GP function factories category is what lets ArcGIS find the
        /// factory and list its tools.
        /// </summary>
        [ComRegisterFunction]
        static void Reg(string regKey) { GPFunctionFactories.Register(regKey); }
        [ComUnregisterFunction]
        static void Unreg(string regKey) { GPFunctionFactories.Unregister(regKey); }

        #region IGPFunctionFactory Members

        public string Name
        {
            get { return "SmoothingTools"; }
        }

        public string Alias
        {
            get { return "smoothtools"; }
        }

        public UID CLSID
        {
            get
            {
                // The B format wraps the GUID in braces, for example
                // {91e798c4-7b05-4fb1-97a1-0e23d5e96c0b}.
                UID id = new UIDClass();
                id.Value = GetType().GUID.ToString("B");
                return id;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so only SmoothOutlines returns a tool; any other
        /// name returns null.
        /// </summary>
        public IGPFunction GetFunction(string Name)
        {
            switch (Name)
            {
                case "SmoothOutlines":
                    return new SmoothFunction();
            }
            return null;
        }

        /// <summary>
        /// Uses the same exact match as GetFunction, so both must change together if the tool name
        /// changes.
        /// </summary>
        public IGPName GetFunctionName(string Name)
        {
            switch (Name)
            {
                case "SmoothOutlines":
                    return (IGPName)CreateGPFunctionNames(0);
            }
            return null;
        }

        /// <summary>
        /// This method is used to create and initialize a Function Name object.
        /// </summary>
        private IGPFunctionName CreateGPFunctionNames(long index)
        {
            IGPFunctionName functionName = new GPFunctionNameClass();
            // The tool is marked as needing at least an Engine license.
            functionName.MinimumProduct = esriProductCode.esriProductCodeEngine;
            // Only index 0 is filled in; any other index returns a name with nothing set except
            // MinimumProduct.
            switch (index)
            {
                case 0:
                    IGPName pGPNameA = (IGPName)functionName;
                    pGPNameA.Category = "Smoothing Tools";
                    pGPNameA.DisplayName = "Smoother";
                    pGPNameA.Description = "This tool create a new featureclass by smoothing a buffer polygon featureclass. It creates trapezoids between neighboring wells, then unions those trapezoids with the buffer polygon.";
                    // The name must match SmoothFunction's tool name so that ArcGIS can resolve it
                    // through GetFunction.
                    pGPNameA.Name = "SmoothOutlines";
                    // Links the name back to this factory, which ArcGIS uses when it opens the
                    // tool from that name.
                    pGPNameA.Factory = this;
                    break;
            }
            return functionName;
        }

        public IEnumGPName GetFunctionNames()
        {
            // EnumGPNameClass is filled through its IArray interface and then returned as the
            // enumeration, holding one name.
            IArray array = new EnumGPNameClass();
            array.Add(CreateGPFunctionNames(0));
            return (IEnumGPName)array;
        }
        public IEnumGPEnvironment GetFunctionEnvironments()
        {
            // Null means the factory declares no environment settings of its own.
            return null;
        }
        #endregion

    }

    /// <summary>
    /// Every override below calls the matching member of GPFeatureLayerTypeClass, so this type
    /// keeps the base feature layer behavior for validation, cloning and display.
    /// </summary>
    public class LayerDataType : GPFeatureLayerTypeClass
    {
        #region IGPDataType Members

        public override UID ControlCLSID
        {
            get
            {
                return base.ControlCLSID;
            }
        }

        public override ESRI.ArcGIS.Geodatabase.IGPValue CreateValue(string text)
        {
            return base.CreateValue(text);
        }

        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
        }

        public override ESRI.ArcGIS.esriSystem.IName FullName
        {
            get
            {
                return base.FullName;
            }
        }

        public override int HelpContext
        {
            get
            {
                return base.HelpContext;
            }
        }

        public override string HelpFile
        {
            get
            {
                return base.HelpFile;
            }
        }

        public override string MetadataFile
        {
            get
            {
                return base.MetadataFile;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
        }

        public override ESRI.ArcGIS.Geodatabase.IGPMessage ValidateDataType(ESRI.ArcGIS.Geodatabase.IGPDataType Type)
        {
            return base.ValidateDataType(Type);
        }

        public override ESRI.ArcGIS.Geodatabase.IGPMessage ValidateValue(ESRI.ArcGIS.Geodatabase.IGPValue Value, ESRI.ArcGIS.Geodatabase.IGPDomain Domain)
        {
            return base.ValidateValue(Value, Domain);
        }

        #endregion

        #region IClone Members

        public override void Assign(ESRI.ArcGIS.esriSystem.IClone src)
        {
            base.Assign(src);
        }

        public override ESRI.ArcGIS.esriSystem.IClone Clone()
        {
            return base.Clone();
        }

        public override bool IsEqual(ESRI.ArcGIS.esriSystem.IClone other)
        {
            return base.IsEqual(other);
        }

        public override bool IsIdentical(ESRI.ArcGIS.esriSystem.IClone other)
        {
            return base.IsIdentical(other);
        }

        #endregion
    }
}
