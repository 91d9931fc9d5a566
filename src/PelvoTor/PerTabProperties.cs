/*
 * A dictionary from tab keys to property sets that owns its contents: disposing it disposes every
 * non-null PropertySet value, and every key that implements IDisposable. Both Dispose paths do the
 * same release. Entries are not removed afterwards, so the dictionary still holds the disposed
 * sets.
 */
using System;
using System.Collections.Generic;

namespace PelvoTor
{
    [System.Reflection.DefaultMember("Item")]
    class PerTabProperties : Dictionary<PropertiesKey, PropertySet>, IDisposable
    {
        public PerTabProperties()
        {
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Destroy()
        {
            Release();
        }

        /// <summary>
        /// Disposes each value and key in place without changing the dictionary.
        /// </summary>
        private void Release()
        {
            IDisposable dispose;
            KeyValuePair<PropertiesKey, PropertySet> entry;
            
            foreach (KeyValuePair<PropertiesKey, PropertySet> keyValuePair in this)
            {
                entry = keyValuePair;
                if (entry.Value != null)
                {
                    ((IDisposable)entry.Value).Dispose();
                }
                dispose = entry.Key as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
                return;
            }

            this.Release();
        }
    }
}
