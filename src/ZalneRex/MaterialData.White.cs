using System;

namespace ZalneRex
{
    public partial class MaterialData
    {
        static MaterialData s_white;

        /// <summary>
        /// The shared default material for geometry with none: white and opaque. It is made again
        /// once disposed.
        /// </summary>
        public static unsafe MaterialData White()
        {
            if (s_white == null || !s_white.IsValid())
            {
                MaterialData white = new MaterialData();
                LcNwcAttribute__Handle* material = *(LcNwcAttribute__Handle**)white.Material();
                Module1.LiNwcMaterialSetDiffuseColor(material, 1.0, 1.0, 1.0);
                fixed (char* name = "White")
                    Module1.LiNwcAttributeSetName(material, name);
                white.SetId("White", -1);
                s_white = white;
            }
            return s_white;
        }
    }
}
