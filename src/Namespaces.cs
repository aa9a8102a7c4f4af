// Namespaces of the project that GarviVioCompareParts and MY_PartCategory2 import but take no type from.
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

namespace OBRELIN.FileFormat
{
    internal class NamespaceMarker { }
}
