// Replacement of the Bizca library: a namespace that the plug-in imports but takes no type from.
namespace Bizca
{
    internal class NamespaceMarker { }
}
