/*
 * Wraps one NX body as a bill-of-materials entry and gathers the bodies that count as copies of
 * it. Count, part number, gap and orientation attributes are then written to all the copies
 * together. A constructor picks the copies either from a supplied set or from every body of the
 * work part. The Update methods loop over SameBodys, so it must be filled first.
 * MirroredDrawingEntity links a second entry whose copies supply the right-hand figure of the
 * count.
 */
using MyNX;
using NXOpen;
using NXOpen.UF;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace OBRELIN.BOM.ProjectManagement
{
    internal class BomEntity : AttributeBase<Body>
    {

        /// <summary>
        /// Native Open C call that writes the body's bounding box into the caller-supplied array
        /// and returns an int status code.
        /// </summary>
        [DllImport("libufun.dll", EntryPoint = "UF_MODL_ask_bounding_box", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] internal static extern int _AskBoundingBox(Tag _object, [Out] double[] bounding_box);

        internal Body Prototype { get; set; }

        internal Body[] SameBodys { get; set; }

        /// Body进来后，找到[org同模号，spec同模号，body类型]相同的其他body
        internal BomEntity(Body body, Body[] bodySet) : base(body)
        {
            // Copies are taken from bodySet only. A body matches when its same-body order, its
            // specified same-body order and its category all equal this body's. If bodySet is
            // null, SameBodys is left null.
            var attribute = new BodyAttribute(body);
            int same = attribute.SameBodyOrder;
            int spec = attribute.SpecifySameBodyOrder;
            this.FileName = Path.GetFileNameWithoutExtension(body.OwningPart.FullPath);
            this.Prototype = body;
            this.AttributeObject = body;
            PartInfoBase.Categorys type = BodyCategory.AskBodyType(body);
            this.SameBodys = bodySet?.Select(obj => new BodyAttribute(obj)).Where(obj => obj.SameBodyOrder == same && obj.SpecifySameBodyOrder == spec && BodyCategory.AskBodyType(obj.AttributeObject) == type).Select(obj => obj.AttributeObject).ToArray();
        }

        /// Body进来后，找到[org同模号，body类型]相同的其他body
        internal BomEntity(Body body) : base(body)
        {
            // Copies are searched across the whole work part. Bodies on layers from the exclude
            // config are dropped, and so are LocateMirror bodies. Only the same-body order has to
            // match; category and specified order are not compared.
            var attribute = new BodyAttribute(body);
            int same = attribute.SameBodyOrder;
            this.FileName = Path.GetFileNameWithoutExtension(body.OwningPart.FullPath);
            this.Prototype = body;
            this.AttributeObject = body;
            var layers = GarviVioData.OBRELINDfConfig.Exclude.GetExcludeLayers();
            this.SameBodys = UpGlobal.Bodys(SessionEx.GetSession().Parts.Work).Where(obj => !layers.Contains(obj.Layer)).Select(obj => new BodyAttribute(obj)).Where(obj => BodyCategory.AskBodyType(obj.AttributeObject) != PartInfoBase.Categorys.LocateMirror && obj.SameBodyOrder == same).Select(obj => obj.AttributeObject).ToArray();
        }

        internal string Name
        {
            // Reads and writes the NX name of the prototype only, while UpdatePartNo renames every
            // copy.
            get { return Prototype.Name; }
            set { Prototype.SetName(value); }
        }

        /// <summary>
        /// Set by the caller to the entry holding the mirrored copies; when it is not null,
        /// UpdateCount writes a left/right pair.
        /// </summary>
        internal BomEntity MirroredDrawingEntity { get; set; }

        internal bool IsMirrored(BomEntity other)
        {
            // Returns false when other is null or other's prototype is not a LocateMirror body;
            // otherwise the two are mirrors when their same-body orders are equal.
            return other == null || BodyCategory.AskBodyType(other.Prototype) != PartInfoBase.Categorys.LocateMirror ? false : other.SameBodyOrder == this.SameBodyOrder;
        }

        internal BoundingBox GetBox
        {
            get
            {
                // The box covers the prototype alone, measured in a newly constructed MyNX CSys.
                return new BoundingBox(new DisplayableObject[] { Prototype }, new MyNX.Numerics.CSys(), true);
            }
        }

        #region 特殊属性
        internal string Mapsheet
        {
            // Mapsheet and Style are string attributes on the prototype only; the copies keep
            // whatever values they already have.
            get { return GetStringAttribute(Prototype, "Mapsheet", false); }
            set { SetStringAttribute(Prototype, "Mapsheet", value, false); }
        }

        internal string Style
        {
            get { return GetStringAttribute(Prototype, "UP_Style", false); }
            set { SetStringAttribute(Prototype, "UP_Style", value, false); }
        }
        internal PartInfoBase.Categorys BodyType
        {
            get { return BodyCategory.AskBodyType(Prototype); }
            set { BodyCategory.SetBodyType(Prototype, value); }
        }
        #endregion

        #region 更新组件属性
        internal void UpdateOrientation(MyNX.Numerics.CSys csys)
        {
            SameBodys.ToList().Reverse();
            // The prototype's position is read once, before any copy is written, so every copy is
            // transformed from the same source even if the prototype is itself among the copies.
            var proPos = new BodyAttribute(Prototype).Position;
            foreach (var body in SameBodys)
            {
                var attribute = new BodyAttribute(body);
                var former = attribute.Position;
                attribute.Position = csys.Transform(proPos, former);
            }
        }

        internal void UpdateOrientation2(MyNX.Numerics.CSys csys)
        {
            SameBodys.ToList().Reverse();
            // Works like UpdateOrientation, but on the Position2 attribute.
            var proPos = new BodyAttribute(Prototype).Position2;
            foreach (var body in SameBodys)
            {
                var attribute = new BodyAttribute(body);
                var former = attribute.Position2;
                attribute.Position2 = csys.Transform(proPos, former);
            }
        }

        internal string UpdateCount()
        {
            var sameCount = SameBodys.Length;
            string count = string.Format("{0}", sameCount);
            if (this.MirroredDrawingEntity != null)
            {
                // With three copies and a mirrored entry holding two, the text is 左3右2; without a
                // mirror it is just 3. The same string is written to every copy and returned.
                count = string.Format("左{0}右{1}", sameCount, this.MirroredDrawingEntity.SameBodys.Length);
            }
            foreach (var item in SameBodys)
            {
                new BodyAttribute(item).Count = count;
            }
            return count;
        }

        internal void UpdatePartNo(string name)
        {
            foreach (var item in SameBodys)
            {
                new BodyAttribute(item).PartNo = name;
                // Both the PartNo attribute and the NX name of each copy are set to the given
                // name.
                item.SetName(name);
            }
        }

        internal void UpdateCustomGap(double tol, double tolX = double.NaN, double tolY = double.NaN, double tolZ = double.NaN)
        {
            foreach (var item in SameBodys)
            {
                var attribute = new BodyAttribute(item);
                attribute.CustomGap = tol;
                // NaN marks an axis value to leave unchanged, while tol is always written. For
                // example, UpdateCustomGap(0.1, tolZ: 0.2) sets CustomGap and CustomGapZ and keeps
                // X and Y.
                if (!double.IsNaN(tolX))
                {
                    attribute.CustomGapX = tolX;
                }
                if (!double.IsNaN(tolY))
                {
                    attribute.CustomGapY = tolY;
                }
                if (!double.IsNaN(tolZ))
                {
                    attribute.CustomGapZ = tolZ;
                }
            }

        }
        #endregion
    }
}
