/*
 * Routes progress, status text, cancel checks and map graphics either to a geoprocessing message
 * list and cancel tracker or to the ArcMap application, depending on which constructor built it.
 * Each method checks the fields its mode leaves null, so calls meant for the other mode do
 * nothing. Callers run InitProgress, then SetProgressPosition and Continue in their loop, and
 * HideProgressBar at the end.
 */
using System.Diagnostics;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Carto;

namespace TALTATIA.Smoothing {
    public class Messenger {
        private IApplication m_app;
        private ITrackCancel m_tc;
        private IGPMessages m_gpMsgs;
        private IStepProgressor m_prog;

        /// <summary>
        /// Geoprocessing mode: progress is shown only if the cancel tracker also implements
        /// IStepProgressor, and m_app stays null.
        /// </summary>
        public Messenger(IGPMessages msgs, ITrackCancel tc) {
            m_gpMsgs = msgs;
            m_tc = tc;
            if (m_tc != null)
                m_prog = m_tc as IStepProgressor;
        }

        /// <summary>
        /// ArcMap mode: a new CancelTracker stops on a key press but not on a click, and Print
        /// reaches only Debug output.
        /// </summary>
        public Messenger(IApplication app) {
            m_app = app;
            m_tc = new CancelTracker();
            m_tc.CancelOnKeyPress = true;
            m_tc.CancelOnClick = false;
            m_prog = m_app.StatusBar.ProgressBar as IStepProgressor;
        }

        public void InitProgress(string message, int min, int max, int step) {
            if (m_app != null)
                m_app.StatusBar.ShowProgressBar(message, min, max, step, true);
            SetProgressPosition(0);
        }
        public void SetProgressPosition(int i) {
            if (m_prog != null) {
                // Clamps only the upper end, so with MaxRange 100 a value of 150 sets Position
                // 100.
                if (i <= m_prog.MaxRange)
                    m_prog.Position = i;
                else
                    m_prog.Position = m_prog.MaxRange;
            }
        }
        public void Print(string s) {
            if (m_gpMsgs != null)
                m_gpMsgs.AddMessage(s);
            Debug.Print(s);
        }

        public void HideProgressBar() {
            if (m_app != null) {
                m_app.StatusBar.HideProgressBar();
            }
        }
        public void SetCaption(string title) {
            if (m_app != null) {
                m_app.Caption = title;
            }
            if (m_gpMsgs != null)
                m_gpMsgs.AddMessage(title);
        }

        /// <summary>
        /// With no tracker this returns false, so a loop polling it stops at once.
        /// </summary>
        public bool Continue() {
            if (m_tc != null)
                return m_tc.Continue();
            else
                return false;
        }

        /// <summary>
        /// Inserts the polygon at index 0 of the focus map's graphics and redraws the whole view.
        /// </summary>
        public void AddGraphic(IPolygon polygon) {
            if (m_app == null)
                return;
            IMxDocument document = m_app.Document as IMxDocument;

            IElement element = new PolygonElement();
            element.Geometry = polygon;
            IGraphicsContainer graphicsContainer = document.FocusMap as IGraphicsContainer;
            // add the element to the element collection
            graphicsContainer.AddElement(element, 0);
            ((IActiveView)document.FocusMap).Refresh();
        }
    }
}
