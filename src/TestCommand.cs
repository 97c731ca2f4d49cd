/*
 * ArcMap command exposed to COM whose constructor sets its caption and whose click handler shows
 * any exception message in a message box.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Carto;

namespace TALTATIA.Smoothing
{
    /// <summary>
    /// COM registration identifies the command by this Guid and ProgId.
    /// </summary>
    [Guid("12e116ac-0e57-4d8e-bc2a-82c4d132fe77")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("TALTATIA.Smoothing.TestCommand")]
    public sealed class TestCommand : BaseCommand
    {
        public TestCommand()
        {
            base.m_category = ""; //localizable text 
            base.m_caption = "TestCommand";  //localizable text 
            base.m_message = "";  //localizable text 
            base.m_toolTip = "";  //localizable text 
            base.m_name = "";   //unique id, non-localizable (e.g. "MyCategory_ArcMapCommand")
        }


        /// <summary>
        /// The hook passed in is not stored.
        /// </summary>
        public override void OnCreate(object hook)
        {
        }

        public override void OnClick()
        {
            try
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
