/*
 * Declares a controller contract for building grid parameters and for storing and reading back the
 * grid's total row count.
 */
namespace Common.Generic
{
    public interface IBaseController
    {
        GridParameterCollector GenerateGridParameterCollector();
        void SetGridTotalRows(int totalRows);
        int GetGridTotalRows();
    }
}
