// Replacement of the MyNX helper library: a namespace that the plug-in imports but takes no type from.
namespace MyNX.DLL
{
    internal class NamespaceMarker { }
}
