using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using BusinessLogic.Entity;
using Common.Entity.Customer;
using MongoDB.Bson;
using MongoDB.Driver;
using PopulateDB;
using Xunit;

namespace Tests
{
    // Starts the MongoDB stand-in at the tests' MongoDBAddress and saves the customers that the grid tests look for.
    public class MongoStandInFixture
    {
        public MongoStandInFixture()
        {
            int port = new MongoUrl(ConfigurationManager.AppSettings["MongoDBAddress"]).Server.Port;
            new Thread(() => MongoStandIn.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            // Save hands the new id back through ref, as Save_ThenGet shows by parsing it.
            string id = "";
            foreach (var c in new[] {
                ("Zz Alpha", "Ann Qwvist", "Springfield", "Active", 100, "2020-03-01"),
                ("zz Beta", "Bob Ray", "Shelbyville", "Dormant", 200, "2021-06-15"),
                ("ZZ Gamma", "Cid Moe", "Qwvtown", "Un-Approved", 300, "2022-01-10"),
                ("Zz Delta", "Dee Fox", "Springdale", "Active", 250, "2019-05-05"),
                ("Yy Other", "Eve Qwvern", "Ogdenville", "Active", 500, "2020-07-07") })
                new Customer().Save(new CustomerGrid { company = c.Item1, contactPerson = c.Item2, phone = "555-0100", fax = "555-0199", city = c.Item3,
                    region = "Ohio", status = c.Item4, balance = c.Item5, createdDate = DateTime.Parse(c.Item6) }, ref id);
        }
    }

    public class CustomerTests : IClassFixture<MongoStandInFixture>
    {
        static string[] Companies(Grid grid)
        {
            return new Customer().Search(grid).Select(c => c.company).ToArray();
        }

        static void Finds(Grid grid, string companies)
        {
            var expected = companies.Split(',', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(expected.OrderBy(c => c), Companies(grid).OrderBy(c => c));
            Assert.Equal(expected.Length, grid.GetGridTotalRows());
        }

        [Fact]
        public void PopulateCollection_SavesHalfAMillionFakeCustomers()
        {
            var before = new Grid();
            new Customer().Search(before);
            new PopulateMongoDB().PopulateCollection();
            var after = new Grid(order: "balance desc", length: 10);
            var page = new Customer().Search(after);

            // Both totals come from searches with no filters, so the difference counts only the
            // rows PopulateCollection added, whatever earlier tests saved.
            Assert.Equal(500000, after.GetGridTotalRows() - before.GetGridTotalRows());
            Assert.All(page, c =>
            {
                Assert.False(string.IsNullOrEmpty(c.company + c.phone + c.fax + c.city + c.region));
                Assert.Contains(" ", c.contactPerson);
                Assert.Contains("@", c.email);
                Assert.Contains(c.status, new[] { "Un-Approved", "Active", "Dormant" });
                Assert.InRange(c.balance, 0, 30000);
                Assert.InRange(c.createdDate, new DateTime(2001, 1, 1), DateTime.UtcNow);
            });
        }

        [Fact]
        public void Save_ThenGet_ReturnsTheProjectedFields()
        {
            var customer = new Customer();
            string id = "";
            customer.Save(new CustomerGrid { company = "Save Get Co", contactPerson = "Sam Get", phone = "555-0123", city = "Nowhere" }, ref id);

            var found = customer.Get(Builders<CustomerGrid>.Filter.Eq(c => c.Id, ObjectId.Parse(id)));

            Assert.Equal(("Save Get Co", "Sam Get", "555-0123"), (found.company, found.contactPerson, found.phone));
            // city was saved but comes back null, so Get returns only some fields, among them
            // company, contactPerson and phone.
            Assert.Null(found.city);
        }

        /// <summary>
        /// Text filters are case-insensitive prefixes: SPRING finds Springfield and Springdale, and
        /// field finds none. Status -1 lifts the status filter. For createdDate, true applies the
        /// range, which takes in 2020-03-01 and 2021-06-15, and false lifts it. Balance codes 1, 2
        /// and 3 keep at most, equal to and at least 200.
        /// </summary>
        [Theory]
        [InlineData("city=SPRING", "Zz Alpha,Zz Delta")]
        [InlineData("city=field", "")]
        [InlineData("status=Active", "Zz Alpha,Zz Delta")]
        [InlineData("status=-1", "Zz Alpha,zz Beta,ZZ Gamma,Zz Delta")]
        [InlineData("createdDate=true,1/1/2020-12/31/2021", "Zz Alpha,zz Beta")]
        [InlineData("createdDate=false,1/1/2020-12/31/2021", "Zz Alpha,zz Beta,ZZ Gamma,Zz Delta")]
        [InlineData("balance=1,200", "Zz Alpha,zz Beta")]
        [InlineData("balance=2,200", "zz Beta")]
        [InlineData("balance=3,200", "zz Beta,ZZ Gamma,Zz Delta")]
        public void Search_ColumnFilters_KeepTheMatchingCustomers(string searches, string companies)
        {
            Finds(new Grid("company=zz;" + searches), companies);
        }

        [Fact]
        public void Search_GenericText_MatchesAnyColumn_WithinTheColumnFilters()
        {
            // qwv matches inside contactPerson (Ann Qwvist, Eve Qwvern) as well as at the start of
            // city (Qwvtown), so generic text is searched case-insensitively within the columns.
            // The company filter then drops Yy Other.
            Finds(new Grid(searchText: "qwv"), "Zz Alpha,ZZ Gamma,Yy Other");
            Finds(new Grid("company=zz", searchText: "qwv"), "Zz Alpha,ZZ Gamma");
        }

        [Fact]
        public void Search_OrdersAndPages()
        {
            var page = new Grid("company=zz", "balance desc", start: 1, length: 2);
            // The four zz companies by balance descending are Gamma 300, Delta 250, Beta 200 and
            // Alpha 100. Start 1 with length 2 gives Delta and Beta, while the total stays 4.
            Assert.Equal(new[] { "Zz Delta", "zz Beta" }, Companies(page));
            Assert.Equal(4, page.GetGridTotalRows());
            Assert.Equal(new[] { "zz Beta", "Zz Delta", "ZZ Gamma" }, Companies(new Grid("company=zz;balance=3,200", "balance asc")));
        }

        [Fact]
        public void GetColumnFilterManifest_DescribesTheNineColumns()
        {
            var manifest = new Customer().GetColumnFilterManifest(new Grid());

            // Entries follow Grid's column order, so index 7 is status, whose select options are
            // the three status names.
            Assert.Equal("input,input,input,input,input,input,dateRange,select,number", string.Join(",", manifest.Select(m => m.filterType)));
            Assert.Equal(new[] { 15, 15, 15, 15, 15, 15, 12, 100, 12 }, manifest.Select(m => m.firstElementWidth));
            Assert.Equal(new[] { "Un-Approved", "Active", "Dormant" }, ((List<KeyValuePair<string, string>>)manifest[7].filterData).Select(s => s.Value));
        }
    }
}
