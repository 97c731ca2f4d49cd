// Stand-in for ArcGIS Desktop's geometry library (ESRI.ArcGIS.Geometry): the operations that the
// plug-in calls are done by NetTopologySuite, and a .prj's coordinate system is read by ProjNET.
using ESRI.ArcGIS.esriSystem;
using NetTopologySuite.Geometries.Utilities;
using ProjNet.CoordinateSystems;
using NG = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryNull = 0, esriGeometryPoint = 1, esriGeometryPolyline = 3, esriGeometryPolygon = 4 }
    public enum esriSegmentExtension { esriNoExtension = 0 }

    public interface ISpatialReference { }
    public interface ILinearUnit { double MetersPerUnit { get; } }
    public interface IProjectedCoordinateSystem : ISpatialReference { ILinearUnit CoordinateUnit { get; } }

    public interface IGeometry { ISpatialReference SpatialReference { get; set; } }
    public interface IPoint : IGeometry { double X { get; } double Y { get; } }
    public interface IPolygon : IGeometry { }
    public interface IPolyline : IGeometry { }
    public interface ILine : IGeometry { void PutCoords(IPoint from, IPoint to); }
    public interface IArea { double Area { get; } }
    public interface ITopologicalOperator { IGeometry Boundary { get; } IGeometry Union(IGeometry other); }
    public interface ITopologicalOperator2 : ITopologicalOperator { bool IsKnownSimple { get; set; } void Simplify(); }
    public interface IRelationalOperator { bool Disjoint(IGeometry other); }
    public interface IProximityOperator { double ReturnDistance(IGeometry other); }
    public interface ITransform2D { void Move(double dx, double dy); }
    public interface ISpatialIndex2 { bool AllowIndexing { get; set; } void Invalidate(); }
    public interface IPointCollection { void AddPoint(IPoint inPoint, ref object before, ref object after); }
    public interface IConstructPoint
    {
        void ConstructOffset(ILine curve, esriSegmentExtension extension, double distance, bool asRatio, double offset);
    }

    /// <summary>A spatial reference read from a .prj; its text is written again with a new class.</summary>
    public class SpatialReference : ISpatialReference
    {
        internal string Wkt;

        internal static ISpatialReference FromPrj(string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
                return null;
            // A geographic system comes back as a plain SpatialReference, not a geographic
            // coordinate system as in ArcObjects, so only projected systems expose a linear unit.
            ProjectedCoordinateSystem pcs = new CoordinateSystemFactory().CreateFromWkt(wkt) as ProjectedCoordinateSystem;
            if (pcs == null)
                return new SpatialReference { Wkt = wkt };
            return new ProjectedCoordinateSystemClass { Wkt = wkt, CoordinateUnit = new LinearUnitClass { MetersPerUnit = pcs.LinearUnit.MetersPerUnit } };
        }
    }

    public class ProjectedCoordinateSystemClass : SpatialReference, IProjectedCoordinateSystem
    {
        public ILinearUnit CoordinateUnit { get; internal set; }
    }

    public class LinearUnitClass : ILinearUnit
    {
        public double MetersPerUnit { get; internal set; }
    }

    /// <summary>Any geometry: a NetTopologySuite geometry and the spatial reference it is in.</summary>
    public abstract class GeometryBase : IGeometry, IClone, ITopologicalOperator2, IRelationalOperator, IProximityOperator, ITransform2D, ISpatialIndex2
    {
        internal NG.Geometry Geo = NG.Polygon.Empty;
        public ISpatialReference SpatialReference { get; set; }
        public bool IsKnownSimple { get; set; }
        public bool AllowIndexing { get; set; }
        public void Invalidate() { }

        /// <summary>Makes the geometry valid (ring order, self-intersections).</summary>
        public void Simplify() { Geo = GeometryFixer.Fix(Geo); }
        public IGeometry Boundary { get { return Wrap(Geo.Boundary, SpatialReference); } }
        public IGeometry Union(IGeometry other) { return Wrap(Geo.Union(((GeometryBase)other).Geo), SpatialReference); }
        public bool Disjoint(IGeometry other) { return Geo.Disjoint(((GeometryBase)other).Geo); }
        public double ReturnDistance(IGeometry other) { return Geo.Distance(((GeometryBase)other).Geo); }
        public void Move(double dx, double dy) { Geo = AffineTransformation.TranslationInstance(dx, dy).Transform(Geo); }
        public IClone Clone() { return Wrap(Geo.Copy(), SpatialReference); }

        internal static GeometryBase Wrap(NG.Geometry geo, ISpatialReference sr)
        {
            GeometryBase g;
            if (geo is NG.Point)
                g = new PointClass();
            else if (geo.Dimension == NG.Dimension.Curve)
                g = new Polyline();
            else
                g = new Polygon();
            g.Geo = geo;
            g.SpatialReference = sr;
            return g;
        }
    }

    public class PointClass : GeometryBase, IPoint, IConstructPoint
    {
        public double X { get { return ((NG.Point)Geo).X; } }
        public double Y { get { return ((NG.Point)Geo).Y; } }

        /// <summary>The point at distance (a ratio of the length when asRatio) along the line, moved by
        /// offset at right angles to it (positive to the right).</summary>
        public void ConstructOffset(ILine curve, esriSegmentExtension extension, double distance, bool asRatio, double offset)
        {
            NG.Coordinate[] ends = ((GeometryBase)curve).Geo.Coordinates;
            double dx = ends[1].X - ends[0].X, dy = ends[1].Y - ends[0].Y;
            double length = System.Math.Sqrt(dx * dx + dy * dy);
            double t = asRatio ? distance : distance / length;
            Geo = NG.GeometryFactory.Default.CreatePoint(new NG.Coordinate(
                ends[0].X + t * dx + offset * dy / length, ends[0].Y + t * dy - offset * dx / length));
        }
    }

    public class Line : GeometryBase, ILine
    {
        public void PutCoords(IPoint from, IPoint to)
        {
            Geo = NG.GeometryFactory.Default.CreateLineString(new[] { new NG.Coordinate(from.X, from.Y), new NG.Coordinate(to.X, to.Y) });
        }
    }

    public class Polyline : GeometryBase, IPolyline { }

    public class Polygon : GeometryBase, IPolygon, IPointCollection, IArea
    {
        public double Area { get { return Geo.Area; } }

        private readonly NG.CoordinateList m_ring = new NG.CoordinateList();

        /// <summary>Adds a copy of the point's coordinates to the polygon's ring.</summary>
        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            // The before and after arguments are ignored, so every point is appended to the end of
            // the ring, where ArcObjects inserts at the given position; until three points are in,
            // Geo keeps its previous value (empty for a new polygon), and each later call rebuilds
            // a closed polygon from all the points.
            m_ring.Add(new NG.Coordinate(inPoint.X, inPoint.Y), true);
            if (m_ring.Count < 3)
                return;
            NG.CoordinateList closed = new NG.CoordinateList(m_ring.ToCoordinateArray());
            closed.CloseRing();
            Geo = NG.GeometryFactory.Default.CreatePolygon(closed.ToCoordinateArray());
        }
    }
}
