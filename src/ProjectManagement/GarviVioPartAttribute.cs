/*
 * Shows a part-attribute dialog whose fields come from the attribute standard read from
 * user_Part_Attribute.xml, and writes the entered values back as string attributes.
 * CreateUiCompDialog builds the layout before the base form exists and stores the standard and
 * dialog in static fields that every later callback reads. OnInitialize configures the blocks, and
 * OnShown fills each text field with its default value and remark. OnApply copies every field onto
 * the attribute object of the part from UpDataPart.GetDataPart, and OnDispose clears the shared
 * statics.
 */
namespace OBRELIN.BOM.ProjectManagement
{
    using MyNX.Config.Standard;
    using MyNX.CreateDlx;
    using MyNX.DLL;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NXOpen;
    using NXOpen.BlockStyler;
    using static NXOpen.Selection;
    using NXOpen.UF;

    internal class GarviVioPartAttribute : BaseUserBlockForm
    {
        static UFSession theUfSession;

        static Session theSession;

        static UserAttributeStandard theUserAttributeStandard;

        static UICompDialog theUiCompDialog;

        /// <summary>
        /// The layout must exist before the base constructor runs, so it is built in the argument
        /// expression, which also sets the static fields.
        /// </summary>
        internal GarviVioPartAttribute() : base(CreateUiCompDialog())
        {
        }

        private static UICompDialog CreateUiCompDialog()
        {
            theUserAttributeStandard = UserAttributeStandard.GetUserAttributeStandard("user_Part_Attribute.xml");
            theUiCompDialog = new UICompDialog("Part Attribute");
            if (theUserAttributeStandard.SelectObject)
            {
                UICompGroup SelectObject = new UICompGroup("Select Object");
                SelectObject.Items.Add(new UICompSelection("Select Object"));
                theUiCompDialog.Items.Add(SelectObject);
            }
            // One group per Category, in order of first appearance, each holding a string field
            // labeled with the attribute Name; that label is the only link back to the standard in
            // OnShown and OnApply.
            IEnumerable<IGrouping<string, UserAttribute>> uiStandard = theUserAttributeStandard.GroupBy(obj => obj.Category);
            foreach (var uiCategory in uiStandard)
            {
                UICompGroup uiCompGroup = new UICompGroup(uiCategory.Key);
                foreach (var item in uiCategory)
                {
                    uiCompGroup.Items.Add(new UICompString(item.Name));
                }
                theUiCompDialog.Items.Add(uiCompGroup);
            }
            return theUiCompDialog;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            foreach (UICompBlock item in theUiCompDialog.GetAllBlocks())
            {
                if (item is UICompSelection UiSelection)
                {
                    var SelectObject = UiSelection.Block as SelectionEx;
                    // Limits picking to one optional top-level component.
                    SelectObject.SetSelectionFilter(SelectionAction.ClearAndEnableSpecific, new MaskTriple[1] { new MaskTriple(UFConstants.UF_component_type, 0, 0) });
                    SelectObject.StepStatus = StepStatus.Optional;
                    SelectObject.SelectMode = SelectMode.One;
                    SelectObject.MaximumScope = MaximumScope.TopLevel;
                }
                else if (item is UICompString UiString)
                {
                    var String = UiString.Block as StringEx;
                    // A label mentioning a path or directory, in Chinese or English, turns the
                    // field into a file browser.
                    if (String.Label.Contains("路径") || String.Label.Contains("Path") || String.Label.Contains("Directory"))
                    {
                        String.PresentationStyle = PresentationStyle.File;
                    }
                }
            }
        }

        private UpDataPart GetSelectedPieceParts()
        {
            return UpDataPart.GetDataPart();
        }

        protected override void OnShown()
        {
            foreach (UICompBlock item in theUiCompDialog.GetAllBlocks())
            {
                if (item is UICompString)
                {
                    var String = item.Block as StringEx;
                    // Matching is by label text, so if two attributes share a Name, the last one's
                    // default and remark win.
                    foreach (UserAttribute userAttribute in theUserAttributeStandard)
                    {
                        if (userAttribute.Name == String.Label)
                        {
                            String.Value = userAttribute.AskDefaultValue();
                            String.Tooltip = userAttribute.Remarks;
                        }
                    }
                }
            }
        }

        protected override int OnApply()
        {
            var part = GetSelectedPieceParts();
            foreach (UICompBlock item in theUiCompDialog.GetAllBlocks())
            {
                if (item is UICompString)
                {
                    var String = item.Block as StringEx;
                    foreach (UserAttribute userAttribute in theUserAttributeStandard)
                    {
                        if (userAttribute.Name == String.Label)
                        {
                            // Each matching attribute stores the field's text under its
                            // AttributeTitle, so two attributes sharing a Name both receive the
                            // same value.
                            new ObjAttribute(part.AttributeObject).SetStringAttribute(part.AttributeObject, userAttribute.AttributeTitle, String.Value, false);
                        }
                    }
                }
            }
            return 0;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // With the statics cleared, a new instance rebuilds them from the file in
            // CreateUiCompDialog.
            theUserAttributeStandard = null;
            theUiCompDialog = null;
        }
    }
}
