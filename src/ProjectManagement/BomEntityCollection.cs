/*
 * Builds a list of BomEntity objects from the bodies of the session's work part, through private
 * constructors reached by GetManager and the two GetDrawingEntitys overloads. Each constructor
 * gathers candidate bodies and creates one entity per group of bodies that share order attributes.
 * It removes the grouped bodies so that none lands in two entities, then sorts the result by Name,
 * ordinally and ignoring case. The predicate overload also builds entities for Splitter bodies and
 * links each regular entity to the first one it mirrors. Filter trims the list in place, and the
 * Body indexer finds an entity by its Prototype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen;

namespace OBRELIN.BOM.ProjectManagement
{
    internal class BomEntityCollection : List<BomEntity>
    {
        private BomEntityCollection()
        {
            Body[] allBody = UpGlobal.BodysOfType(SessionEx.GetSession().Parts.Work, obj => obj == PartInfoBase.Categorys.StiffenerLpt ||
                        obj == PartInfoBase.Categorys.StiffenerPlt ||
                        obj == PartInfoBase.Categorys.Splitter).ToArray();
            if (allBody.Length == 0) return;

            // Grouping uses only the two stiffener types.
            List<Body> revBodys = allBody.Where(obj => obj.AskBodyType() != PartInfoBase.Categorys.Splitter).ToList();
            //順序にしたがって部品リストエンティティを作成する。
            //同じ順序で図番が異なるボディがあればセットにできるようにする。
            Comparison<Body> comparison = (left, right) =>
            {
                BodyAttribute leftAsm = new BodyAttribute(left);
                BodyAttribute rightAsm = new BodyAttribute(right);
                if (leftAsm.SameBodyOrder > rightAsm.SameBodyOrder) return 1;
                else if (leftAsm.SameBodyOrder < rightAsm.SameBodyOrder) return -1;
                else return leftAsm.SpecifySameBodyOrder.CompareTo(rightAsm.SpecifySameBodyOrder);
            };
            // Sorting by SameBodyOrder, then by SpecifySameBodyOrder, makes bodies with equal
            // SameBodyOrder adjacent, which the run scan below relies on.
            revBodys.Sort(comparison);
            Body[] bodys = revBodys.ToArray();

            int objCnt = bodys.Length;
            for (int objid = 0; objid < objCnt; objid++)
            {
                Body obj = bodys[objid];
                int sameBodyOrder = new BodyAttribute(obj).SameBodyOrder;
                // Bodies with a SameBodyOrder of -1 or less get no entity. After sorting they come
                // first and are skipped one at a time.
                if (sameBodyOrder <= -1) continue;

                List<Body> sameBodys = new List<Body>();
                // Collects the run of adjacent bodies with this SameBodyOrder, and the break ends
                // it at the first different value.
                for (int compId = objid; compId < objCnt; compId++)
                {
                    BodyAttribute comparisonValue = new BodyAttribute(bodys[compId]);
                    if (comparisonValue.SameBodyOrder != sameBodyOrder) break;
                    sameBodys.Add(bodys[compId]);
                }
                // Skips the rest of the run. With orders 0,0,1 there is a run of two at index 0,
                // objid becomes 1, and the loop step moves to index 2.
                objid = objid + sameBodys.Count - 1;
                // The first body left seeds an entity chosen from the remaining run. Each pass
                // removes that entity's SameBodys, so the bodies still left start new entities.
                while (sameBodys.Any())
                {
                    BomEntity entity = new BomEntity(sameBodys.First(), sameBodys.ToArray());
                    Add(entity);
                    // かぶっているボディをコレクションから取り除く
                    sameBodys = sameBodys.Except(entity.SameBodys).ToList();
                }
            }
            //名前について五十音順に並び変える。
            Comparison<BomEntity> nameComparer = (left, right) => string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
            Sort(nameComparer);
        }
        private BomEntityCollection(PartInfoBase.Categorys bodyTypes)
        {
            Body[] allBody = UpGlobal.BodysOfType(SessionEx.GetSession().Parts.Work, obj => obj == bodyTypes)
                .ToArray();
            if (allBody.Length == 0) return;

            // foreach walks the array captured at its start. The Contains test against the
            // shrinking allBody skips bodies already taken by an earlier group.
            foreach (Body body in allBody)
            {
                int sameBodyOrder = new BodyAttribute(body).SameBodyOrder;
                PartInfoBase.Categorys objCategorys = body.AskBodyType();
                if (allBody.Contains(body))
                {
                    // A body with an order of -1 or less adds no entity, but its order group is
                    // still removed below.
                    if (sameBodyOrder > -1)
                    {
                        // 順序が同じのボディを求める
                        BomEntity entity = new BomEntity(body, allBody);
                        Add(entity);
                    }
                    // リストから順序が同じのボディを削除します。
                    allBody = allBody
                        .Where(obj => new BodyAttribute(obj).SameBodyOrder != sameBodyOrder ||
                        obj.AskBodyType() != objCategorys)
                        .ToArray();
                }
            }
            // 名前順でソートする
            Comparison<BomEntity> nameComparer = (left, right) => string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
            Sort(nameComparer);

        }


        private BomEntityCollection(Func<BomEntity, bool> predicate=null)
        {

            Session theSession = SessionEx.GetSession();
            // Bodies on layers listed by the exclusion configuration are left out entirely.
            var layers = GarviVioData.OBRELINDfConfig.Exclude.GetExcludeLayers();

            Body[] allBody = UpGlobal.Bodys(theSession.Parts.Work).Where(obj => !layers.Contains(obj.Layer)).ToArray();

            if (allBody.Length == 0) return;

            // sourceBodys keeps the full set for the splitter pass further down.
            Body[] sourceBodys = allBody;
            //同じ順序で図番が異なるボディがあればセットにできるようにする。
            allBody = sourceBodys.Where(obj => obj.AskBodyType() != PartInfoBase.Categorys.Splitter).ToArray();
            foreach (Body item in allBody)
            {
                var itemAttr = new BodyAttribute(item);
                int sameBodyOrder = itemAttr.SameBodyOrder;
                int specifySameBodyOrder = itemAttr.SpecifySameBodyOrder;
                var itemType = item.AskBodyType();
                if (!allBody.Contains(item)) continue;

                // An entity rejected by the predicate is not added, yet its group is still removed
                // below.
                if (sameBodyOrder > -1)
                {
                    var entity = new BomEntity(item, allBody);
                    //フィルター
                    if (predicate== null|| predicate.Invoke(entity))
                        Add(entity);
                }
                //リストから順序が同じのボディを削除します。
                allBody = allBody.
                    Where(obj =>
                        {
                            var ba = new BodyAttribute(obj);
                            // A body stays only if its SameBodyOrder, SpecifySameBodyOrder or
                            // category differs from the current item's, so a group requires a
                            // match on all three.
                            return ba.SameBodyOrder != sameBodyOrder || ba.SpecifySameBodyOrder != specifySameBodyOrder || obj.AskBodyType() != itemType;
                        }
                        ).ToArray();
            }
            //名前について五十音順に並び変える。
            Comparison<BomEntity> nameComparer = (left, right) => string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
            Sort(nameComparer);

            #region 鏡像枠の選別

            //分割とそのミラーの突合せ
            Body[] splitter = sourceBodys.Where(obj => obj.AskBodyType() == PartInfoBase.Categorys.Splitter).ToArray(); ;
            allBody = splitter;
            List<BomEntity> splitterEntitys = new List<BomEntity>();
            foreach (var item in splitter)
            {
                var itemAttr = new BodyAttribute(item);
                int sameBodyOrder = itemAttr.SameBodyOrder;
                int specifySameBodyOrder = itemAttr.SpecifySameBodyOrder;
                var itemType = item.AskBodyType();
                if (!allBody.Contains(item)) continue;

               
                // Unlike the first pass, splitter bodies get an entity whatever their
                // SameBodyOrder, and no predicate is applied.
                var entity = new BomEntity(item, allBody);
                splitterEntitys.Add(entity);
                //リストから順序が同じのボディを削除します。
                allBody = allBody.
                    Where(obj =>
                    {
                        var ba = new BodyAttribute(obj);
                        return ba.SameBodyOrder != sameBodyOrder || ba.SpecifySameBodyOrder != specifySameBodyOrder || obj.AskBodyType() != itemType;
                    }
                        ).ToArray();
            }
            foreach (var drawItem in this)
            {
                foreach (var  item in splitterEntitys)
                {
                    // Each entity gets the first splitter entity it mirrors, and the break leaves
                    // later matches unused. Entities without a match are not touched.
                    if (drawItem.IsMirrored(item))
                    {
                        drawItem.MirroredDrawingEntity = item;
                        break;
                    }
                }
            }
            #endregion
        }

        internal BomEntity this[Body body]
        {
            get
            {
                // Casting to object compares references, so any == overload is bypassed. Returns
                // null when no entity has this body as its Prototype.
                return this.FirstOrDefault(obj => (object)obj.Prototype == (object)body);
            }
        }

        ///<summary>部品タイプに対して図面部品エンティティコレクションを取得します。</summary>
        ///<param name="bodyTypes">部品タイプ</param>
        internal static BomEntityCollection GetDrawingEntitys(PartInfoBase.Categorys bodyTypes)
        {
            return new BomEntityCollection(bodyTypes);
        }
        internal static BomEntityCollection GetDrawingEntitys(Func<BomEntity, bool> predicate=null)
        {
            return new BomEntityCollection(predicate);
        }
        #region フィルタ

        internal BomEntityCollection Filter(Func<BomEntity, bool> predicate)
        {
            // Removes the first rejected entity on each pass until none is left. The list itself
            // is changed and returned, not a copy.
            while (true)
            {
                BomEntity item = this.FirstOrDefault(obj => !predicate(obj));
                if (item == null) break;
                Remove(item);
            }
            return this;
        }

        ///<summary>部品リストエンティティコレクションを取得します。</summary>
        internal static BomEntityCollection GetManager()
        {
            return new BomEntityCollection();
        }
        #endregion

    }
}
