using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;

namespace TALTATIA.Smoothing
{
    /// <summary>
    /// The dockable window that DockableWindow1Command shows and hides. Its GUID is the one the
    /// command asks the window manager for.
    /// </summary>
    [Guid("0657681c-6be8-418d-8d15-339836d8e927")]
    [ProgId("TALTATIA.Smoothing.DockableWindow1")]
    public class DockableWindow1 : UserControl, IDockableWindowDef
    {
        #region COM Registration Function(s)
        [ComRegisterFunction, ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Registers the window in the ArcMap dockable window category under its CLSID key.
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxDockableWindows.Register(regKey);
        }

        [ComUnregisterFunction, ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxDockableWindows.Unregister(regKey);
        }
        #endregion

        /// <summary>
        /// The window shows nothing but itself, so there is nothing to set up.
        /// </summary>
        public void OnCreate(object hook)
        {
        }

        public int ChildHWND
        {
            get { return this.Handle.ToInt32(); }
        }
    }
}
