using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using IFeature = NetTopologySuite.Features.Feature;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace TALTATIA.Smoothing.Tests
{
    /// <summary>Smooths the sample data once, as the tool calls Util.Smooth.</summary>
    public class SmoothedSample
    {
        public static readonly string DataFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/data"));
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly GPMessagesClass Messages = new GPMessagesClass();
        public readonly int Count;

        public SmoothedSample()
        {
            Directory.CreateDirectory(Folder);
            Count = Util.Smooth(Open("wells"), Open("buffers"), null, Folder + "\\out.shp", new Messenger(Messages, new CancelTracker()));
        }

        public static IFeatureClass Open(string name)
        {
            return ((IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(DataFolder, 0)).OpenFeatureClass(name);
        }

        public static Dictionary<string, IFeature> ReadOutlines(string shp)
        {
            return Shapefile.ReadAllFeatures(shp).ToDictionary(f => (string)f.Attributes["field"]);
        }
    }

    public class SmoothTests : IClassFixture<SmoothedSample>
    {
        // Field A's row of wells starts here; field B's subfield 1 starts 3 km north of it.
        private const double X0 = 600000, Y0 = 3600000;
        private readonly SmoothedSample m_sample;
        private readonly Dictionary<string, IFeature> m_outlines;

        public SmoothTests(SmoothedSample sample)
        {
            m_sample = sample;
            m_outlines = SmoothedSample.ReadOutlines(Path.Combine(sample.Folder, "out.shp"));
        }

        private bool Covers(string field, double x, double y)
        {
            return m_outlines[field].Geometry.Covers(new Point(x, y));
        }

        [Fact]
        public void WritesOneOutlinePerBufferAsAShapefile()
        {
            Assert.Equal(2, m_sample.Count);
            foreach (string ext in new[] { ".shp", ".shx", ".dbf", ".prj" })
                Assert.True(File.Exists(Path.Combine(m_sample.Folder, "out" + ext)), ext);
            Assert.Equal(new[] { "A", "B" }, m_outlines.Keys.OrderBy(k => k));
            foreach (IFeature outline in m_outlines.Values)
                Assert.True((double)outline.Attributes["PctChange"] > 1);
            Assert.False(m_sample.Messages.IsError());
        }

        [Fact]
        public void LinksNeighboursByDistance()
        {
            // A: 300 m apart, radius 152.4 m (under 2x): joined at full width.
            Assert.True(Covers("A", X0 + 150, Y0 + 100));
            // B subfield 1: 400 m apart, radius 182.88 m (between 2x and 2.5x): joined at half width.
            Assert.True(Covers("B", X0 + 200, Y0 + 3000));
            Assert.False(Covers("B", X0 + 200, Y0 + 3000 + 120));
            // A's fifth well, 1.5 km from the row: not joined.
            Assert.False(Covers("A", X0 + 900 + 750, Y0));
        }

        [Fact]
        public void OutlinesEachSubfieldAndUnionsThem()
        {
            string messages = m_sample.Messages.Description;
            Assert.Contains("finding all fields where FIELD = 'A'" + Environment.NewLine, messages);
            Assert.Contains("finding all fields where FIELD = 'B' AND SUBFIELD = 1", messages);
            Assert.Contains("finding all fields where FIELD = 'B' AND SUBFIELD = 2", messages);
            // Subfield 1's bridge and subfield 2's waist (250 m apart, full width) are both in B.
            Assert.True(Covers("B", X0 + 200, Y0 + 3000));
            Assert.True(Covers("B", X0 + 1400 + 125, Y0 + 3000 + 160));
        }

        /// <summary>Copies the sample data to a new folder and smooths the copy after edit has changed it.</summary>
        private static Dictionary<string, IFeature> SmoothCopy(Action<string> edit, out int count)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(SmoothedSample.DataFolder))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            edit(folder);
            IFeatureWorkspace ws = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(folder, 0);
            count = Util.Smooth(ws.OpenFeatureClass("wells"), ws.OpenFeatureClass("buffers"), null, folder + "\\out.shp", new Messenger(new GPMessagesClass(), new CancelTracker()));
            return SmoothedSample.ReadOutlines(Path.Combine(folder, "out.shp"));
        }

        [Fact]
        public void ComparesDistancesAndRadiiInMapUnitsWhenProjectedInFeet()
        {
            int count;
            // The same numbers read as feet: A's fifth well is 1500 ft away, beyond 2.5 x its 500 ft radius.
            Geometry outline = SmoothCopy(folder =>
            {
                foreach (string prj in Directory.GetFiles(folder, "*.prj"))
                    File.WriteAllText(prj, File.ReadAllText(prj).Replace("UNIT[\"Meter\",1.0]", "UNIT[\"Foot\",0.3048]"));
            }, out count)["A"].Geometry;
            Assert.True(outline.Covers(new Point(X0 + 150, Y0 + 100)));
            Assert.False(outline.Covers(new Point(X0 + 900 + 750, Y0)));
        }

        [Fact]
        public void SkipsBuffersWithoutWellsAndSmoothsPastANullBuffer()
        {
            int count;
            Dictionary<string, IFeature> outlines = SmoothCopy(folder =>
            {
                // Blanks the fifth well's buffer (record 4, after the deletion flag and the 10-character field).
                byte[] dbf = File.ReadAllBytes(Path.Combine(folder, "wells.dbf"));
                int start = BitConverter.ToInt16(dbf, 8) + 4 * BitConverter.ToInt16(dbf, 10) + 11;
                for (int i = start; i < start + 10; i++)
                    dbf[i] = (byte)' ';
                File.WriteAllBytes(Path.Combine(folder, "wells.dbf"), dbf);
                // Renames the second buffer's field from B to C, which has no wells.
                dbf = File.ReadAllBytes(Path.Combine(folder, "buffers.dbf"));
                dbf[BitConverter.ToInt16(dbf, 8) + BitConverter.ToInt16(dbf, 10) + 1] = (byte)'C';
                File.WriteAllBytes(Path.Combine(folder, "buffers.dbf"), dbf);
            }, out count);
            Assert.Equal(1, count);
            Assert.Equal(new[] { "A" }, outlines.Keys);
        }
    }
}
