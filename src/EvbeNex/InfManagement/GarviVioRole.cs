/*
 * Lets the user pick a project template folder and stores the choice on the data part. The list
 * holds a default entry at index 0, then the subfolder names of the template config folder. On
 * show the stored path is matched back to its entry; on apply the chosen entry is written as a
 * relative path, or as empty for the default.
 */
using System;
using System.IO;
using System.Linq;
using OBRELIN.BOM;
using NXOpen;
using NXOpen.BlockStyler;

namespace EvbeNex.InfManagement
{
    //功能菜单: 打开项目配置文件管理器
    internal class GarviVioRole : BaseUserBlockForm
    {
        private static NXOpen.UF.UFSession theUfSession;
        private static Session theSession;
        private static UI theUI;

        #region 块变量

        [BlockAttribute("group0")]
        private GroupEx group0 = null;

        [BlockAttribute("enum0")]
        private EnumerationEx enum0 = null;

        #endregion

        internal GarviVioRole() : base("GarviVioRole.dlx")
        {
        }

        protected override void OnInitialize()
        {
            var enumMembers = Directory.GetDirectories(SessionEx.AskUserPath("Config", "ProjectTemplate"))
                                       .Select(obj => Path.GetFileName(obj));
            // Union drops duplicates, so a folder also named 1.Default adds no second entry and
            // the default stays at index 0.
            this.enum0.SetEnumMembers(new string[] { "1.Default" }
                                      .Union(enumMembers)
                                      .ToArray());
        }

        protected override void OnShown()
        {
            var templateDir = UpDataPart.GetDataPart().ProjectTemplate;
            if (!string.IsNullOrEmpty(templateDir) && Directory.Exists(SessionEx.AskUserPath(templateDir)))
            {
                var dirName = Path.GetFileName(templateDir);
                // Matching is by last path segment, so a stored Config\ProjectTemplate\MoldA
                // selects MoldA; a name no longer listed falls back to the default.
                int enumIndex = Array.IndexOf(this.enum0.GetEnumMembers(), dirName);
                this.enum0.Value = enumIndex == -1 ? 0 : enumIndex;
            }
        }

        protected override int OnApply()
        {
            if (this.enum0.Value == 0)
            {
                UpDataPart.GetDataPart().ProjectTemplate = "";
            }
            else
            {
                UpDataPart.GetDataPart().ProjectTemplate = "Config\\ProjectTemplate\\" + this.enum0.ValueAsString;
            }

            return 0;
        }

        protected override void OnUpdate(UIBlock block)
        {
            if (block == this.enum0)
            {
            }
        }

        protected override void OnDispose()
        {
        }
    }
}
