/*
 * Tracks export progress as one value from 0 to 1 by nesting sub-operations, each owning a slice
 * of its parent's slice. BeginSubOp saves the current start, share and label on a stack and opens
 * a new slice at the current value. SetProgress maps a local 0-to-1 value into the open slice.
 * EndSubOp jumps to the end of that slice and restores the parent's frame. Each begin, end, label
 * or progress change raises Changed, while the keep-going flag is only stored for the caller to
 * poll.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    /// <summary>
    /// Progress of one export. Sub-operations take a share of their parent's range; the value set
    /// inside one (0 to 1) is mapped into that share. Changed fires on every change, and a handler
    /// may stop the export by SetKeepGoing(false).
    /// </summary>
    public class ExportProgress : RevitProgress
    {
        private struct SubOp
        {
            public double start;
            public double share;
            public string label;
        }

        private Stack<SubOp> m_ops = new Stack<SubOp>();
        private double m_start = 0.0;
        private double m_share = 1.0;
        private double m_value = 0.0;
        private string m_label = "";
        private bool m_keepGoing = true;

        public event Action<ExportProgress> Changed;

        public double Value
        {
            get { return m_value; }
        }

        public string Label
        {
            get { return m_label; }
        }

        public override unsafe void BeginSubOp(float percent, Char* msg)
        {
            m_ops.Push(new SubOp { start = m_start, share = m_share, label = m_label });
            m_start = m_value;
            // Shares multiply down the stack: a percent of 0.5 opened inside a share of 0.4 gives
            // this sub-operation 0.2 of the whole range.
            m_share = m_share * percent;
            if (msg != null)
                m_label = new string(msg);
            Raise();
        }

        public override void EndSubOp()
        {
            // Stack.Pop throws InvalidOperationException when EndSubOp runs without a matching
            // BeginSubOp.
            SubOp op = m_ops.Pop();
            m_value = m_start + m_share;
            m_start = op.start;
            m_share = op.share;
            m_label = op.label;
            Raise();
        }

        public override void SetProgressLabel(String str)
        {
            m_label = str;
            Raise();
        }

        public override void SetProgress(double val)
        {
            // Worked example: start 0.3, share 0.2 and val 0.5 give 0.3 + 0.2 × 0.5 = 0.4. A val
            // below 0 or above 1 is clamped first, so the value never leaves the slice.
            m_value = m_start + m_share * Math.Min(Math.Max(val, 0.0), 1.0);
            Raise();
        }

        public override void SetKeepGoing([MarshalAs(UnmanagedType.U1)] Boolean going)
        {
            m_keepGoing = going;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean GetKeepGoing()
        {
            return m_keepGoing;
        }

        private void Raise()
        {
            Changed?.Invoke(this);
        }
    }
}
