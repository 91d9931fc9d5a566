using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    /// <summary>
    /// The states of the export that runs now: its state dictionary, its progress and its
    /// warnings. Reset releases them once the export is over.
    /// </summary>
    public class ExporterStates
    {
        public static RevitProgress GetProgress()
        {
            return theStates.m_progress;
        }

        public static void SetProgress(RevitProgress progress)
        {
            (theStates.m_progress as IDisposable)?.Dispose();
            theStates.m_progress = progress;
        }

        public static StateDictionary GetStates()
        {
            return theStates.m_states;
        }

        public static void SetStates(StateDictionary states)
        {
            theStates.m_states?.Dispose();
            theStates.m_states = states;
        }

        public static IEnumerable<RevitWarning> GetWarnings()
        {
            return theStates.m_warnings.Warnings();
        }

        public static void AddWarning(string message, Element element)
        {
            theStates.m_warnings.AddWarning(message, element);
        }

        public static void Reset()
        {
            SetProgress(null);
            SetStates(null);
            theStates.m_warnings.ClearWarnings();
        }

        private ExporterStates()
        {
            m_warnings = new RevitWarnings();
        }

        private static ExporterStates theStates = new ExporterStates();

        private RevitProgress m_progress;
        private StateDictionary m_states;
        private RevitWarnings m_warnings;
    }

    /// <summary>
    /// Default: an element's own group or the composite holding an instance's geometry;
    /// Instance: an element or instance group that may share its content; Layer: a level layer.
    /// </summary>
    public enum GroupTreeType
    {
        Default,
        Instance,
        Layer
    }

    /// <summary>
    /// How a room relates to an element: the room the element stands in, the rooms a door or
    /// window leads from and to, or a room the element bounds.
    /// </summary>
    public enum RoomRelation
    {
        InRoom,
        FromRoom,
        ToRoom,
        AroundRoom
    }

    /// <summary>
    /// A map from elements to owned values; disposing the map disposes the values.
    /// </summary>
    public interface IElementMap<T> : IEnumerable<T>, IDisposable where T : IDisposable
    {
        void Add(Element ele, T val);
        void Add(ElementId eleId, Document doc, T val);
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean TryGetValue(Element ele, ref T val);
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean TryGetValue(ElementId eleId, Document doc, ref T val);
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean Contains(Element ele);
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean Contains(ElementId eleId, Document doc);
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean Any();
    }
}
