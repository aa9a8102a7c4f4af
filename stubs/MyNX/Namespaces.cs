// Replacement of the MyNX helper library: namespaces that the plug-in imports but takes no type from.
namespace MyNX.DLL
{
    internal class NamespaceMarker { }
}

namespace MyNX.Obsolete
{
    internal class NamespaceMarker { }
}

namespace MyNX.Report
{
    internal class NamespaceMarker { }
}

namespace MyNX.Entity.Composition
{
    internal class NamespaceMarker { }
}

namespace MyNX.ApplicationSwitching
{
    internal class NamespaceMarker { }
}

namespace MyNX.Drawings
{
    internal class NamespaceMarker { }
}
