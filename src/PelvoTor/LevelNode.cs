using Autodesk.Revit.DB;

namespace PelvoTor
{
    /// <summary>
    /// Pairs a native group with an elevation so that level nodes can be sorted.
    /// </summary>
    class LevelNode
    {
        public NativeGroup node;
        public double elevation;

        public LevelNode(NativeGroup node)
        {
            this.node = node;
            // An unset elevation starts at the lowest double, so it sorts before every real
            // elevation.
            this.elevation = double.MinValue;
        }

        public static int OrderByElevation(LevelNode a, LevelNode b)
        {
            // Compares the sign of the difference rather than casting it to int. Example: 3.5 and
            // 1.0 give 1; two unset nodes give 0.
            double delta = a.elevation - b.elevation;
            if (delta > 0.0)
            {
                return 1;
            }
            else if (delta < 0.0)
            {
                return -1;
            }
            return 0;
        }
    }
}
