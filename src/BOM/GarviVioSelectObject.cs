using System.Linq;
using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UF;

namespace OBRELIN.BOM.BOM
{
	/// <summary>
	/// 选择对象: the objects of a batch, picked as MY_BlankSize.SelectMode picks them: 1 solid bodies,
	/// 2 bodies or components, else components.
	/// </summary>
	internal class GarviVioSelectObject : BaseUserBlockForm
	{
		[BlockAttribute("selection0")]
		private SelectionEx selection0;

		private readonly int _selectMode;

		private GarviVioSelectObject(int selectMode) : base("GarviVioSelectObject.dlx")
		{
			_selectMode = selectMode;
		}

		protected override void OnInitialize()
		{
			var solid = new Selection.MaskTriple { Type = UFConstants.UF_solid_type, Subtype = UFConstants.UF_solid_body_subtype, SolidBodySubtype = UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY };
			var component = new Selection.MaskTriple { Type = UFConstants.UF_component_type, Subtype = 0, SolidBodySubtype = -1 };
			selection0.SelectMode = SelectObject.SelectModeType.Multiple;
			selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific,
				_selectMode == PartInfoBase.BodySelectModes.Single ? new[] { solid } : _selectMode == PartInfoBase.BodySelectModes.Combination ? new[] { component, solid } : new[] { component });
		}

		/// <summary>
		/// The picked objects; none when the user cancels.
		/// </summary>
		internal static DisplayableObject[] Show_GarviVioSSelectObject(int selectMode)
		{
			var form = new GarviVioSelectObject(selectMode);
			return form.Show() == BlockDialog.DialogResponse.Ok ? form.selection0.SelectedObjects.OfType<DisplayableObject>().ToArray() : new DisplayableObject[0];
		}
	}
}
