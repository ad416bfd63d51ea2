/*
 * Defines plain data holders for grid requests and column filters. GridParameterCollector carries
 * request-wide paging and search values plus a list of ColumnParameterCollector entries holding
 * column-level sort and search settings.
 */
using Common.Generic;
using System.Collections.Generic;

namespace Common.Generic
{
    /// <summary>
    /// Used to define the filter parameter of a column
    /// </summary>
    public class ColumnFilterManifest
    {
        public string columnName { get; set; }
        /// <summary>
        /// Stored as a string, not as FitlerType, so any text is accepted and nothing here converts
        /// it.
        /// </summary>
        public string filterType { get; set; }
        /// <summary>
        /// Typed as object, so the shape of the filter data is not fixed by this class.
        /// </summary>
        public object filterData { get; set; }
        public int firstElementWidth { get; set; }
        public int secondElementWidth { get; set; }
    }

    public class GridParameterCollector
    {
        public int start { get; set; }
        public int length { get; set; }
        public string searchText { get; set; }
        public bool isSearchRegex { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until assigned.
        /// </summary>
        public List<ColumnParameterCollector> columnCollector { get; set; }
    }

    public class ColumnParameterCollector
    {
        public int columnIndex { get; set; }
        /// <summary>
        /// Free text; no allowed values are enforced here.
        /// </summary>
        public string orderDirection { get; set; }
        public string dataName { get; set; }
        public string columnName { get; set; }
        public bool isColumnSearchable { get; set; }
        public bool isColumnOrderable { get; set; }
        public string columnSearchText { get; set; }
        public bool isColumnSearchRegex { get; set; }
    }
}
