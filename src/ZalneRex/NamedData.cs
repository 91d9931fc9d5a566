/*
 * Carries one exported property value: a public display name, an internal name, a pointer to
 * native data, its insertion order, the Revit parameter or parameter group it came from, and
 * assigned and custom flags. Clone and SetParamGroup adjust these fields, and Dispose releases the
 * native data.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    public partial class NamedData : IDisposable
    {
        public string m_public_name;
        public string m_private_name;
        public unsafe NativeNwcData* m_data;
        public int m_prop_order;
        public BuiltInParameter m_param;
        public BuiltInParameterGroup m_paramGroup;
        public bool m_assigned;
        public bool m_custom;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public unsafe NamedData()
        {
            m_data = null;
        }

        /// <summary>
        /// The copy gets the same names, data pointer, parameter and group, but m_prop_order,
        /// m_assigned and m_custom keep their default values.
        /// </summary>
        public unsafe NamedData Clone()
        {
            NamedData result
                = new NamedData(m_public_name, m_private_name, m_data, null);
            result.m_param = m_param;
            result.m_paramGroup = m_paramGroup;
            return result;
        }

        public void SetParamGroup(BuiltInParameterGroup paramGroup)
        {            
            // Resetting the parameter to INVALID leaves the group as the only link to Revit.
            m_param = BuiltInParameter.INVALID;
            m_paramGroup = paramGroup;
        }

        /// <summary>
        /// Static form that can be passed as a sort key.
        /// </summary>
        public static int GetOrder(NamedData d)
        {
            return d.m_prop_order;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseData();
        }
        /// <summary>
        /// IDisposable interface implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }   
}
