/*
 * Holds one part's description and three dimensions, read from and written to XML attributes.
 * IsMatchBlock decides whether a measured triple of dimensions fits this part in any orientation,
 * comparing each pair with the Precision tolerance. Equals and GetHashCode instead compare fields
 * exactly, so two entries can fit the same block yet still be unequal.
 */
using System;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class CustomizedMatch
    {
        /// <summary>
        /// ID
        /// </summary>
        [XmlAttribute("ID")]
        public string ID { get; set; } = "";
        /// <summary>
        /// 零件名称
        /// </summary>
        [XmlAttribute("LocalName")]
        public string LocalName { get; set; } = "";
        /// <summary>
        /// 零件代码
        /// </summary>
        [XmlAttribute("PartCode")]
        public string PartCode { get; set; } = "";
        /// <summary>
        /// 规格说明
        /// </summary>
        [XmlAttribute("Specification")]
        public string Specification { get; set; } = "";
        /// <summary>
        /// 材料
        /// </summary>
        [XmlAttribute("Material")]
        public string DefaultMaterial { get; set; } = "";
        /// <summary>
        /// 尺寸
        /// </summary>
        [XmlAttribute("Size")]
        public string Size { get; set; } = "";
        /// <summary>
        /// X坐标
        /// </summary>
        [XmlAttribute("X")]
        public double X { get; set; }

        /// <summary>
        /// Y坐标
        /// </summary>
        [XmlAttribute("Y")]
        public double Y { get; set; }

        /// <summary>
        /// Z坐标
        /// </summary>
        [XmlAttribute("Z")]
        public double Z { get; set; }

        /// <summary>
        /// 精度
        /// </summary>
        [XmlAttribute("Precision")]
        public double Precision { get; set; } = 0.001;



        /// <summary>
        /// The tolerance is inclusive: with Precision 0.001, 10.0 and 10.0005 match while 10.0 and
        /// 10.002 do not. Because each test is absolute, two values can each match a third without
        /// matching each other.
        /// </summary>
        private bool CompareDouble(double d1, double d2)
        {
            return Math.Abs(d1 - d2) <= Precision;
        }

        /// <summary>
        /// 判断是否为匹配块
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool IsMatchBlock(double x, double y, double z)
        {
            // The three blocks try x against X, Y and Z in turn, and each block tries both orders
            // for the remaining pair, covering all six orderings. For example, with stored X=100,
            // Y=50, Z=20, the input (50, 20, 100) fails here, enters the block at 92 and succeeds
            // at 99.
            if (CompareDouble(x, this.X))
            {
                if (CompareDouble(y, this.Y) && CompareDouble(z, this.Z))
                {
                    return true;
                }

                // Same x match, with y and z crossed against Y and Z.
                if (CompareDouble(y, this.Z) && CompareDouble(z, this.Y))
                {
                    return true;
                }
            }

            if (CompareDouble(x, this.Y))
            {
                if (CompareDouble(y, this.X) && CompareDouble(z, this.Z))
                {
                    return true;
                }

                if (CompareDouble(y, this.Z) && CompareDouble(z, this.X))
                {
                    return true;
                }
            }

            if (CompareDouble(x, this.Z))
            {
                if (CompareDouble(y, this.X) && CompareDouble(z, this.Y))
                {
                    return true;
                }

                if (CompareDouble(y, this.Y) && CompareDouble(z, this.X))
                {
                    return true;
                }
            }

            // Reached only when none of the six orderings fits within Precision.
            return false;
        }

        /// <summary>
        /// Doubles are compared exactly here, not with Precision, and Size takes no part in the
        /// comparison.
        /// </summary>
        protected bool Equals(CustomizedMatch other)
        {
            return string.Equals(ID, other.ID) && string.Equals(LocalName, other.LocalName) && string.Equals(PartCode, other.PartCode) && string.Equals(Specification, other.Specification) && string.Equals(DefaultMaterial, other.DefaultMaterial) && X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && Precision.Equals(other.Precision);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison means an instance of a derived type never equals a plain
            // CustomizedMatch, even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((CustomizedMatch) obj);
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so equal objects give equal hashes; null
        /// strings contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow, and unchecked lets it wrap instead of throwing.
            unchecked
            {
                var hashCode = (this.ID != null ? this.ID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.LocalName != null ? this.LocalName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.PartCode != null ? this.PartCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Specification != null ? this.Specification.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.DefaultMaterial != null ? this.DefaultMaterial.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.X.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Y.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Z.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Precision.GetHashCode();
                return hashCode;
            }
        }
    }
}
