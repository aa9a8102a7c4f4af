// Stand-in for the NX host: namespaces that the plug-in imports but takes no type from.
namespace NXOpen.Drawings
{
    public class DrawingSheet { }
}

namespace NXOpen.Annotations
{
    public class Annotation { }
}

namespace NXOpen.Positioning
{
    public class Positioner { }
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
