/*
 * Adds an ArcMap command that smooths well buffer outlines, taking its inputs from the current
 * map's layer order. OnCreate stores the application and enables the command only inside ArcMap.
 * OnClick checks that the focus map's first layer is a point layer with the required fields, and
 * reads the selected feature IDs of the second layer. It then asks the user where to save the
 * result and passes everything to Util.Smooth. Any exception along this path is shown in a message
 * box rather than passed back to the host.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.CatalogUI;
using System.Collections.Generic;

namespace TALTATIA.Smoothing
{
    /// <summary>
    /// Summary description for SmoothCommand.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("43048cf6-3388-47f7-8b0f-9ef2599744f7")]
    [ProgId("TALTATIA.Smoothing.SmoothCommand")]
    public sealed class SmoothCommand : BaseCommand
    {
        #region COM Registration Function(s)
        [ComRegisterFunction,ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction,ComVisible(false)]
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
            // The doubled braces in the format string produce literal braces, so a GUID of
            // 43048cf6-... gives HKEY_CLASSES_ROOT\CLSID\{43048cf6-...}, the CLSID key under which
            // the command is listed in the ArcMap command category.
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

        /// <summary>
        /// Set from the hook in OnCreate; OnClick uses it to reach the map document and to pass the
        /// main window handle to the save dialog.
        /// </summary>
        private IApplication m_application;

        public SmoothCommand()
        {
            base.m_category = "TALTATIA"; //localizable text 
            base.m_caption = "Smooth";  //localizable text
            base.m_message = "";  //localizable text
            base.m_toolTip = "Smooth the Outline";  //localizable text
            base.m_name = "TALTATIA_SmoothCommand";   //unique id, non-localizable (e.g."MyCategory_MyCommand")

            try
            {
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

       
        /// <summary>
        /// Only an IMxApplication host enables the command, so in other ArcGIS applications it
        /// stays greyed out even though m_application may still be set.
        /// </summary>
        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            m_application = hook as IApplication;

            //Disable if it is not ArcMap
            if (hook is IMxApplication)
                m_enabled = true;
            else
                m_enabled = false;
        }

    
        /// <summary>
        /// Layer order is the contract here: index 0 is the well point layer and index 1 is the
        /// buffer layer.
        /// </summary>
        public override void OnClick()
        {
            try
            {
                ESRI.ArcGIS.Framework.IMouseCursor cursor = new ESRI.ArcGIS.Framework.MouseCursorClass();
                cursor.SetCursor(2);

                IMxDocument pMxDoc = (IMxDocument)m_application.Document;

                IFeatureLayer wellLayer = pMxDoc.FocusMap.get_Layer(0) as IFeatureLayer;
               
                // Any geometry other than points, such as lines or polygons, stops the command
                // before any dialog is shown.
                if ( wellLayer.FeatureClass.ShapeType  != esriGeometryType.esriGeometryPoint)
                {
                    throw new Exception("first layer must be a point layer");
                }
                // Both field names must exist on the well layer's feature class.
                string[] fields = new string[]{ "buffer","field"};

                foreach( string field in fields ) { 
                    // FindField returns -1 when a name is absent, so the first missing field
                    // produces an error message that names both the field and the layer.
                    if (wellLayer.FeatureClass.FindField(field) == -1)
                    {
                        throw new Exception("field " + field + " not found on " + wellLayer.Name + " layer");
                    }
                }
                
                IFeatureLayer wellBuffLayer = pMxDoc.FocusMap.get_Layer(1) as IFeatureLayer;
                // The selected IDs of the buffer layer are collected here and handed to
                // Util.Smooth.
                List<int> bufScreenIDs =  Util.GetSelection(wellBuffLayer);

                //Ask user for where to store new shape
                IGxDialog pGxDialog; //ArcCatalog Browse Gui Dialog
                IGxObjectFilterCollection pFilterCol; //Catalog filter collection
                pGxDialog = new GxDialogClass();
                pFilterCol = (IGxObjectFilterCollection)pGxDialog;
                pFilterCol.RemoveAllFilters();
                // Passing true makes the feature class filter the dialog's default, and it is the
                // only filter, because RemoveAllFilters runs first.
                pFilterCol.AddFilter(new GxFilterFeatureClassesClass(), true);

                // Suggests a default name built from the well feature class alias; for example, an
                // alias of Wells gives Wells_smu.shp.
                pGxDialog.Name = wellLayer.FeatureClass.AliasName + "_smu.shp";
                bool success = pGxDialog.DoModalSave(m_application.hWnd);
                // Cancelling the save dialog ends the click quietly, without writing anything.
                if (!success) return;

                // Joins the chosen folder and name; for example, a location of D:\out and a name
                // of Wells_smu.shp gives D:\out\Wells_smu.shp.
                string outpath = pGxDialog.FinalLocation.FullName + "\\" + pGxDialog.Name;

                // Util.Smooth returns the number of outlines it wrote, and that number is reported
                // to the user.
                int built = Util.Smooth(wellLayer.FeatureClass, wellBuffLayer.FeatureClass, outpath, bufScreenIDs, m_application);
                System.Windows.Forms.MessageBox.Show(built + " smoothed field outlines written to " + outpath);
            }
            catch ( Exception err)
            {
                // The stack trace is shown together with the message.
                System.Windows.Forms.MessageBox.Show(err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }

    }
}
