// Stand-in for ArcGIS Desktop's system library (ESRI.ArcGIS.esriSystem): arrays, UIDs, names,
// cloning, cancel tracking and progress, with only the members that the plug-in and its host call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriProductCode { esriProductCodeEngine = 1 }

    public interface IClone { IClone Clone(); }

    public interface IName { object Open(); }

    public interface UID { object Value { get; set; } }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }

    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
    }

    public class ArrayClass : IArray
    {
        protected readonly List<object> m_items = new List<object>();
        public int Count { get { return m_items.Count; } }
        public object get_Element(int index) { return m_items[index]; }
        public void Add(object unk) { m_items.Add(unk); }
    }

    public interface ITrackCancel
    {
        bool CancelOnKeyPress { get; set; }
        bool CancelOnClick { get; set; }
        bool Continue();
    }

    /// <summary>Nothing here cancels a run, so Continue is always true.</summary>
    public class CancelTracker : ITrackCancel
    {
        public bool CancelOnKeyPress { get; set; }
        public bool CancelOnClick { get; set; }
        public bool Continue() { return true; }
    }

    public interface IStepProgressor
    {
        int MaxRange { get; set; }
        int Position { get; set; }
    }
}
