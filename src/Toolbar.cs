using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;

namespace TALTATIA.Smoothing
{
    /// <summary>
    /// Summary description for Toolbar.
    /// </summary>
    [Guid("2e3b9d93-3c6d-410a-8951-0c861d87c2ef")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("TALTATIA.Smoothing.Toolbar")]
    public sealed class Toolbar : BaseToolbar
    {
        #region Class Factory Component Category Registration function

        /// <summary>
        /// COM registration also places the toolbar in the ArcMap command bar category so ArcMap
        /// can list it.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComVisible(false)]
        [ComUnregisterFunction]
        static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces give literal braces, for example
            // HKEY_CLASSES_ROOT\CLSID\{2e3b...}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommandBars.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommandBars.Unregister(regKey);
        }

        #endregion


        public Toolbar()
        {
            // The ProgId must match the one declared on SmoothCommand, or the toolbar shows no
            // button.
            AddItem("TALTATIA.Smoothing.SmoothCommand");
        }

        #region Overriden Class Methods

        /// <summary>
        /// Gets the name by which ESRI Developer Network will identify this toolbar.
        /// </summary>
        /// <value>The name of the toolbar.</value>
        public override string Name
        {
            get
            {
                // Identifying name; changing it makes ArcMap treat this as a different toolbar.
                return "TALTATIA Toolbar";
            }
        }

        /// <summary>
        /// Gets the caption which will be displayed to the end user when it is active.
        /// </summary>
        /// <value>The caption of the toolbar.</value>
        public override string Caption
        {
            get
            {
                return "TALTATIA Smoothing Tools";
            }
        }

      
        #endregion
    }
}
