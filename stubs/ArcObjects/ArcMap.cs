// Stand-in for ArcGIS Desktop's ArcMap (ESRI.ArcGIS.Framework, .ArcMapUI, .Carto, .Catalog, .CatalogUI):
// the application with its document, focus map, status bar, toolbars, commands and dockable windows,
// and Catalog's save dialog. It is a plain stand-in for the host program, not a rebuild of it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Framework
{
    public interface IDocument { }
    public interface IStatusBar
    {
        IStepProgressor ProgressBar { get; }
        void ShowProgressBar(string message, int min, int max, int step, bool onePanel);
        void HideProgressBar();
    }
    public interface IApplication
    {
        IDocument Document { get; }
        IStatusBar StatusBar { get; }
        string Caption { get; set; }
        int hWnd { get; }
    }
    public interface IMouseCursor { void SetCursor(object cursor); }
    public interface IDockableWindow { bool IsVisible(); void Show(bool show); }
    public interface IDockableWindowManager { IDockableWindow GetDockableWindow(UID id); }
    public interface IDockableWindowDef { void OnCreate(object hook); int ChildHWND { get; } }

    /// <summary>Plain stand-in: the mouse cursor is left as it is.</summary>
    public class MouseCursorClass : IMouseCursor
    {
        public void SetCursor(object cursor) { }
    }

    /// <summary>The status bar writes its messages to the console; it is its own progress bar.</summary>
    public class StatusBarClass : IStatusBar, IStepProgressor
    {
        public int MaxRange { get; set; }
        public int Position { get; set; }
        public IStepProgressor ProgressBar { get { return this; } }

        /// <summary>
        /// The min and step arguments are ignored and Position is not reset, so a bar shown a
        /// second time keeps its old position; ArcMap's status bar sets all three and draws a real
        /// bar.
        /// </summary>
        public void ShowProgressBar(string message, int min, int max, int step, bool onePanel)
        {
            MaxRange = max;
            Console.WriteLine("status: " + message);
        }

        public void HideProgressBar() { }
    }

    /// <summary>ArcMap with one map. At start it creates the registered toolbars and their items by
    /// ProgId, and the registered commands, and calls OnCreate(itself) on each command.</summary>
    public class ArcMapApplication : IApplication, IMxApplication, IDockableWindowManager
    {
        private string m_caption;
        public readonly Dictionary<BaseToolbar, List<BaseCommand>> Toolbars = new Dictionary<BaseToolbar, List<BaseCommand>>();
        public readonly List<BaseCommand> Commands = new List<BaseCommand>();

        public ArcMapApplication(MapClass map)
        {
            Document = new MxDocumentClass { FocusMap = map };
            StatusBar = new StatusBarClass();
            foreach (string key in MxCommandBars.Keys)
            {
                BaseToolbar toolbar = (BaseToolbar)ComRegistry.Create(key);
                Toolbars.Add(toolbar, toolbar.Items.ConvertAll(progId => Start(ComRegistry.Create(progId))));
            }
            foreach (string key in MxCommands.Keys)
                Commands.Add(Start(ComRegistry.Create(key)));
        }

        private BaseCommand Start(object command)
        {
            ((BaseCommand)command).OnCreate(this);
            return (BaseCommand)command;
        }

        public IDocument Document { get; private set; }
        public IStatusBar StatusBar { get; private set; }
        /// <summary>
        /// This is always 0, where ArcMap gives the handle of its main window.
        /// </summary>
        public int hWnd { get { return 0; } }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; Console.WriteLine("caption: " + value); }
        }

        /// <summary>Creates the dockable window registered with that GUID and hosts its control in a form.</summary>
        public IDockableWindow GetDockableWindow(UID id)
        {
            string key = MxDockableWindows.Keys.Find(k => k.EndsWith(id.Value.ToString(), StringComparison.OrdinalIgnoreCase));
            if (key == null)
                return null;
            IDockableWindowDef definition = (IDockableWindowDef)ComRegistry.Create(key);
            definition.OnCreate(this);
            Form form = new Form();
            Control child = Control.FromHandle(new IntPtr(definition.ChildHWND));
            child.Dock = DockStyle.Fill;
            form.Controls.Add(child);
            // Each call creates a new definition and form, so two calls for one GUID give two
            // separate windows; ArcMap returns the one window it keeps for that GUID.
            return new DockableWindow(form);
        }

        private class DockableWindow : IDockableWindow
        {
            private readonly Form m_form;
            public DockableWindow(Form form) { m_form = form; }
            public bool IsVisible() { return m_form.Visible; }
            public void Show(bool show) { m_form.Visible = show; }
        }
    }
}

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication { }
    public interface IMxDocument { IMap FocusMap { get; } }

    public class MxDocumentClass : ESRI.ArcGIS.Framework.IDocument, IMxDocument
    {
        public IMap FocusMap { get; internal set; }
    }
}

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer { string Name { get; } }
    public interface IFeatureLayer : ILayer { IFeatureClass FeatureClass { get; } }
    public interface IFeatureSelection { ISelectionSet SelectionSet { get; } }
    public interface IMap { ILayer get_Layer(int index); }
    public interface IElement { IGeometry Geometry { get; set; } }
    public interface IGraphicsContainer { void AddElement(IElement element, int zorder); }
    public interface IActiveView { void Refresh(); }

    public class FeatureLayerClass : IFeatureLayer, IFeatureSelection
    {
        private readonly SelectionSetClass m_selection = new SelectionSetClass();
        public string Name { get; set; }
        public IFeatureClass FeatureClass { get; set; }
        public ISelectionSet SelectionSet { get { return m_selection; } }
    }

    public class PolygonElement : IElement
    {
        public IGeometry Geometry { get; set; }
    }

    /// <summary>The layers by index and the graphics drawn on the map.</summary>
    public class MapClass : IMap, IGraphicsContainer, IActiveView
    {
        public readonly List<ILayer> Layers = new List<ILayer>();
        public readonly List<IElement> Elements = new List<IElement>();
        public ILayer get_Layer(int index) { return Layers[index]; }
        public void AddElement(IElement element, int zorder) { Elements.Add(element); }
        /// <summary>
        /// Nothing is redrawn here, unlike ArcMap's view, which repaints the map.
        /// </summary>
        public void Refresh() { }
    }
}

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObject { string FullName { get; } }
    public interface IGxObjectFilter { }

    public class GxFilterFeatureClassesClass : IGxObjectFilter { }
}

namespace ESRI.ArcGIS.CatalogUI
{
    public interface IGxDialog
    {
        string Name { get; set; }
        IGxObject FinalLocation { get; }
        bool DoModalSave(int parentHWnd);
    }
    public interface IGxObjectFilterCollection { void RemoveAllFilters(); void AddFilter(IGxObjectFilter filter, bool defaultFilter); }

    /// <summary>Catalog's save dialog: the folder is read from standard input; an empty line or the
    /// end of input is Cancel.</summary>
    public class GxDialogClass : IGxDialog, IGxObjectFilterCollection
    {
        public string Name { get; set; }
        public IGxObject FinalLocation { get; private set; }
        public void RemoveAllFilters() { }
        /// <summary>
        /// Filters are ignored, so the dialog accepts any folder, where Catalog's dialog offers
        /// only what the filters allow.
        /// </summary>
        public void AddFilter(IGxObjectFilter filter, bool defaultFilter) { }

        public bool DoModalSave(int parentHWnd)
        {
            Console.Write("Save " + Name + " in folder: ");
            string folder = Console.ReadLine();
            if (string.IsNullOrEmpty(folder))
                return false;
            FinalLocation = new GxFolder { FullName = folder };
            return true;
        }

        private class GxFolder : IGxObject
        {
            public string FullName { get; set; }
        }
    }
}
