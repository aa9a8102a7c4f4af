// Stand-in for the NX host: namespaces that the plug-in imports but takes no type from.
namespace NXOpen.Drawings
{
    internal class NamespaceMarker { }
}

namespace NXOpen.Annotations
{
    internal class NamespaceMarker { }
}

namespace NXOpen.Positioning
{
    internal class NamespaceMarker { }
}

namespace NXOpen.Grips
{
    internal class NamespaceMarker { }
}

namespace NXOpen.MissingFeatures
{
    internal class NamespaceMarker { }
}

namespace NXOpen.OverridabilityCustomization
{
    internal class NamespaceMarker { }
}

namespace NXOpen.Services
{
    internal class NamespaceMarker { }
}

namespace NXOpen.Tools
{
    internal class NamespaceMarker { }
}

namespace NXOpenUI
{
    internal class NamespaceMarker { }
}
