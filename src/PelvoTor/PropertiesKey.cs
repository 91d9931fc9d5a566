/*
 * A dictionary key built from a tab name, copied from a null-terminated native character string,
 * and a flag. Two keys are equal when their names match ignoring case and their flags are equal.
 * The hash uses the same case-insensitive comparer, so equal keys always hash alike.
 */
using System;

namespace PelvoTor
{
    internal class PropertiesKey : IEquatable<PropertiesKey>
    {
        public unsafe PropertiesKey(char* tab_name, bool adjust_tab_names)
        {
            // The string constructor copies the characters, so the native buffer need not outlive
            // the key.
            this.tabName = new string(tab_name);
            this.adjust_tab_names = adjust_tab_names;
        }

        public string TabName { get => tabName; }

        public override bool Equals(object other)
        {
            if (other is PropertiesKey pk)
                return Equals(pk);

            return false;
        }

        public virtual bool Equals(PropertiesKey other)
        {
            if (!this.tabName.Equals(other.tabName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return this.adjust_tab_names == other.adjust_tab_names;
        }

        public override int GetHashCode()
        {
            int hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(this.tabName);
            if (this.adjust_tab_names)
            {
                // Setting these bits only changes the hash when the flag is true. Keys that differ
                // only in the flag may still collide, and Equals then tells them apart.
                hashCode = hashCode | unchecked((int)0x9E3779B1);
            }

            return hashCode;
        }

        private string tabName;
        private bool adjust_tab_names;
    }
}
