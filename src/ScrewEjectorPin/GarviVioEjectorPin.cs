using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UF;

namespace OBRELIN.BOM.ScrewEjectorPin
{
  /// <summary>
  /// The manual counterpart of GarviVioTagEjector: one pin, a body or a component, booked as the
  /// chosen item.
  /// </summary>
  class GarviVioEjectorPin : GarviVioTagEjector
  {
    internal GarviVioEjectorPin() : base("GarviVioEjectorPin.dlx")
    {
    }

    internal static void Show_MY_EjectorPin()
    {
      UIEx.ShowForm<GarviVioEjectorPin>();
    }

    protected override void OnInitialize()
    {
      base.OnInitialize();
      selection0.SelectMode = SelectObject.SelectModeType.Single;
      selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, new Selection.MaskTriple[] { new Selection.MaskTriple((int)UFConstants.UF_solid_type, UFConstants.UF_solid_body_subtype, (int)UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY), new Selection.MaskTriple(UFConstants.UF_component_type, 0, 0) });
    }
  }
}
