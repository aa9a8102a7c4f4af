using NPOI.SS.UserModel;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// A catalogue table that fills itself from its own sheet of a workbook (see
    /// MoldPartLibrary.FromExcelByAccess).
    /// </summary>
    public interface IFromRecordset
    {
        void FromRecordset(IWorkbook workbook);
    }
}
