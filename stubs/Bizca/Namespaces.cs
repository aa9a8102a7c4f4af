// Replacement of the Bizca library: namespaces that the plug-in imports but takes no type from.
namespace Bizca
{
    internal class NamespaceMarker { }
}

namespace Bizca.Excel
{
    internal class NamespaceMarker { }
}
