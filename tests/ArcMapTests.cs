/*
 * The tests drive the plug-in's ArcMap toolbar and commands through an ArcMapApplication built on
 * a map whose layers are a chosen first layer followed by a buffers layer. Each test calls Start
 * before touching the toolbar, because Start registers the plug-in assembly and fills the map.
 * Click then presses a command while a timer closes any modal box it shows. Results are checked in
 * the outline shapefile written to the temporary folder and in the map's graphic elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using Xunit;

namespace TALTATIA.Smoothing.Tests
{
    public class ArcMapTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder,
        /// map and buffers layer.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly MapClass m_map = new MapClass();
        private readonly FeatureLayerClass m_buffers = Layer("buffers");

        private static FeatureLayerClass Layer(string name)
        {
            return new FeatureLayerClass { Name = name, FeatureClass = SmoothedSample.Open(name) };
        }

        /// <summary>Starts ArcMap on a map of the given first layer and the buffers.</summary>
        private ArcMapApplication Start(FeatureLayerClass first)
        {
            // The folder is created even when nothing is written, because the cancel test lists
            // its files with Directory.GetFiles, which needs the folder to exist.
            Directory.CreateDirectory(m_folder);
            ComRegistry.Register(typeof(SmoothCommand).Assembly);
            m_map.Layers.Add(first);
            m_map.Layers.Add(m_buffers);
            return new ArcMapApplication(m_map);
        }

        /// <summary>Clicks the command with the dialog's answer on standard input, pressing OK on
        /// each message box it shows; returns how many it showed.</summary>
        private static int Click(BaseCommand command, string input)
        {
            int boxes = 0;
            Console.SetIn(new StringReader(input));
            // A Windows Forms timer ticks only while a message loop runs, so its ticks come from
            // inside the modal loop of each box that OnClick shows.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot first, because closing a form removes it from
                    // Application.OpenForms while the loop is running.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        boxes++;
                        form.Close();
                    }
                };
                timer.Start();
                command.OnClick();
            }
            return boxes;
        }

        private static BaseCommand SmoothButton(ArcMapApplication app)
        {
            return app.Toolbars.Single().Value.Single();
        }

        [Fact]
        public void SmoothWritesTheSelectedBufferOutlineAndDrawsIt()
        {
            m_buffers.SelectionSet.Add(0);
            ArcMapApplication app = Start(Layer("wells"));

            // The chosen folder followed by a newline is the dialog's answer; exactly one box is
            // expected before the outline of field A is written as wells_smu.shp.
            Assert.Equal(1, Click(SmoothButton(app), m_folder + "\n"));

            Assert.Equal(new[] { "A" }, SmoothedSample.ReadOutlines(Path.Combine(m_folder, "wells_smu.shp")).Keys);
            Assert.Single(m_map.Elements);
        }

        [Fact]
        public void ToolbarItemIsTheSmoothCommand()
        {
            ArcMapApplication app = Start(Layer("wells"));

            Assert.Equal("TALTATIA Smoothing Tools", app.Toolbars.Single().Key.Caption);
            Assert.IsType<SmoothCommand>(SmoothButton(app));
            Assert.True(SmoothButton(app).Enabled);
        }

        [Fact]
        public void ShowHideWindowFlipsCheckedOnEachClick()
        {
            BaseCommand window = Start(Layer("wells")).Commands.OfType<DockableWindow1Command>().Single();

            Assert.True(window.Enabled);
            window.OnClick();
            Assert.True(window.Checked);
            window.OnClick();
            Assert.False(window.Checked);
        }

        [Fact]
        public void SmoothWritesNothingWithoutAPointLayerOrWhenTheDialogIsCancelled()
        {
            ArcMapApplication notPoints = Start(Layer("buffers"));
            Assert.Equal(1, Click(SmoothButton(notPoints), m_folder + "\n"));

            // Start adds its layers to the same m_map, so the layers are cleared to make wells the
            // first layer again.
            m_map.Layers.Clear();
            ArcMapApplication cancelled = Start(Layer("wells"));
            // With no answer on standard input the dialog counts as cancelled, and no box is
            // expected.
            Assert.Equal(0, Click(SmoothButton(cancelled), ""));

            Assert.Empty(Directory.GetFiles(m_folder));
            Assert.Empty(m_map.Elements);
        }
    }
}
