/*
 * Exposes outline smoothing as a geoprocessing tool so that it can run from ArcToolbox as well as
 * from the toolbar command. ParameterInfo declares three named parameters: the well layer, the
 * buffer layer, and an output feature class whose schema follows the buffer layer. Validate caches
 * these definitions and lets GPUtilities check the user's values against them. Execute finds each
 * value by name, decodes the layers into feature classes (and, for the buffer layer, a query
 * filter), and calls Util.Smooth with a Messenger that wraps the tool's messages and cancel
 * tracker. The tool name must match the one SmoothFunctionFactory uses, because FullName is looked
 * up through that factory.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geometry;
using System;
using System.Text;
using System.IO;
using ESRI.ArcGIS.Carto;

namespace TALTATIA.Smoothing
{
    public class SmoothFunction : IGPFunction2
    {
        /// <summary>
        /// Null until the first Validate call, which fills it from ParameterInfo; later calls reuse
        /// the same definitions.
        /// </summary>
        private IArray m_Parameters;
        /// <summary>
        /// A single GPUtilities instance serves validation, parameter unpacking and feature layer
        /// decoding.
        /// </summary>
        private IGPUtilities m_GPUtilities;
        /// <summary>
        /// Must equal the name that SmoothFunctionFactory switches on, SmoothOutlines; any other
        /// value makes FullName and GetFunction return null.
        /// </summary>
        private string m_ToolName = "SmoothOutlines";
        private string m_metadatafile = "SmoothOutlines_smooth.xml";

        public SmoothFunction()
        {
            this.m_GPUtilities = new ESRI.ArcGIS.Geoprocessing.GPUtilitiesClass();
        }

        #region IGPFunction Members
        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get { return "Smooth Outlines"; }
        }

        /// <summary>
        /// Builds new parameter objects on every read, in the order well layer, buffer layer,
        /// output; Execute looks values up by their Name strings, not by position.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IGPParameterEdit3 inputFeatures = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                inputFeatures.DisplayName = "Well Featurelayer";
                inputFeatures.Name = "well_featurelayer";
                inputFeatures.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
                inputFeatures.Value = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerClass();
                inputFeatures.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFeatures.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                IGPParameterEdit3 bufferFeatures = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                bufferFeatures.DisplayName = "Well Buffer Featurelayer";
                bufferFeatures.Name = "wellbuff_featurelayer";
                bufferFeatures.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
                bufferFeatures.Value = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerClass();
                bufferFeatures.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                bufferFeatures.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                IGPParameterEdit3 outputFeature = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                outputFeature.DisplayName = "Output FeatureClass";
                outputFeature.Name = "out_featureclass";
                // The output is a data element feature class, so the user picks a path for a new
                // dataset rather than a layer that already exists.
                outputFeature.DataType = new DEFeatureClassTypeClass();
                outputFeature.Value = new DEFeatureClassClass();
                outputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                // The output schema copies its dependency's schema, so the output takes its
                // structure from the buffer layer, whose fields Util.CreateFC copies.
                outputFeature.Schema = MakeSchema(true);
                outputFeature.AddDependency("wellbuff_featurelayer");


                IArray parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();
                parameters.Add(inputFeatures);
                parameters.Add(bufferFeatures);
                parameters.Add(outputFeature);
                return parameters;

            }
        }
        /// <summary>
        /// Builds a different three-parameter set: an input feature layer, a field name string
        /// defaulting to Area, and a derived output whose schema clones the input_features
        /// dependency.
        /// </summary>
        private IArray GetOriginalParms() {
            IArray parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();

            // First parameter - Feature layer to load point
            IGPParameterEdit3 inputFeatures = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            inputFeatures.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
            inputFeatures.Value = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerClass();
            inputFeatures.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
            inputFeatures.DisplayName = "Input Features";
            inputFeatures.Name = "input_features";
            inputFeatures.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
            parameters.Add(inputFeatures);

            // Second parameter - Area field name
            IGPParameterEdit3 areaField = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            areaField.DataType = new ESRI.ArcGIS.Geoprocessing.GPStringTypeClass();
            ESRI.ArcGIS.Geoprocessing.IGPString val = new GPStringClass();
            val.Value = "Area";
            areaField.Value = (IGPValue)val;
            areaField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
            areaField.DisplayName = "Area Field Name";
            areaField.Name = "field_name";
            areaField.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
            parameters.Add(areaField);

            // Third parameter - Output feature class
            IGPParameterEdit3 outputFeature = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            IGPFeatureSchema schema = new GPFeatureSchemaClass();

            IGPSchema pschema = (IGPSchema)schema;

            pschema.CloneDependency = true;

            outputFeature.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
            outputFeature.Value = new DEFeatureClassClass();
            outputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
            outputFeature.DisplayName = "Output FeatureClass";
            outputFeature.Name = "out_featureclass";
            outputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
            outputFeature.Schema = schema as IGPSchema;
            outputFeature.AddDependency("input_features");
            parameters.Add(outputFeature);
            return parameters;
        }

        /// <summary>
        /// Wraps a plain string in a GPString and returns it as a geoprocessing value.
        /// </summary>
        private IGPValue MakeStringVal(string val)
        {
            ESRI.ArcGIS.Geoprocessing.IGPString sval = new GPStringClass();
            sval.Value = val;
            return (IGPValue)sval;
        }

        /// <summary>
        /// Returns a feature schema whose CloneDependency flag decides whether the output copies
        /// the schema of the parameter it depends on.
        /// </summary>
        private IGPSchema MakeSchema(bool cloneDependency)
        {
            IGPFeatureSchema schema = new GPFeatureSchemaClass();

            IGPSchema pschema = (IGPSchema)schema;
            pschema.CloneDependency = cloneDependency;
            return pschema;
        }

        /// <summary>
        /// Every parameter made here is typed as a feature layer and starts with an empty layer
        /// value; only direction, names and required or derived type vary.
        /// </summary>
        private IGPParameter3 MakeParm(string name, esriGPParameterDirection direction, string dispName, esriGPParameterType parmType)
        {
            IGPParameterEdit3 p = new GPParameterClass();
            p.DataType = new GPFeatureLayerTypeClass();
            p.Value = new GPFeatureLayerClass();
            p.Direction = direction;
            p.DisplayName = dispName;
            p.Name = name;
            p.ParameterType = parmType;
            return (IGPParameter3)p;
        }


        /// <summary>
        /// The order matters: parameters are updated first, then validated internally, then
        /// UpdateMessages receives the messages from that validation.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues,IGPEnvironmentManager envMgr)
        {
            if (this.m_Parameters == null)
                this.m_Parameters = ParameterInfo;

            if (updateValues)
            {
                UpdateParameters(paramvalues,envMgr);
            }
            // GPUtilities compares the supplied values with the cached definitions and returns the
            // messages that ArcGIS shows in the tool dialog.
            IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true,envMgr);

            UpdateMessages(paramvalues, envMgr, validateMsgs);

            return validateMsgs;
        }

        public void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr)
        {
        }

        public void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages Messages)
        {
            IGPMessage gpmessage = (IGPMessage)Messages;
            // Returns early when the messages already report an error.
            if (gpmessage.IsError()) return;
        }

        /// <summary>
        /// Matching trims spaces and ignores case, so " Out_FeatureClass " finds out_featureclass.
        /// While it scans, it records every entry for the error text.
        /// </summary>
        private IGPParameter GetParm(IArray parms, string name)
        {

            StringBuilder parmnames = null;
            for (int i = 0; i < parms.Count; i++)
            {
                IGPParameter p = parms.get_Element(i) as IGPParameter;
                if (parmnames == null)
                    parmnames = new StringBuilder();
                else
                    parmnames.Append(",");

                if (p == null)
                    parmnames.Append(i.ToString() + ": null");
                else
                    parmnames.Append(i.ToString() + ": " + p.Name);

                if (p == null)
                    continue;

                if (p.Name.Trim().ToUpper() == name.Trim().ToUpper())
                    return p;

            }
            // Lists every entry it saw, such as 0: well_featurelayer,1: null,2: out_featureclass,
            // so a wrong name can be compared with what was actually passed.
            string msg = string.Format("Parameter ({0}) not found in list: {1}", name, parmnames.ToString());
            throw new Exception(msg);
        }

        /// <summary>
        /// Overload for callers that only need the feature class; the decoded query filter is
        /// discarded.
        /// </summary>
        private IFeatureClass GetFC(IArray paramValues, string name)
        {
                            IQueryFilter qf =null;
                return GetFC(paramValues,name,out qf);
        }

        private IFeatureClass GetFC(IArray paramValues, string name, out IQueryFilter qf)
        {
            IGPParameter p = GetParm(paramValues, name);

            IGPValue fclyval = m_GPUtilities.UnpackGPValue(p);
            IFeatureClass featClass;

            // Converts the unpacked layer value into its feature class and query filter; a null
            // feature class is turned into an exception that names the parameter.
            m_GPUtilities.DecodeFeatureLayer(fclyval, out featClass, out qf);
            if (featClass == null) throw new Exception("Could not open input featureclass for " + name);
            return featClass;

        }

        /// <summary>
        /// Each failure below, whether a missing parameter, a layer that cannot be opened or an
        /// error inside Util.Smooth, is caught and reported as one tool error.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                
                IFeatureClass wellfeats = GetFC(paramvalues, "well_featurelayer");
                // FeatureCount with a null filter counts all features in the well class for the
                // log.
                message.AddMessage(wellfeats.FeatureCount(null) + " well features");

                IQueryFilter qfWellBuff;
                // The filter decoded from the buffer layer is passed on to Util.Smooth, while the
                // well layer's filter is not used.
                IFeatureClass buffWellFeats = GetFC(paramvalues, "wellbuff_featurelayer", out qfWellBuff);

                IGPParameter p = GetParm(paramvalues, "out_featureclass");
                IGPValue fcval = m_GPUtilities.UnpackGPValue(p);
                // The catalog path is logged only when the value is a data element; the output
                // path itself comes from GetAsText in every case.
                if (fcval is IDataElement)
                {
                    IDataElement de = (IDataElement)fcval;
                    message.AddMessage(de.CatalogPath);
                }
                else
                    message.AddMessage("not a dataelement");

                string outpath = fcval.GetAsText();
                
                message.AddMessage("out_featureclass: " + fcval.GetAsText());

                // Messenger routes progress and cancellation between Util.Smooth and this tool's
                // message list and tracker.
                Messenger msgr = new Messenger(message, trackcancel);
                Util.Smooth(wellfeats, buffWellFeats, qfWellBuff, outpath, msgr);
                
            }
            catch (Exception err)
            {
                // Error code 1 carries both the message and the stack trace into the geoprocessing
                // results.
                message.AddError(1, err.Message + "\n" + err.StackTrace);
            }
        }
        public IName FullName
        {
            get
            {
                // A new factory is created here, and it builds the name object from m_ToolName.
                IGPFunctionFactory functionFactory = new SmoothFunctionFactory() ;
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 0; }
        }

        public string HelpFile
        {
            get
            {
                string path = this.GetType().Assembly.CodeBase.Substring("file://".Length + 1);
                FileInfo fi = new FileInfo(path); 
                // The help file is expected beside the assembly; when it is absent an empty string
                // is returned.
                string help = fi.Directory.FullName + @"\smoothing.chm";
                if (File.Exists(help))
                    return help;
                else
                    return "";
            }
        }

        public bool IsLicensed()
        {
            return true;
        }

        public string MetadataFile
        {
            get { return m_metadatafile; }
        }
        #endregion
        #region IGPFunction2 Members
        public ESRI.ArcGIS.esriSystem.UID DialogCLSID
        {
            // Null means the tool uses the standard geoprocessing dialog.
            get { return null; }
        }
        #endregion
    }
}
