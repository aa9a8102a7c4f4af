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
