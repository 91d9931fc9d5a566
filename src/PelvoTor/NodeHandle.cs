/*
 * Owns an 8-byte native cell that holds a reference created from another node's handle, and
 * destroys that reference and frees the cell on Dispose.
 */
using System;

namespace PelvoTor
{
   internal class NodeHandle : IDisposable
   {
      unsafe private LcNwcNode* m_data;

      #region IDisposable Members

      protected virtual void Dispose(bool disposing)
      {
         ReleaseNode();
      }

      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      #endregion

      /// <summary>
      /// Destroys the referenced node before freeing the cell, then sets the field to null so a
      /// second Dispose does nothing.
      /// </summary>
      unsafe private void ReleaseNode()
      {
         LcNwcNode* pNode;
         if ((pNode = m_data) != null)
         {
            NativeMethods.LiNwcNodeDestroy(*(LcNwcNode__Handle**)pNode);
            NativeMethods.delete(pNode, 8UL);
            m_data = null;
         }
         GC.KeepAlive(this);
      }

      unsafe public LcNwcNode* Instance()
      {
         return m_data;
      }

      /// <summary>
      /// If the allocation returns null, the handle stays empty. The finally block frees the cell
      /// only when creating the reference threw before the cell was stored.
      /// </summary>
      unsafe public NodeHandle(LcNwcNode* obj)
      {
         LcNwcNode* z = (LcNwcNode*)NativeMethods.@new(8UL);
         bool created = false;
         LcNwcNode* v;
         try
         {
            if (z != null)
            {
               LcNwcNode__Handle* baseHandle = *(LcNwcNode__Handle**)obj;
               *(LcNwcNode__Handle**)z = NativeMethods.LiNwcNodeCreateRef(baseHandle);
               v = z;
            }
            else
            {
               v = null;
            }
            created = true;
         }
         finally
         {
            if (!created)
            {
               NativeMethods.delete(z, 8UL);
            }
         }
         m_data = v;
         GC.KeepAlive(this);
      }
   }
}
