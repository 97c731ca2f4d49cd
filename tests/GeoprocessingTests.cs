/*
 * These tests run the SmoothOutlines tool as the geoprocessing framework would. OpenTool opens the
 * tool through its registered factory and fills its parameters from paths: wells, then buffers,
 * then the output. Each test then calls Validate and Execute, in that order, on the same parameter
 * array. The layer data type is also tested on its own.
 */
using System;
using System.IO;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using Xunit;

namespace TALTATIA.Smoothing.Tests
{
    public class GeoprocessingTests
    {
        /// <summary>
        /// Each test instance gets a new folder, so outputs and the empty-folder check never meet
        /// files from another test.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>Opens SmoothOutlines through the registered factory and fills its parameters, as the framework does.</summary>
        private static IGPFunction OpenTool(out IArray parameters, params string[] values)
        {
            ComRegistry.Register(typeof(SmoothFunction).Assembly);
            IGPFunctionFactory factory = (IGPFunctionFactory)ComRegistry.Create(GPFunctionFactories.Keys[0]);
            IGPFunction function = (IGPFunction)((IName)factory.GetFunctionName("SmoothOutlines")).Open();
            // Values are assigned in parameter order, so the value at index i goes to the
            // parameter at index i, and each value is built by that parameter's own data type.
            parameters = function.ParameterInfo;
            for (int i = 0; i < values.Length; i++)
            {
                IGPParameter parameter = (IGPParameter)parameters.get_Element(i);
                parameter.Value = parameter.DataType.CreateValue(values[i]);
            }
            return function;
        }

        [Fact]
        public void ToolWritesOneFeaturePerBuffer()
        {
            Directory.CreateDirectory(m_folder);
            IArray parameters;
            IGPFunction tool = OpenTool(out parameters, Path.Combine(SmoothedSample.DataFolder, "wells.shp"),
                Path.Combine(SmoothedSample.DataFolder, "buffers.shp"), Path.Combine(m_folder, "out.shp"));

            // The returned messages are cast to IGPMessage, whose IsError is true when any message
            // is an error.
            Assert.False(((IGPMessage)tool.Validate(parameters, true, null)).IsError());
            GPMessagesClass messages = new GPMessagesClass();
            tool.Execute(parameters, new CancelTracker(), null, messages);

            Assert.False(messages.IsError(), messages.Description);
            Assert.Equal(2, SmoothedSample.ReadOutlines(Path.Combine(m_folder, "out.shp")).Count);
        }

        [Fact]
        public void InputThatDoesNotOpenEndsInAnErrorAndWritesNothing()
        {
            Directory.CreateDirectory(m_folder);
            IArray parameters;
            IGPFunction tool = OpenTool(out parameters, Path.Combine(m_folder, "none.shp"),
                Path.Combine(SmoothedSample.DataFolder, "buffers.shp"), Path.Combine(m_folder, "out.shp"));

            // The input path names a shapefile that does not exist, so validation already reports
            // an error before Execute runs.
            Assert.True(((IGPMessage)tool.Validate(parameters, true, null)).IsError());
            GPMessagesClass messages = new GPMessagesClass();
            tool.Execute(parameters, new CancelTracker(), null, messages);

            Assert.True(messages.IsError());
            Assert.Contains("Could not open input featureclass for well_featurelayer", messages.Description);
            // Execute must fail before anything is written to the folder, including a partial
            // out.shp.
            Assert.Empty(Directory.GetFiles(m_folder));
        }

        [Fact]
        public void LayerDataTypeCreatesAndValidatesLayerValues()
        {
            LayerDataType type = new LayerDataType();
            IGPValue wells = type.CreateValue(SmoothedSample.DataFolder + "/wells.shp");

            // Forward slashes in the path become backslashes, so the expected path converts
            // DataFolder as well as the separator before wells.shp.
            Assert.Equal(SmoothedSample.DataFolder.Replace('/', '\\') + "\\wells.shp", ((IDataElement)wells).CatalogPath);
            Assert.False(type.ValidateValue(wells, null).IsError());
            Assert.True(type.ValidateValue(type.CreateValue(m_folder + "/none.shp"), null).IsError());
            // The layer type accepts the feature-layer data type but rejects the feature-class
            // data type.
            Assert.False(type.ValidateDataType(new GPFeatureLayerTypeClass()).IsError());
            Assert.True(type.ValidateDataType(new DEFeatureClassTypeClass()).IsError());
            // Clone must give back a LayerDataType rather than a base type, and IsEqual must hold
            // between the original and its clone.
            Assert.IsType<LayerDataType>(type.Clone());
            Assert.True(type.IsEqual(type.Clone()));
        }
    }
}
