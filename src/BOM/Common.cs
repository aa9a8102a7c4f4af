namespace OBRELIN.BOM.Common
{
    // The BOM files import this namespace; none of the types they use lives in it.
}
