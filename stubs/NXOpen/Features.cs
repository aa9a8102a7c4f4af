// Stand-in for the NX host: the NXOpen.Features namespace, which the plug-in imports but takes no type from yet.
namespace NXOpen.Features
{
    internal class NamespaceMarker { }
}
