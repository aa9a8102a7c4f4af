using NXOpen;

namespace OBRELIN.BOM.ScrewEjectorPin
{
  /// <summary>
  /// The manual counterpart of GarviVioTagEjector: one pin, a body or a component, booked as the
  /// chosen item.
  /// </summary>
  class GarviVioEjectorPin : GarviVioTagEjector
  {
    internal GarviVioEjectorPin() : base("GarviVioEjectorPin.dlx", true)
    {
    }

    internal static void Show_MY_EjectorPin()
    {
      UIEx.ShowForm<GarviVioEjectorPin>();
    }
  }
}
