// The host's part, for trying the plug-in here: the plug-in's assembly is registered as regasm would;
// `tool` then drives the Smooth Outlines tool as the geoprocessing framework does, and `arcmap`
// starts the ArcMap stand-in with a map of the two layers and clicks the plug-in's commands.
using System;
using System.Linq;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace TALTATIA.Smoothing.Example
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Tool mode needs exactly four arguments; arcmap mode needs at least three, and any
            // after the two shapefile paths are object IDs to select.
            bool tool = args.Length == 4 && args[0] == "tool";
            if (!tool && (args.Length < 3 || args[0] != "arcmap"))
            {
                Console.Error.WriteLine("usage: tool WELLS.shp BUFFERS.shp OUT.shp | arcmap WELLS.shp BUFFERS.shp [OID ...]");
                // Exit codes: 2 for bad usage, 1 when validation or execution reports an error, 0
                // on success.
                return 2;
            }
            // Registration runs before either mode, so the plug-in's factories and commands can be
            // looked up afterwards.
            ComRegistry.Register(typeof(SmoothFunction).Assembly);
            // For example, "arcmap w.shp b.shp 3 7" selects OIDs 3 and 7; with only three
            // arguments Skip(3) yields an empty array; a non-numeric ID makes int.Parse throw.
            return tool ? Tool(args[1], args[2], args[3]) : ArcMap(args[1], args[2], args.Skip(3).Select(int.Parse).ToArray());
        }

        static int Tool(string wells, string buffers, string output)
        {
            // Uses the first registered geoprocessing function factory.
            IGPFunctionFactory factory = (IGPFunctionFactory)ComRegistry.Create(GPFunctionFactories.Keys[0]);
            IEnumGPName names = factory.GetFunctionNames();
            names.Reset();
            // After Reset, the enumeration ends when Next returns null.
            for (IGPName name = names.Next(); name != null; name = names.Next())
                Console.WriteLine("tool: " + name.Name + " (" + name.Category + ": " + name.DisplayName + ")");

            IGPFunction function = (IGPFunction)((IName)factory.GetFunctionName("SmoothOutlines")).Open();
            IArray parameters = function.ParameterInfo;
            string[] values = { wells, buffers, output };
            // Values are matched to parameters by position, so index 0 gets wells, 1 buffers and 2
            // the output path.
            for (int i = 0; i < values.Length; i++)
            {
                IGPParameter parameter = (IGPParameter)parameters.get_Element(i);
                parameter.Value = parameter.DataType.CreateValue(values[i]);
            }
            IGPMessage validation = (IGPMessage)function.Validate(parameters, true, null);
            Console.WriteLine(validation.Description);
            // An error from validation stops here, and Execute is never called.
            if (validation.IsError())
                return 1;

            GPMessagesClass messages = new GPMessagesClass();
            // The cancel tracker is never triggered, so the tool runs to completion and its
            // messages decide the exit code.
            function.Execute(parameters, new CancelTracker(), null, messages);
            Console.WriteLine(messages.Description);
            return messages.IsError() ? 1 : 0;
        }
        static int ArcMap(string wells, string buffers, int[] selected)
        {
            MapClass map = new MapClass();
            map.Layers.Add(Layer(wells));
            FeatureLayerClass bufferLayer = Layer(buffers);
            // Each OID is added to the buffer layer's selection as given, without checking that it
            // exists.
            foreach (int oid in selected)
                bufferLayer.SelectionSet.Add(oid);
            map.Layers.Add(bufferLayer);

            ArcMapApplication app = new ArcMapApplication(map);
            foreach (var toolbar in app.Toolbars)
            {
                Console.WriteLine("toolbar: " + toolbar.Key.Caption);
                foreach (BaseCommand item in toolbar.Value)
                    Console.WriteLine("  item: " + item.Caption);
            }
            foreach (BaseCommand command in app.Commands)
                Console.WriteLine("command: " + command.Caption);

            // Searches the items of every toolbar; First throws if no item is captioned "Smooth".
            app.Toolbars.Values.SelectMany(items => items).First(c => c.Caption == "Smooth").OnClick();
            BaseCommand window = app.Commands.First(c => c.Caption == "Show/Hide Window");
            // Clicks the window command twice and prints Checked after each click, showing both
            // toggle states.
            for (int i = 0; i < 2; i++)
            {
                window.OnClick();
                Console.WriteLine("Show/Hide Window checked: " + window.Checked);
            }
            // Reports how many graphic elements the map holds after Smooth ran.
            Console.WriteLine(map.Elements.Count + " graphics in the map");
            return 0;
        }

        static FeatureLayerClass Layer(string path)
        {
            IFeatureClass featureClass = new GPUtilitiesClass().OpenFeatureClassFromString(path);
            // Each layer takes its name from the feature class's dataset name.
            return new FeatureLayerClass { Name = ((IDataset)featureClass).Name, FeatureClass = featureClass };
        }
    }
}
