/*
 * These tests register the plug-in through ComRegistry and create its geoprocessing function
 * factory from the first GPFunctionFactories key. They check that the factory lists only
 * SmoothOutlines, creates it either by name or by opening its name object, and gives null for any
 * other name.
 */
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using TALTATIA.Smoothing;
using Xunit;

// Util.Smooth reports through one static messenger, so runs must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALTATIA.Smoothing.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void FactoryListsAndCreatesSmoothOutlinesByName()
        {
            ComRegistry.Register(typeof(SmoothFunction).Assembly);
            IGPFunctionFactory factory = (IGPFunctionFactory)ComRegistry.Create(GPFunctionFactories.Keys[0]);

            IEnumGPName names = factory.GetFunctionNames();
            names.Reset();
            Assert.Equal("SmoothOutlines", names.Next().Name);
            // After the single name, Next gives null, which marks the end of the list.
            Assert.Null(names.Next());

            Assert.IsType<SmoothFunction>(factory.GetFunction("SmoothOutlines"));
            Assert.Null(factory.GetFunction("Other"));
            Assert.Null(factory.GetFunctionName("Other"));
            IGPFunction opened = (IGPFunction)((IName)factory.GetFunctionName("SmoothOutlines")).Open();
            Assert.Equal("SmoothOutlines", opened.Name);
            Assert.Equal("SmoothOutlines", ((IGPName)opened.FullName).Name);
        }
    }
}
