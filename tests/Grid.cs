/*
 * Builds a fixed request for the nine customer columns from short strings and keeps the row total
 * reported back, so each test can state a search in one line.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Generic;

namespace Tests
{
    // Plays the web controller's part: the grid request of one page, and the total that the grid logic hands back.
    public class Grid : IBaseController
    {
        static readonly string[] Columns = { "company", "contactPerson", "phone", "fax", "city", "region", "createdDate", "status", "balance" };

        readonly GridParameterCollector parameters;
        int totalRows;

        // searches: "column=text;column=text"; order: "column asc|desc"
        public Grid(string searches = "", string order = "", string searchText = "", int start = 0, int length = 100)
        {
            // "balance=1,200" becomes key balance with text "1,200". A column named twice throws
            // in ToDictionary, and a piece without = throws on s[1].
            var texts = searches.Split(';', System.StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=')).ToDictionary(s => s[0], s => s[1]);
            // The appended space keeps ordered[1] in range. "" splits into two empty strings,
            // which match no column, and "balance desc" splits into balance, desc and an empty
            // tail.
            var ordered = (order + " ").Split(' ');
            parameters = new GridParameterCollector
            {
                start = start, length = length, searchText = searchText,
                columnCollector = Columns.Select((name, i) => new ColumnParameterCollector
                {
                    columnIndex = i, dataName = name, isColumnSearchable = true, isColumnOrderable = true,
                    columnSearchText = texts.GetValueOrDefault(name, ""), orderDirection = ordered[0] == name ? ordered[1] : ""
                }).ToList()
            };
        }

        public GridParameterCollector GenerateGridParameterCollector() { return parameters; }

        public void SetGridTotalRows(int totalRows) { this.totalRows = totalRows; }

        public int GetGridTotalRows() { return totalRows; }
    }
}
