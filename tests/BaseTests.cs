/*
 * Tests Base's grid pipeline through a small subclass over five in-memory customers. A Grid
 * request supplies column filters, generic text, ordering and paging, and each case checks the ids
 * returned and the total handed back to the grid. The total counts every filtered row before
 * paging, as the start 1, length 2 case shows: it returns two rows but a total of five.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using BusinessLogic.Entity;
using Common.Entity.Customer;
using Xunit;

namespace Tests
{
    // A caller's grid over an IQueryable, built on Base as a subclass would.
    class CustomerQueryGrid : Base<CustomerGrid>
    {
        public CustomerGrid[] Search(Grid grid, Expression<Func<CustomerGrid, bool>> reportFilter = null)
        {
            var parameters = grid.GenerateGridParameterCollector();
            // Records are listed out of id order, so the sorted result of the first case shows
            // that ForgeGridData orders by the x => x.id key when no column is ordered.
            records = new[] { (3, "Acme", "Boston", 300), (1, "Apex", "Austin", 100), (2, "Beta", "Berlin", 200), (5, "Core", "Athens", 500), (4, "Delta", "Cairo", 400) }
                .Select(c => new CustomerGrid { id = c.Item1, company = c.Item2, city = c.Item3, balance = c.Item4 }).AsQueryable();
            genericSearchText = parameters.searchText;
            string generic = genericSearchText;
            if (reportFilter != null)
                EvaluateFilterForReport(reportFilter);
            foreach (var column in parameters.columnCollector)
            {
                string text = column.columnSearchText;
                switch (column.dataName)
                {
                    case "company":
                        // Column filters are company and city prefixes, and the generic text is
                        // tried against both. So "A" keeps Acme, Apex (Austin) and Core (Athens),
                        // and with company=A the text "B" leaves only Acme (Boston).
                        EvaluateFilter(column, x => x.company.StartsWith(text), x => x.company.StartsWith(generic), x => x.company);
                        break;
                    case "city":
                        EvaluateFilter(column, x => x.city.StartsWith(text), x => x.city.StartsWith(generic), x => x.city);
                        break;
                    case "balance":
                        EvaluateNumericComparisonFilter(column, text, "balance", x => x.balance);
                        break;
                }
            }
            return ForgeGridData(grid, parameters, x => x.id);
        }
    }

    public class BaseTests
    {
        /// <summary>
        /// Balance codes: 1 keeps balances at or below the number, 2 equal to it, 3 at or above it.
        /// An unparseable number such as abc drops the filter, so all five come back.
        /// </summary>
        [Theory]
        [InlineData("", "", "", 0, 100, "1,2,3,4,5", 5)]
        [InlineData("company=A", "", "", 0, 100, "1,3", 2)]
        [InlineData("", "", "A", 0, 100, "1,3,5", 3)]
        [InlineData("company=A", "", "B", 0, 100, "3", 1)]
        [InlineData("balance=1,200", "", "", 0, 100, "1,2", 2)]
        [InlineData("balance=2,200", "", "", 0, 100, "2", 1)]
        [InlineData("balance=3,400", "", "", 0, 100, "4,5", 2)]
        [InlineData("balance=2,abc", "balance desc", "", 0, 100, "5,4,3,2,1", 5)]
        [InlineData("", "company asc", "", 0, 100, "3,1,2,5,4", 5)]
        [InlineData("", "", "", 1, 2, "2,3", 5)]
        public void ForgeGridData_FiltersOrdersAndPages(string searches, string order, string searchText, int start, int length, string ids, int total)
        {
            var grid = new Grid(searches, order, searchText, start, length);

            var found = new CustomerQueryGrid().Search(grid);

            Assert.Equal(ids, string.Join(",", found.Select(c => c.id)));
            Assert.Equal(total, grid.GetGridTotalRows());
        }

        [Fact]
        public void ForgeGridData_AppliesTheReportFilter()
        {
            Assert.Equal(new double[] { 3, 4, 5 }, new CustomerQueryGrid().Search(new Grid(), x => x.balance > 250).Select(c => c.id));
        }
    }
}
