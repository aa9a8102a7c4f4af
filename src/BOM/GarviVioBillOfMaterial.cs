using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen;
using NXOpen.BlockStyler;
using OBRELIN.BOM.BOM;

namespace OBRELIN.BOM
{
    /// <summary>
    /// 功能菜单: 物料清单. Prints the work part's entries (or the selected ones) as the standard BOM
    /// (Config\SLD-BOM.xlsx, paged, merged) or as a configuration of GarviVioBillOfMaterial.xml.
    /// It lives in OBRELIN.BOM because the namespace GarviVioBillOfMaterial would hide it from
    /// OBRELIN.BOM's own files.
    /// </summary>
    internal class GarviVioBillOfMaterial : BaseUserBlockForm
    {
        private static Session theSession;

        [BlockAttribute("group0")]
        private GroupEx group0 = null;

        [BlockAttribute("selection0")]
        private SelectionEx selection0 = null;

        [BlockAttribute("enum0")]
        private EnumerationEx enum0 = null;

        [BlockAttribute("toggle0")]
        private ToggleEx toggle0 = null;

        [BlockAttribute("toggle01")]
        private ToggleEx toggle01 = null;

        [BlockAttribute("toggle02")]
        private ToggleEx toggle02 = null;

        private BillOfMaterialConfig _config;

        internal GarviVioBillOfMaterial() : base("GarviVioBillOfMaterial.dlx")
        {
        }

        protected override void OnInitialize()
        {
            selection0.SelectMode = SelectObject.SelectModeType.Multiple;
            // The first format is the standard BOM; the configurations follow.
            _config = BillOfMaterialConfig.FromFile(SessionEx.AskUserPath("Config", "GarviVioBillOfMaterial.xml"));
            enum0.SetEnumMembers(new[] { "SLD-BOM" }.Concat(_config.Configs.Select(obj => obj.Name)).ToArray());
        }

        /// <summary>
        /// Only part entries can be selected.
        /// </summary>
        protected override bool OnFilter(UIBlock block, TaggedObject selectedObject)
        {
            return selectedObject is PartInfoBase;
        }

        /// <summary>
        /// No selection prints every entry of the work part that is not out of date.
        /// </summary>
        protected override int OnApply()
        {
            var workPart = theSession.Parts.Work;
            var partInfos = selection0.SelectedObjects.OfType<PartInfoBase>().ToArray();
            if (enum0.Value == 0)
            {
                new PrintBomFactory(workPart, partInfos) { IsPaging = toggle0.Value, IsMerge = toggle01.Value }.CreateBom();
                return 0;
            }
            if (partInfos.Length == 0)
            {
                partInfos = workPart.GetModlPartInfos().Where(obj => !obj.IsOutOfDate).ToArray();
            }
            new UserPartBom(partInfos, _config.Configs[enum0.Value - 1], toggle02.Value).Commit();
            return 0;
        }

        /// <summary>
        /// Full paths, told apart as Windows does, ignoring case.
        /// </summary>
        internal class FileCollection
        {
            private readonly HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public void Add(string fullPath)
            {
                paths.Add(fullPath);
            }

            public bool Contains(string fullPath)
            {
                return paths.Contains(fullPath);
            }
        }
    }
}
