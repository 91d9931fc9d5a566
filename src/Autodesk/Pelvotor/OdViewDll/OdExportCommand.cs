/*
 * A static list of command strings, created on the first AddCommand and dropped by ClearCommands.
 * Count reports 0 while there is no list.
 */
using System.Collections.Generic;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class OdExportCommand
    {
        static public int Count
        {
            get
            {
                return commands==null ? 0 : commands.Count;
            }
        }

        public static string get_Command(int pos)
        {
            // pos must lie in 0 to Count-1 of a list built by AddCommand.
            return commands[pos];
        }

        public static void AddCommand(string command)
        {
            if (commands == null)
                commands = new List<string>();

            commands.Add(command);
        }

        public static void ClearCommands()
        {
            commands = null;
        }

        private static List<string> commands = null;
    }
}
