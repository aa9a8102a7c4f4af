/*
 * Exposes an NXObject's DimensionalToleranceType string user attribute as a read-write property on
 * top of AttributeBase<NXObject>.
 */
using NXOpen;

namespace OBRELIN.BOM
{
    class ObjAttribute : AttributeBase<NXObject>
    {
        internal ObjAttribute(NXObject obj)
            : base(obj)
        {
        }

        /// <summary>寸法公差のタイプ。</summary>
        internal string DimensionalToleranceType
        {
            get
            {
                // Reads as an empty string when no such string attribute is present.
                if (!this.AttributeObject.HasUserAttribute("DimensionalToleranceType", NXObject.AttributeType.String, -1)) return "";
                return this.AttributeObject.GetStringUserAttribute("DimensionalToleranceType", -1);
            }
            set
            {
                // Writes with Update.Option.Now rather than Later.
                this.AttributeObject.SetUserAttribute("DimensionalToleranceType", -1, value, NXOpen.Update.Option.Now);
            }
        }
    }
}
