// A namespace of the project that MY_PartCategory2 imports but takes no type from.
namespace OBRELIN.FileFormat
{
    internal class NamespaceMarker { }
}
