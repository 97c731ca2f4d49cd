using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace TALTATIA.Smoothing
{
    /// <summary>
    /// Summary description for DockableWindow1Command.
    /// </summary>
    [ProgId("TALTATIA.Smoothing.CommandDockableWindow1Command")]
    [Guid("db0b6f21-c47f-480a-b4e6-3941900e8d78")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DockableWindow1Command : BaseCommand
    {
        /// <summary>
        /// Must match the GUID of the dockable window registered in ArcMap, or GetDockableWindow
        /// returns nothing.
        /// </summary>
        private const string DockableWindowGuid = "{0657681c-6be8-418d-8d15-339836d8e927}";
        private IApplication m_application;
        private IDockableWindow m_dockableWindow;
        #region COM Registration Function(s)
        [ComRegisterFunction, ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction, ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Registers the command in the ArcMap command category under its CLSID key.
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion

        public DockableWindow1Command()
        {
            base.m_category = "DeveloperTemplate"; //localizable text 
            base.m_caption = "Show/Hide Window";  //localizable text
            base.m_message = "Command toggles dockable window visibility (C#)";  //localizable text
            base.m_toolTip = "Toggle Dockable Window (C#)";  //localizable text
            base.m_name = "DeveloperTemplate_DockableWindow1Command";   //unique id, non-localizable (e.g."MyCategory_MyCommand")

            try
            {
                string bitmapResourceName = GetType().Name + ".bmp";
                base.m_bitmap = new Bitmap(GetType(), bitmapResourceName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

        #region Overriden Class Methods

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            // A hook that is not an IApplication leaves m_application null, which disables the
            // command below.
            if (hook != null)
                m_application = hook as IApplication;

            //Disable if it is not ArcMap
            if (m_application != null)
            {
                SetupDockableWindow();
                // Enabled only when the window with the GUID above was found.
                m_enabled = m_dockableWindow != null;
            }
            else
                m_enabled = false;
        }

        /// <summary>
        /// Occurs when this command is clicked
        /// </summary>
        public override void OnClick()
        {
            // Clicks do nothing when no window was found.
            if (m_dockableWindow == null)
                return;

            if (m_dockableWindow.IsVisible())
                m_dockableWindow.Show(false);
            else
                m_dockableWindow.Show(true);

            // Read back after Show so the check mark reflects the window's actual state.
            m_checked = m_dockableWindow.IsVisible();
        }

        public override bool Checked
        {
            get
            {
                // Asks the window on each query, so closing it elsewhere also clears the check
                // mark.
                return m_dockableWindow != null ? m_dockableWindow.IsVisible() : false;
            }
        }

        #endregion

        #region Private Methods
        void SetupDockableWindow()
        {
            if (m_dockableWindow == null)
            {
                // The application is cast to the window manager; in any other host the window
                // stays null.
                IDockableWindowManager windowManager = m_application as IDockableWindowManager;

                if (windowManager != null)
                {
                    UID windowId = new ESRI.ArcGIS.esriSystem.UIDClass();
                    windowId.Value = DockableWindowGuid;
                    m_dockableWindow = windowManager.GetDockableWindow(windowId);
                }
            }
        }
        #endregion
    }
}
