// Stand-in for ArcGIS Desktop's .NET ADF (ESRI.ArcGIS.ADF, .BaseClasses, .CATIDs) and for regasm and
// the registry: component categories keep the keys registered in them, and ComRegistry creates a
// registered class from its key or ProgId.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.ADF
{
    public static class ComReleaser
    {
        /// <summary>Releases a COM object; anything else is left to the garbage collector.</summary>
        public static void ReleaseCOMObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.FinalReleaseComObject(o);
        }
    }
}

namespace ESRI.ArcGIS.ADF.CATIDs
{
    public abstract class ComponentCategory<T>
    {
        public static readonly List<string> Keys = new List<string>();
        public static void Register(string regKey) { if (!Keys.Contains(regKey)) Keys.Add(regKey); }
        public static void Unregister(string regKey) { Keys.Remove(regKey); }
    }

    public sealed class MxCommands : ComponentCategory<MxCommands> { }
    public sealed class MxCommandBars : ComponentCategory<MxCommandBars> { }
    public sealed class MxDockableWindows : ComponentCategory<MxDockableWindows> { }
    public sealed class GPFunctionFactories : ComponentCategory<GPFunctionFactories> { }

    /// <summary>Regasm's part and the registry's: classes found by their [Guid] or [ProgId].</summary>
    public static class ComRegistry
    {
        private static readonly List<Assembly> m_assemblies = new List<Assembly>();

        /// <summary>Calls each [ComRegisterFunction] of the assembly, as regasm does.</summary>
        public static void Register(Assembly assembly)
        {
            if (m_assemblies.Contains(assembly))
                return;
            m_assemblies.Add(assembly);
            foreach (Type t in assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.IsDefined(typeof(ComRegisterFunctionAttribute), false))
                    {
                        bool byKey = m.GetParameters()[0].ParameterType == typeof(string);
                        m.Invoke(null, new object[] { byKey ? (object)string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", t.GUID) : t });
                    }
        }

        /// <summary>Creates the registered class whose key ("...\{guid}") or ProgId is given.</summary>
        public static object Create(string keyOrProgId)
        {
            foreach (Assembly a in m_assemblies)
                foreach (Type t in a.GetTypes())
                {
                    ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
                    bool byGuid = t.IsDefined(typeof(GuidAttribute), false)
                        && keyOrProgId.EndsWith("{" + t.GUID + "}", StringComparison.OrdinalIgnoreCase);
                    if (byGuid || (progId != null && progId.Value == keyOrProgId))
                        return Activator.CreateInstance(t);
                }
            throw new COMException("Class not registered: " + keyOrProgId);
        }
    }
}

namespace ESRI.ArcGIS.ADF.BaseClasses
{
    public abstract class BaseCommand
    {
        protected string m_category;
        protected string m_caption;
        protected string m_message;
        protected string m_toolTip;
        protected string m_name;
        protected Bitmap m_bitmap;
        protected bool m_enabled = true;
        protected bool m_checked;

        public virtual string Caption { get { return m_caption; } }
        public virtual bool Enabled { get { return m_enabled; } }
        public virtual bool Checked { get { return m_checked; } }
        public abstract void OnCreate(object hook);
        public virtual void OnClick() { }
    }

    public abstract class BaseToolbar
    {
        /// <summary>The ProgIds of the toolbar's items, in order.</summary>
        public readonly List<string> Items = new List<string>();
        protected void AddItem(string progId) { Items.Add(progId); }
        public abstract string Name { get; }
        public abstract string Caption { get; }
    }
}
