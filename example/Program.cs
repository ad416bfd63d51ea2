/*
 * Runs one customer-grid request from the console. Program acts as the controller: it gives
 * Customer.Search a request for the first five rows, with column filters and a balance order, and
 * keeps the total it receives through SetGridTotalRows. Main then prints the page, that total,
 * each column's filter description and the countries. A country failure is printed instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessLogic.Entity;
using Common.Generic;

namespace Example
{
    // Plays the web controller's part: one grid request, as a page of the customer grid would send it.
    class Program : IBaseController
    {
        int totalRows;

        public GridParameterCollector GenerateGridParameterCollector()
        {
            var columns = new[] { "company", "contactPerson", "phone", "fax", "city", "region", "createdDate", "status", "balance" };
            // Status must equal Active. Under the balance codes that the tests pin down (1 at
            // most, 2 equal, 3 at least), "3,20000" keeps balances of 20000 or more. The page is
            // sorted by balance, largest first.
            return new GridParameterCollector
            {
                start = 0,
                length = 5,
                searchText = "",
                columnCollector = columns.Select((name, i) => new ColumnParameterCollector
                {
                    columnIndex = i, dataName = name, isColumnSearchable = true, isColumnOrderable = true,
                    columnSearchText = name == "status" ? "Active" : name == "balance" ? "3,20000" : "",
                    orderDirection = name == "balance" ? "desc" : ""
                }).ToList()
            };
        }

        public void SetGridTotalRows(int totalRows) { this.totalRows = totalRows; }

        public int GetGridTotalRows() { return totalRows; }

        static void Main()
        {
            var controller = new Program();
            foreach (var c in new Customer().Search(controller))
                Console.WriteLine($"{c.company} | {c.contactPerson} | {c.city} | {c.createdDate:d} | {c.status} | {c.balance}");
            Console.WriteLine("total rows: " + controller.GetGridTotalRows());
            // Option keys are printed only where filterData holds key/value pairs, as it does for
            // the status select.
            foreach (var m in new Customer().GetColumnFilterManifest(controller))
                Console.WriteLine($"{m.columnName}: {m.filterType} {m.firstElementWidth}" + (m.filterData is IEnumerable<KeyValuePair<string, string>> options ? " " + string.Join(", ", options.Select(o => o.Key)) : ""));
            // Country reads SQLite through EF6, so unlike the MongoDB-backed customer calls above
            // it can fail on its own. Its error is cut to the first line of the innermost
            // exception's message.
            try
            {
                foreach (var country in (IEnumerable<object>)new Country().GetAll())
                    Console.WriteLine("country " + country);
            }
            catch (Exception e)
            {
                Console.WriteLine("countries: " + e.GetBaseException().Message.Split(Environment.NewLine)[0]);
            }
        }
    }
}
