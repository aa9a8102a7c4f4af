/*
 * Holds exclusion settings read from XML and turns them into layer numbers, color numbers and
 * faces to leave out. The settings cover layers, face colors and text faces. Faces found per body
 * are cached in _excludeBodyFaces. SetExcludeFaces replaces that cache, ClearExcludeFaces empties
 * it, and GetExcludeFaces reads and extends it according to ExcludeFaceType. Because the cache is
 * a private field, XmlSerializer does not write it, so it lasts only as long as the instance.
 */
using NXOpen;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace OBRELIN.BOM.ProjectManagement
{
    public class ExcludeManagement
    {
        /// <summary>
        /// Empty arrays are the defaults, so the getters below return empty results when no list
        /// has been assigned.
        /// </summary>
        [XmlArray("Layers", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Layer", typeof(ExcludeLayer), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ExcludeLayer[] Layers { get; set; } = new ExcludeLayer[0];

        [XmlArray("FaceColors", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("FaceColor", typeof(ExcludeFaceColor), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ExcludeFaceColor[] FaceColors { get; set; } = new ExcludeFaceColor[0];

        /// <summary>
        /// Stays null when the XML has no such element; GetExcludeFaces checks for that before
        /// using it.
        /// </summary>
        [XmlElement]
        public ExcludeTextFace TextFaces { get; set; }

        public int[] GetExcludeLayers()
        {
            // Concatenates the numbers of every layer entry; overlapping entries can yield the
            // same layer more than once.
            return Layers.SelectMany(obj => obj.GetExcludeLayers()).ToArray();
        }

        public int[] GetExcludeFaceColors()
        {
            // Only entries marked active contribute their color.
            return FaceColors.SelectMany(obj => obj.GetExcludeFaceColors()).ToArray();
        }

        /// <summary>
        /// 清空记录的不计体积面
        /// </summary>
        public void ClearExcludeFaces()
        {
            _excludeBodyFaces = null;
        }

        /// <summary>
        /// 记录不计体积面
        /// </summary>
        /// <param name="faces"></param>
        public void SetExcludeFaces(Face[] faces)
        {
            // Replaces the whole cache. Faces are grouped by owning body, giving one record per
            // body, so a body absent from faces loses any earlier record.
            ClearExcludeFaces();
            List<ExcludeBodyFace> list = new List<ExcludeBodyFace>();
            foreach (var item in faces.GroupBy(obj => obj.GetBody()))
            {
                list.Add(new ExcludeBodyFace(item.Key, item.ToArray()));
            }
            this._excludeBodyFaces = list.ToArray();
        }

        public enum ExcludeFaceType
        {
            /// <summary>
            /// 获取当前记录的不计体积面;
            /// </summary>
            Now = -1,
            /// <summary>
            /// 如果存在记录的不计体积面，则重新获取;
            /// </summary>
            New = 0,
            /// <summary>
            /// 如果存在记录的不计体积面，则叠加计算现有的不计体积面
            /// </summary>
            Add = 1

        }
        /// <summary>
        /// 获取不计体积面
        /// </summary>
        /// <param name="entitys"></param>
        /// <param name="excludeFaceType"></param>
        /// <returns></returns>
        public Face[] GetExcludeFaces(Body[] entitys, ExcludeFaceType excludeFaceType = ExcludeFaceType.Now)
        {
            // Now only returns cached faces and computes nothing. New clears the cache first, so
            // every body is recomputed. Add keeps cached bodies and computes only the missing
            // ones. Computed results are cached in both New and Add.
            if (excludeFaceType == ExcludeFaceType.New)
                ClearExcludeFaces();
            List<Face> ef = new List<Face>();
            foreach (var entity in entitys)
            {
                // A body listed twice in entitys is computed on its first visit and read from the
                // cache on its second.
                var exb = _excludeBodyFaces?.FirstOrDefault(obj => obj.Body == entity);
                if (exb != null)
                {
                    ef.AddRange(exb.ExcludeFaces);
                }//记录中没有本body，且类型不是Now时重新计算
                else if (excludeFaceType != ExcludeFaceType.Now)
                {
                    List<Face> list = new List<Face>();
                    //文字面
                    if (this.TextFaces != null && this.TextFaces.Activity)
                    {
                        // Only the Activity flag is checked here. The depth and edge-count
                        // settings are not passed to OBRELINTextFace.
                        var obrelinTextFaces = new OBRELINTextFace(entity).OBRELINTexts.SelectMany(obj1 => obj1.Faces).ToArray();
                        list.AddRange(obrelinTextFaces);
                    }
                    //颜色
                    if (this.FaceColors != null)
                    {
                        // Inactive entries map to 0 and are dropped, as is an active entry whose
                        // Color is 0, so color 0 is never excluded.
                        var faceColor = this.FaceColors.Select(obj => obj.Activity ? obj.Color : 0).Where(obj => obj != 0).ToArray();
                        if (faceColor.Any())
                        {
                            // A face is excluded when its color equals one of the active colors.
                            var faces = entity.GetFaces().Where(obj => faceColor.Contains(obj.Color)).ToArray();
                            list.AddRange(faces);
                        }
                    }

                    //记录
                    if (this._excludeBodyFaces == null)
                    {
                        // An empty list is still cached, so a body without excluded faces is not
                        // recomputed on later Add calls.
                        this._excludeBodyFaces = new ExcludeBodyFace[] { new ExcludeBodyFace(entity, list.ToArray()) };
                    }
                    else
                    {
                        var excludeBodyFaces = this._excludeBodyFaces.ToList();
                        excludeBodyFaces.Add(new ExcludeBodyFace(entity, list.ToArray()));
                        this._excludeBodyFaces = excludeBodyFaces.ToArray();
                    }
                    ef.AddRange(list);
                }
            }
            return ef.ToArray();
        }
        private ExcludeBodyFace[] _excludeBodyFaces;
        /// <summary>
        /// Pairs one body with the faces recorded for it; both are fixed at construction.
        /// </summary>
        class ExcludeBodyFace
        {
            public ExcludeBodyFace(Body entity, Face[] excludeFaces)
            {
                this.Body = entity;
                this.ExcludeFaces = excludeFaces;
            }

            public Body Body
            {
                get;
            }

            public Face[] ExcludeFaces
            {
                get;
            }
        }
    }

    public class ExcludeTextFace
    {
        /// <summary>
        /// The defaults below apply when the XML omits the attribute.
        /// </summary>
        [XmlAttribute]
        public bool Activity { get; set; }
        [XmlAttribute]
        public double DepthMin { get; set; } = 0.05;
        [XmlAttribute]
        public double DepthMax { get; set; } = 0.6;
        [XmlAttribute]
        public int EdgeNumberMin { get; set; } = 6;
    }

    public class ExcludeFaceColor
    {
        [XmlAttribute]
        public bool Activity { get; set; }

        [XmlAttribute]
        public int Color { get; set; }
        /// <summary>
        /// Returns the color as a one-element array when active, otherwise an empty array.
        /// </summary>
        public int[] GetExcludeFaceColors()
        {
            List<int> list = new List<int>();
            if (Activity)
            {
                list.Add(this.Color);
            }
            return list.ToArray();
        }
    }

    public class ExcludeLayer
    {
        public enum ExcludeLayerType
        {
            Layer,
            Scope
        }

        [XmlAttribute]
        public ExcludeLayerType Type { get; set; }
        [XmlAttribute]
        public int Value { get; set; }
        [XmlAttribute]
        public int Min { get; set; } = 1;
        [XmlAttribute]
        public int Max { get; set; } = 256;
        public int[] GetExcludeLayers()
        {
            List<int> list = new List<int>();
            // Layer yields just Value. Scope yields every integer from Min to Max inclusive: the
            // defaults 1 and 256 give 256 layers, and a Min greater than Max gives none.
            if (this.Type == ExcludeLayerType.Layer)
            {
                list.Add(this.Value);
            }
            else if (this.Type == ExcludeLayerType.Scope)
            {
                for (int i = this.Min; i <= this.Max; i++)
                {
                    list.Add(i);
                }
            }
            return list.ToArray();
        }
    }
}
