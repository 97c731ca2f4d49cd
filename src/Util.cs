/*
 * Builds smoothed outlines for buffer polygons from the well points that share each polygon's
 * field name, and writes them to a newly created feature class. Smooth walks the chosen buffer
 * features. MakeFieldOutline splits each field's wells by SubField. For each subfield, well radii
 * come from the "buffer" attribute, converted from feet to map units. A trapezoid is built between
 * each pair of nearby wells, and those meeting the buffer boundary are unioned into a copy of the
 * buffer polygon. The static m_messenger is set by Smooth and used for output and cancel checks by
 * every helper, so helpers must run after it.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using System;
using System.Collections.Generic;

namespace TALTATIA.Smoothing
{
    public static class Util
    {
        /// <summary>
        /// Wraps the application in a Messenger and passes no query filter, so every buffer feature
        /// is scanned and filtered only by oidList.
        /// </summary>
        public static int Smooth(IFeatureClass wellFC, IFeatureClass bufferFC, string outFCPath, List<int> oidList, IApplication app)
        {
            Messenger msg = new Messenger(app);
            return Smooth(wellFC, bufferFC, outFCPath, oidList, msg, null);
        }

        /// <summary>
        /// Passes an empty OID list, so every feature matching qf is processed.
        /// </summary>
        public static int Smooth(IFeatureClass wellFC, IFeatureClass bufferFC, IQueryFilter qf, string outFCPath, Messenger msg)
        {
            return Smooth(wellFC, bufferFC, outFCPath, new List<int>(), msg, qf);
        }

        private static int Smooth(IFeatureClass wellFC, IFeatureClass bufferFC, string outFCPath, List<int> oidList, Messenger msg, IQueryFilter qf)
        {
            // Set first, because CreateFC and the outline helpers print through it.
            m_messenger = msg;
            foreach (string field in new string[] { "field" })
                if (bufferFC.FindField(field) == -1)
                    throw new Exception("field " + field + " not found on " + ((IDataset)bufferFC).Name);

            // totalCount only feeds the progress caption. With an OID list it is the list length,
            // whether or not each OID exists.
            int totalCount = oidList.Count > 0 ? oidList.Count : bufferFC.FeatureCount(qf);
            IFeatureCursor cursor = bufferFC.Search(qf, false);
            // Any existing class at outFCPath is deleted and recreated with the buffer class's
            // fields plus PctChange.
            IFeatureClass outFC = CreateFC(bufferFC, outFCPath);

            if (outFC.FindField("PctChange") == -1)
                throw new Exception("PctChange field not found on " + ((IDataset)outFC).Name);

            int count = 0;
            // One buffer is reused for every insert. Only Shape, PctChange and Field are set on
            // it, so the other copied fields are not filled from the source feature.
            IFeatureBuffer fBuff = outFC.CreateFeatureBuffer();
            IFeatureCursor iCursor = outFC.Insert(false);
            IFeature feat;
            while((feat = cursor.NextFeature()) != null)
            {
                // The OID filter is applied here, not in the query. Every buffer feature is read,
                // and List.Contains scans the list for each one.
                if (oidList.Count > 0 && ! oidList.Contains(feat.OID))
                    continue;
                count++;
                string field = feat.get_Value(cursor.FindField("field")).ToString();
                m_messenger.SetCaption(string.Format("{0} of {1}, field: {2}", count, totalCount, field));

                IPolygon outline = MakeFieldOutline(wellFC, feat);
                // A field with no wells, or a cancel in its first subfield, gives no outline, so
                // nothing is written or counted for it.
                if (outline == null)
                {
                    count--;
                    continue;
                }

                fBuff.Shape = outline;
                // This is a ratio, not a percent. An outline of 1,200 square units over a buffer
                // of 1,000 gives 1.2. The outline includes the whole buffer, so the ratio is
                // normally at least 1.
                double pctChange = ((IArea)outline).Area / ((IArea)feat.Shape).Area;
                fBuff.set_Value(iCursor.FindField("PctChange"), pctChange);
                fBuff.set_Value(iCursor.FindField("Field"), field);
                iCursor.InsertFeature(fBuff);

                m_messenger.AddGraphic(outline);
            }
            // Pending inserts are flushed before the insert cursor is released.
            iCursor.Flush();

            ComReleaser.ReleaseCOMObject(iCursor);
            ComReleaser.ReleaseCOMObject(cursor);

            return count;
        }

        /// <summary>
        /// Returns the OIDs selected on the layer. A layer without selection support or with
        /// nothing selected gives an empty list, which makes Smooth process every feature.
        /// </summary>
        public static List<int> GetSelection(IFeatureLayer fLayer)
        {
            List<int> selections = new List<int>();
            IFeatureSelection fs = fLayer as IFeatureSelection;
            if (fs == null || fs.SelectionSet.Count == 0)
                return selections;

            IEnumIDs enumIDs = fs.SelectionSet.IDs;
            enumIDs.Reset();
            int id;
            // IEnumIDs.Next returns -1 once the IDs run out.
            while ((id = enumIDs.Next()) != -1)
                selections.Add(id);
            
            return selections;
        }

        /// <summary>
        /// Counts by walking a cursor over all rows rather than calling FeatureCount.
        /// </summary>
        public static int CountFeats(IFeatureClass fc)
        {
            IFeatureCursor cursor = fc.Search(null, false);
            IFeature feat;
            int count = 0;
            while ((feat = cursor.NextFeature()) != null)
                count++;
            ComReleaser.ReleaseCOMObject(cursor);
            return count;
        }

        /// <summary>
        /// Throws when the field is missing. A DBNull value comes back as an empty string.
        /// </summary>
        private static string GetStringVal(IFeature feat, string fldName)
        {
            int iFld = feat.Fields.FindField(fldName);
            if (iFld == -1)
                throw new Exception("field " + fldName + " not found on " + ((IDataset)feat.Class).Name);
            if (feat.get_Value(iFld) is DBNull)
                return string.Empty;
            return feat.get_Value(iFld).ToString();
        }

        /// <summary>
        /// Escapes quotes in the field name for the where clause. It then builds one outline per
        /// SubField key and unions them. If the well class has no SubField column, GetCount returns
        /// the single key 0, so the whole field is done in one pass. No matching wells means no
        /// keys, so the result is null. A cancel discards the subfield just built and returns
        /// whatever was unioned so far.
        /// </summary>
        public static IPolygon MakeFieldOutline(IFeatureClass wellFC, IFeature bufferFeat)
        {
            IPolygon resultPoly = null;

            string field = GetStringVal(bufferFeat, "Field");
            string whereClause = "FIELD = '" + field.Replace("'", "''") + "'";
            SortedList<int, int> countMap = GetCount(wellFC, whereClause, "SubField");
            foreach (KeyValuePair<int, int> kvp1 in countMap)
            {
                m_messenger.Print("oil field " + field + " has " + kvp1.Key.ToString() + " sub fields.");
                IPolygon subFieldOutline = MakeSubFieldOutline(wellFC, bufferFeat, field, kvp1.Key);
                // Checked after building the subfield outline, so a cancel during the first
                // subfield leaves resultPoly null.
                if (! m_messenger.Continue())
                    break;
                if (resultPoly == null)
                    resultPoly = subFieldOutline;
                else
                {
                    resultPoly = ((ITopologicalOperator)resultPoly).Union(subFieldOutline) as IPolygon;
                }

            }
            
            return resultPoly;
        }


        private static IPolygon MakeSubFieldOutline(IFeatureClass wellFC, IFeature bufferFeat, string oilField, int subfieldID)
        {
            string whereClause;
            string safeField = oilField.Replace("'", "''");
            // Key 0 adds no SUBFIELD condition, so it selects every well in the field, including
            // wells in numbered subfields.
            if (subfieldID == 0)
                whereClause = "FIELD = '" + safeField + "'";
            else
                whereClause = "FIELD = '" + safeField + "' AND SUBFIELD = " + subfieldID;
            m_messenger.Print("finding all fields where " + whereClause);

            SortedList<int, double> radiusList = GetRadii(wellFC, whereClause);
            double maxRadius = GetMax(radiusList.Values);
            m_messenger.Print(string.Format("finding pairs of neighbors within {0} meters of each other", maxRadius));
            SortedList<int, IGeometry> pntList = LoadGeometries(wellFC, whereClause);
            // The pair search uses three times the largest radius. For example, a max of 100 units
            // gives 300. MakeTrapezoid later drops pairs beyond 2.5 times their own average
            // radius.
            SortedList<int, List<int>> matrix = MakeMatrix(3 * maxRadius, pntList);
            if (!m_messenger.Continue()) return null;
            int n = 0;
            foreach (KeyValuePair<int, List<int>> kvp in matrix)
                n += kvp.Value.Count;
            m_messenger.Print(
                String.Format("{0} total pairs of potential neighbors found ({1} theoretical max)",
                    n, pntList.Count * pntList.Count - pntList.Count));
            // Each call gets its own ShapeCopy. Simplify and union work in place, so a shared
            // polygon would be changed between the boundary test and the union.
            List<IPolygon> trapezoids = MakeTrapezoids(pntList, matrix, radiusList, bufferFeat.ShapeCopy as IPolygon);
            if (!m_messenger.Continue()) return null;

            return UnionTrapezoids(trapezoids, bufferFeat.ShapeCopy as IPolygon);
        }

        /// <summary>
        /// Starts from a clone of the simplified buffer polygon and unions trapezoids in order.
        /// After every 100th successful union a clone is kept as a checkpoint. When a union throws,
        /// the index's failure count rises, the result rolls back to the last checkpoint, and the
        /// loop replays from there. Each time the failing trapezoid is reached again, it is first
        /// moved 0.1 map units in x and y. Move changes the same object, so the shift builds up
        /// across retries.
        /// </summary>
        private static IPolygon UnionTrapezoids(List<IPolygon> trapezoids, IPolygon subField)
        {
            m_messenger.InitProgress("unioning trapezoids", 0, trapezoids.Count, 1);
            Simplify(subField);
            SortedList<int, int> faultList = new SortedList<int, int>();
            ITopologicalOperator baseField = ((IClone) subField).Clone() as ITopologicalOperator;
            int i = 0;
            IPolygon backup = null;
            int lastBackup = 0;
            while (i < trapezoids.Count)
            {
                IPolygon t = trapezoids[i];
                // Before the first union this records the untouched buffer, so a failure before
                // index 100 rolls back to it with lastBackup 0.
                if (backup == null)
                    backup = ((IClone)baseField).Clone() as IPolygon;
                if (faultList.ContainsKey(i))
                {
                    m_messenger.Print("moving bad trapezoid " + i.ToString() + " attempt " + faultList[i].ToString());
                    ((ITransform2D)t).Move(0.1, 0.1);
                }
                try
                {
                    baseField = baseField.Union(t) as ITopologicalOperator;
                    if (i % 100 == 0)
                    {
                        m_messenger.Print(String.Format("{0} of {1} trapezoids unioned", i, trapezoids.Count));
                        backup = ((IClone)baseField).Clone() as IPolygon;
                        lastBackup = i;
                    }
                    i++;
                }
                catch
                {
                    if (!faultList.ContainsKey(i))
                        faultList.Add(i, 1);
                    else
                    {
                        m_messenger.Print("repeat offender encountered");
                        faultList[i] = faultList[i] + 1;
                    }
                    // Replaying from lastBackup unions that checkpoint's trapezoid again. Union
                    // with an already covered area leaves the result unchanged.
                    i = lastBackup;
                    baseField = backup as ITopologicalOperator;
                    m_messenger.SetProgressPosition(i);
                }
                if (! m_messenger.Continue())
                    break;

            }
            m_messenger.HideProgressBar();
            return (IPolygon)baseField;
        }


        /// <summary>
        /// Tests each neighbor pair against the buffer's boundary line, using a spatial index
        /// because Disjoint is called once per pair. Only trapezoids touching or crossing the
        /// boundary are kept. Those wholly inside or wholly outside the buffer are counted as
        /// skipped.
        /// </summary>
        private static List<IPolygon> MakeTrapezoids(SortedList<int, IGeometry> pntList, SortedList<int, List<int>> matrix, SortedList<int, double> radiusList, IPolygon polygon)
        {
            List<IPolygon> results = new List<IPolygon>();
            Simplify(polygon);
            IPolyline lineString = ((ITopologicalOperator)polygon).Boundary as IPolyline;
            ((ISpatialIndex2)lineString).AllowIndexing = true;
            ((ISpatialIndex2)lineString).Invalidate();
            IRelationalOperator ro = lineString as IRelationalOperator;

            int interiorSkipped = 0, nbors = 0, tooFar = 0;
            foreach (int i in pntList.Keys)
            {
                // Every point appears in its own neighbor list at distance 0, so each key of
                // pntList is in the matrix.
                List<int> neighbors = matrix[i];
                foreach (int j in neighbors)
                {
                    nbors++;
                    if (nbors % 1000 == 0)
                        m_messenger.Print(String.Format("{0} neighbor pairs processed, {1} trapezoids generated {2} interior trapezoids skipped, {3} weren't close enough together", nbors, results.Count, interiorSkipped, tooFar));

                    IPoint iPoint = pntList[i] as IPoint;
                    IPoint jPoint = pntList[j] as IPoint;
                    // This also drops the self-pair that MakeMatrix always includes.
                    if (((IProximityOperator)iPoint).ReturnDistance(jPoint) == 0.0)
                        continue; // means due to rounding, the points are identical

                    IPolygon trapezoid = MakeTrapezoid(iPoint, radiusList[i], jPoint, radiusList[j]);
                    if (trapezoid == null)
                    {
                        tooFar++; // means the two points are out of range and shouldn't be connected, anyway
                        continue;
                    }

                    if (! ro.Disjoint(trapezoid)) 
                        results.Add(trapezoid);
                    else
                        interiorSkipped++;
                }
                if (! m_messenger.Continue())
                    break;

            }

            m_messenger.Print(String.Format("{0} neighbor pairs processed, {1} trapezoids generated {2} interior trapezoids skipped, {3} weren't close enough together", nbors, results.Count, interiorSkipped, tooFar));
            return results;
        }

        /// <summary>
        /// Connects two wells when 0 &lt; distance &lt; 2.5 × average radius. Past twice the
        /// average, the half-widths are halved. For radii 100 and 60, the average is 80. A distance
        /// of 180 gives half-widths 50 and 30, while 120 keeps 100 and 60, and 200 or more gives
        /// null.
        /// </summary>
        private static IPolygon MakeTrapezoid(IPoint point1, double radius1, IPoint point2, double radius2)
        {
            IPolygon poly = null;  // very important to initialize to null so it'll pass back null and be skipped

            double avgRadius = (radius1 + radius2) / 2;
           
            double dist = GetDist(point1, point2);
            if (dist < avgRadius * 2.5 && dist > 0)
            {
                double factor = dist > 2 * avgRadius ? 0.5 : 1.0;
                poly = ConstructTrapezoid(point1, factor * radius1, point2, factor * radius2);
            }
            return poly;
        }


        /// <summary>
        /// Offsets perpendicular to the segment point1→point2, at its start (ratio 0) and end
        /// (ratio 1), by minus and plus each distance. The four corners are added in ring order, so
        /// the trapezoid is 2×dist1 wide at point1 and 2×dist2 wide at point2. Simplify then
        /// settles ring orientation.
        /// </summary>
        private static IPolygon ConstructTrapezoid(IPoint point1, double dist1, IPoint point2, double dist2)
        {
            IPointCollection pCol = new ESRI.ArcGIS.Geometry.Polygon() as IPointCollection;

            (pCol as IGeometry).SpatialReference = point1.SpatialReference;
            object Missing = Type.Missing;
            ILine l = new Line();
            l.SpatialReference = point1.SpatialReference;
            l.PutCoords(point1, point2);

            IConstructPoint cPoint = new PointClass();
            cPoint.ConstructOffset(l, esriSegmentExtension.esriNoExtension, 0, true, -dist1);
            pCol.AddPoint((IPoint)cPoint, ref Missing, ref Missing);
            cPoint.ConstructOffset(l, esriSegmentExtension.esriNoExtension, 1, true, -dist2);
            pCol.AddPoint((IPoint)cPoint, ref Missing, ref Missing);
            cPoint.ConstructOffset(l, esriSegmentExtension.esriNoExtension, 1, true, dist2);
            pCol.AddPoint((IPoint)cPoint, ref Missing, ref Missing);
            cPoint.ConstructOffset(l, esriSegmentExtension.esriNoExtension, 0, true, dist1);
            pCol.AddPoint((IPoint)cPoint, ref Missing, ref Missing);
            Simplify(pCol as IGeometry);
            return pCol as IPolygon;
        }

        /// <summary>
        /// IsKnownSimple is cleared so Simplify does not skip a geometry already flagged as simple.
        /// </summary>
        private static void Simplify(IGeometry geom)
        {
            ((ITopologicalOperator2)geom).IsKnownSimple = false;
            ((ITopologicalOperator2)geom).Simplify();
        }


        /// <summary>
        /// For each OID, lists every OID up to and including itself within the threshold. Keys are
        /// sorted ascending, so the inner loop stops at the first larger key. Each unordered pair
        /// therefore appears once, with about n²/2 distance checks.
        /// </summary>
        private static SortedList<int, List<int>> MakeMatrix(double threshold, SortedList<int, IGeometry> pntList)
        {
            SortedList<int, List<int>> neighbors = new SortedList<int, List<int>>();
            foreach (KeyValuePair<int, IGeometry> kvp1 in pntList)
            {
                List<int> nList = new List<int>();
                foreach (KeyValuePair<int, IGeometry> kvp2 in pntList)
                {
                    if (kvp2.Key > kvp1.Key)
                        break;
                    double dist = GetDist(kvp1.Value, kvp2.Value);
                    if (dist <= threshold)
                        nList.Add(kvp2.Key);
                }
                if (nList.Count > 0)
                    neighbors.Add(kvp1.Key, nList);
            }
            return neighbors;
        }

        private static double GetDist(IGeometry geom1, IGeometry geom2)
        {
            IProximityOperator px1 = (geom1 as IProximityOperator);
            // The distance stays in map units, the unit GetRadii converts the radii to.
            return px1.ReturnDistance(geom2);
        }
        
        /// <summary>
        /// An empty list yields double.MinValue.
        /// </summary>
        private static double GetMax(IList<double> list)
        {
            double result = double.MinValue;
            foreach (double val in list)
            {
                result = Math.Max(result, val);
            }
            return result;
        }

        /// <summary>
        /// Maps each value of colName to how many matching wells have it, and null counts as 0. A
        /// missing column returns {0: 0}, so callers still do one pass with no subfield filter. The
        /// unboxing cast requires the stored value to be an int.
        /// </summary>
        private static SortedList<int, int> GetCount(IFeatureClass wellFC, string whereClause, string colName)
        {
            SortedList<int, int> results = new SortedList<int, int>();
            int counterFld = wellFC.FindField(colName);
            if (counterFld == -1)
            {
                results.Add(0, 0);
                return results;
            }
            IQueryFilter qf = new QueryFilterClass();
            qf.WhereClause = whereClause;
            IFeatureCursor cursor = wellFC.Search(qf, false);
            IFeature feat;
            while ((feat = cursor.NextFeature()) != null)
            {
                int subField = 0;
                object val = feat.get_Value(counterFld);
                if (! (val is DBNull))
                    subField = (int)val;
                if (results.ContainsKey(subField))
                    results[subField]++;
                else
                    results.Add(subField, 1);
            }
            ComReleaser.ReleaseCOMObject(cursor);
            return results;
        }

        /// <summary>
        /// Maps OID to a copy of each matching shape, in ascending OID order.
        /// </summary>
        private static SortedList<int, IGeometry> LoadGeometries(IFeatureClass fc, string whereClause)
        {
            SortedList<int, IGeometry> result = new SortedList<int, IGeometry>();
            IQueryFilter qf = new QueryFilter();
            qf.WhereClause = whereClause;
            IFeatureCursor cursor = fc.Search(qf, false);
            IFeature feat;
            while ((feat = cursor.NextFeature()) != null)
            {
                result.Add(feat.OID, feat.ShapeCopy);
            }
            ComReleaser.ReleaseCOMObject(cursor);
            return result;
        }

        /// <summary>
        /// Treats "buffer" as feet and converts to map units. For example, 500 ft is 152.4 m, which
        /// stays 152.4 in a meter-based projection. The class must have a projected coordinate
        /// system; otherwise pcs is null and reading CoordinateUnit throws. A cancel returns only
        /// the radii read so far.
        /// </summary>
        private static SortedList<int, double> GetRadii(IFeatureClass fc, string whereClause)
        {
            SortedList<int, double> result = new SortedList<int, double>();
            IQueryFilter qf = new QueryFilter();
            qf.WhereClause = whereClause;
            IProjectedCoordinateSystem pcs = (fc as IGeoDataset).SpatialReference as IProjectedCoordinateSystem;
            double metersPerUnit = pcs.CoordinateUnit.MetersPerUnit;
            int radiusFld = fc.FindField("buffer");
            IFeatureCursor cursor = fc.Search(qf, false);
            IFeature feat;
            while ((feat = cursor.NextFeature()) != null)
            {
                string valStr = feat.get_Value(radiusFld).ToString();
                // A null buffer reads as an empty string and counts as a radius of 0.
                double val = valStr == string.Empty ? 0 : double.Parse(valStr);
                val *= 0.3048;
                val /= metersPerUnit;
                if (!m_messenger.Continue())
                    break;
                result.Add(feat.OID, val);
            }
            ComReleaser.ReleaseCOMObject(cursor);
            return result;
        }

        private static IWorkspace OpenWS(string path)
        {
            IWorkspaceFactory wsFact = null;
            // A path ending in GDB, ignoring case and surrounding spaces, opens as a file
            // geodatabase. Any other path opens as a shapefile folder.
            if (path.Trim().ToUpper().EndsWith("GDB"))
                wsFact = new FileGDBWorkspaceFactoryClass();
            else
            wsFact = new ShapefileWorkspaceFactoryClass();
            IWorkspace ws = null;
            try { ws = wsFact.OpenFromFile(path, 0); }
            catch (Exception ex)
            { throw new Exception("unable to open workspace: " + path, ex); }
            return ws;
        }

        public static IFeatureClass CreateFC(IFeatureClass inFC, string fcPath)
        {

            // Splits at the last backslash. For example, C:\data\out.gdb\smooth gives workspace
            // C:\data\out.gdb and class smooth. A path without a backslash makes Substring throw.
            string wsPath = fcPath.Substring(0, fcPath.LastIndexOf("\\"));
            string outFCName = fcPath.Substring(fcPath.LastIndexOf("\\") + 1);

            IFeatureWorkspace fws = OpenWS(wsPath) as IFeatureWorkspace;

            try
            {
                // Any exception here, such as the class not existing, is taken as nothing to
                // delete.
                IDataset ds = fws.OpenFeatureClass(outFCName) as IDataset;
                if (ds != null)
                {
                    m_messenger.Print("deleting " + outFCName);
                    ds.Delete();
                }
            }
            catch
            {
                m_messenger.Print(outFCName + " does not exist, so no need to delete");
            }

            // The input's field set is cloned, so adding PctChange leaves the source class's
            // fields untouched.
            IFieldsEdit fieldsEdit = ((IClone)inFC.Fields).Clone() as IFieldsEdit;
            if (inFC.FindField("PctChange") == -1)
                fieldsEdit.AddField(MakeField("PctChange", esriFieldType.esriFieldTypeDouble));

            IFeatureClass outFC = fws.CreateFeatureClass(
                outFCName,
                fieldsEdit,
                null,
                null,
                esriFeatureType.esriFTSimple,
                inFC.ShapeFieldName,
                string.Empty);

            return outFC;
        }

        private static IField MakeField(string name, esriFieldType fldType)
        {
            IFieldEdit field = new FieldClass();
            field.Name = name;
            field.Type = fldType;
            return field;
        }

        /// <summary>
        /// One static instance is shared by every call. Smooth assigns it, and all helpers,
        /// including the public MakeFieldOutline and CreateFC, use it without checking.
        /// </summary>
        private static Messenger m_messenger = null;
    }

}
