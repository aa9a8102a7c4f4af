// Namespaces of the project that GarviVioCompareParts imports but takes no type from.
namespace OBRELIN.BOM.MY_Other
{
    internal class NamespaceMarker { }
}

namespace OBRELIN.BOM.MY_UI.MY_SPEC_ORIE
{
    internal class NamespaceMarker { }
}

namespace OBRELIN.BOM.Attribute
{
    internal class NamespaceMarker { }
}
