/*
 * Owns three native objects for one material: a material, an Autodesk material and a property
 * attribute. Each lives in an 8-byte heap cell that stores the handle returned by its create call,
 * and the field keeps the cell's address. The constructor allocates and fills the three cells;
 * ReleaseResources destroys each handle with LiNwcAttributeDestroy, frees its cell and nulls the
 * field. The accessors return the raw cell pointers, which GroupTree wraps in its own handles,
 * while this object still frees them on Dispose. SetId stores a name and numeric id alongside.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    public partial class MaterialData : IDisposable
    {
        /// <summary>
        /// Each cell follows the same pattern: if the create call throws, flag stays false and the
        /// finally block frees the cell so it does not leak; if allocation returns null, the field
        /// is set to null and nothing is freed.
        /// </summary>
        public unsafe MaterialData()
        {
            LcNwcMaterial* material = (LcNwcMaterial*) Module1.@new(8UL);
            Boolean flag = false;
            try
            {
                if (material != null)
                {
                    *((long*) material) = Module1.LiNwcMaterialCreate();
                    flag = true;
                    this.m_material = material;
                }
                else
                {
                    this.m_material = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete((void*) material, 8UL);
                }
            }
            LcNwcAutodeskMaterial* adskMaterial = (LcNwcAutodeskMaterial*) Module1.@new(8UL);
            flag = false;
            try
            {
                if (adskMaterial != null)
                {
                    *((long*) adskMaterial) = Module1.LiNwcAutodeskMaterialCreate();
                    flag = true;
                    this.m_adsk_material = adskMaterial;
                }
                else
                {
                    this.m_adsk_material = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete((void*) adskMaterial, 8UL);
                }
            }
            LcNwcPropertyAttribute* propAttribute = (LcNwcPropertyAttribute*) Module1.@new(8UL);
            flag = false;
            try
            {
                if (propAttribute != null)
                {
                    *((long*) propAttribute) = Module1.LiNwcPropertyAttributeCreate();
                    flag = true;
                    this.m_prop_attribute = propAttribute;
                }
                else
                {
                    this.m_prop_attribute = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete((void*) propAttribute, 8UL);
                }
            }
            // These values hold until SetId is called.
            this.m_name = "";
            this.m_id = 0;
            GC.KeepAlive(this);
        }

        private void DisposeCore()
        {
            this.ReleaseResources();
        }

        /// <summary>
        /// Each pointer is checked, its handle destroyed, its cell freed and the field nulled, so a
        /// second call skips all three.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            LcNwcMaterial* material = this.m_material;
            if (material != null)
            {
                Module1.LiNwcAttributeDestroy(*((long*) material));
                Module1.delete((void*) material, 8UL);
                this.m_material = null;
            }
            LcNwcAutodeskMaterial* mAdskMaterial = this.m_adsk_material;
            if (mAdskMaterial != null)
            {
                Module1.LiNwcAttributeDestroy(*((long*) mAdskMaterial));
                Module1.delete((void*) mAdskMaterial, 8UL);
                this.m_adsk_material = null;
            }
            LcNwcPropertyAttribute* mPropAttribute = this.m_prop_attribute;
            if (mPropAttribute != null)
            {
                Module1.LiNwcAttributeDestroy(*((long*) mPropAttribute));
                Module1.delete((void*) mPropAttribute, 8UL);
                this.m_prop_attribute = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// These three accessors give up no ownership; the pointers stay valid only until this
        /// object is disposed.
        /// </summary>
        public unsafe LcNwcMaterial* Material()
        {
            return this.m_material;
        }

        public unsafe LcNwcAutodeskMaterial* AdskMaterial()
        {
            return this.m_adsk_material;
        }

        public unsafe LcNwcPropertyAttribute* Properties()
        {
            return this.m_prop_attribute;
        }

        /// <summary>
        /// True only when the material cell exists and holds a nonzero handle; a create call that
        /// returned 0 gives false. The Autodesk material and property cells are not checked.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean IsValid()
        {
            LcNwcMaterial* mMaterial = this.m_material;
            Boolean valid = (mMaterial != null) && *((long*) mMaterial) != 0L;
            GC.KeepAlive(this);
            return valid;
        }

        /// <summary>
        /// A null or empty name keeps the previous name, but the id is always overwritten:
        /// SetId("", 5) keeps the name and sets the id to 5.
        /// </summary>
        public void SetId(String name, Int32 id)
        {
            if (!String.IsNullOrEmpty(name))
            {
                this.m_name = name;
            }
            this.m_id = id;
        }

        public String GetName()
        {
            return this.m_name;
        }

        public Int32 GetId()
        {
            return this.m_id;
        }

        /// <summary>
        /// Both branches call the same release code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                this.DisposeCore();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private String m_name;
        private Int32 m_id;
        private unsafe LcNwcMaterial* m_material;
        private unsafe LcNwcAutodeskMaterial* m_adsk_material;
        private unsafe LcNwcPropertyAttribute* m_prop_attribute;
    }
}
