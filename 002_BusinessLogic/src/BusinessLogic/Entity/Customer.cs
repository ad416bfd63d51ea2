/*
 * Stores, fetches and pages customer documents in the MongoDB "Customer" collection, and describes
 * the filter controls a grid shows for them. The connection comes from two application settings
 * read when an instance is created, and each method opens the collection by name on the shared
 * database handle. Search turns the controller's grid request into filters. For each column it
 * passes one filter built from that column's own text and one built from the shared search text to
 * inherited helpers. It then joins the inherited AND and OR predicate lists, reports the total
 * match count back to the controller and returns one sorted page. GetColumnFilterManifest lists
 * the filter controls in display order, and GetStatus supplies the status choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Linq.Expressions;

using Common.Entity.Customer;
using Common.Generic;


using System.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using LinqKit;
using Common;
using BusinessLogic.Generic;

namespace BusinessLogic.Entity
{
    public class Customer : Base<CustomerGrid>, ISearch<CustomerGrid>, IFilterGrid
    {
        /// <summary>
        /// Both settings are read by field initializers, which run before the constructor body, so
        /// the address and database name are already set when the constructor builds the client.
        /// </summary>
        protected string mongoDBAddress = System.Configuration.ConfigurationSettings.AppSettings["MongoDBAddress"].ToString();
        protected string mongoDBDatabaseName = System.Configuration.ConfigurationSettings.AppSettings["MongoDBDatabaseName"].ToString();



        protected MongoDatabaseSettings mongoSet;

        protected MongoClient client;
        protected IMongoDatabase database;


        /// <summary>
        /// Holds the page from the latest Search, which returns it as a new array.
        /// </summary>
        protected List<CustomerGrid> customers;


        public Customer()
        {
            mongoSet = new MongoDatabaseSettings();


            // Each instance creates its own client for the configured address and keeps one
            // database handle that every method reuses.
            client = new MongoClient(mongoDBAddress);
            database = client.GetDatabase(mongoDBDatabaseName);
        }

        /// <summary>
        /// Inserts the document as given and returns the same object. The id is read only after
        /// InsertOne, so the ref parameter carries the value stored with the document.
        /// </summary>
        public CustomerGrid Save(CustomerGrid doc, ref string id)
        {
            var customerCollection = database.GetCollection<CustomerGrid>("Customer");
            customerCollection.InsertOne(doc);
            id = doc.Id.ToString();
            return doc;

        }

        /// <summary>
        /// Returns the first document that matches the caller's filter, or the default when none
        /// does. Only the listed fields are loaded, so any other property of the result keeps its
        /// default value.
        /// </summary>
        public CustomerGrid Get(FilterDefinition<CustomerGrid> filter)
        {
            var customerCollection = database.GetCollection<CustomerGrid>("Customer");
            var projection = Builders<CustomerGrid>.Projection
                .Include(x => x.Id)
                .Include("company")
                .Include("contactPerson")
                .Include("phone")
                .Include("fax")
                .Include("CreatedBy")
                .Include("DocumentGroupId")
                .Include("DocumentGroupName")
                .Include("DocumentTypeName")
                .Include("StateCode")
                .Include("StateName")
                .Include("FolderName")
                .Include("Email")
                .Include("ClientName")
                .Include("ClientEmail")
                .Include("OrderStatusId")
                .Include("OrderStatusName");

            return customerCollection.Find(filter).Project<CustomerGrid>(projection).FirstOrDefault();
        }


        public virtual CustomerGrid[] Search(IBaseController iBaseController)
        {
            GridParameterCollector gridParameterCollector = iBaseController.GenerateGridParameterCollector();
            var customerCollection = database.GetCollection<CustomerGrid>("Customer");


            // The shared search text is trimmed once and kept in an inherited field, where every
            // column's shared-text filter reads it.
            genericSearchText = gridParameterCollector.searchText.Trim();
            foreach (ColumnParameterCollector column in gridParameterCollector.columnCollector)
            {
                // Each column's own text is trimmed before use, so text made only of whitespace
                // counts as empty in the checks below.
                searchColumnText = column.columnSearchText.Trim();
                switch (column.dataName)
                {
                    // The column filter is anchored with ^ and matches from the start of the
                    // value, while the shared-text filter is unanchored and matches anywhere. Both
                    // are case-insensitive, and Regex.Escape makes the user text literal. For
                    // example, column text "ab" becomes ^ab.* and matches "Abc" but not "Xab",
                    // while shared text "ab" matches both.
                    case "company":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.company, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.company, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), x => x.company);
                        break;
                    case "contactPerson":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.contactPerson, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.contactPerson, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), c => c.contactPerson);
                        break;
                    case "phone":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.phone, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.phone, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), c => c.phone);
                        break;
                    case "fax":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.fax, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.fax, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), c => c.fax);
                        break;
                    case "city":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.city, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.city, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), c => c.city);
                        break;
                    case "region":
                        EvaluateFilterMongoDBExpression(column, Builders<CustomerGrid>.Filter.Regex(u => u.region, new BsonRegularExpression("^" + Regex.Escape(searchColumnText) + ".*", "i")), Builders<CustomerGrid>.Filter.Regex(u => u.region, new BsonRegularExpression(Regex.Escape(genericSearchText) + ".*", "i")), c => c.region);
                        break;

                    #region Status
                    case "status":
                        // These locals let the expressions keep this column's values, even though
                        // the inherited text fields are reassigned for every column.
                        string statusColumnText = searchColumnText;
                        string statusGenericText = genericSearchText;
                        
                        Expression<Func<CustomerGrid, bool>> findForOrFilter = null;
                        Expression<Func<CustomerGrid, bool>> findForAndFilter = null;
                        // An empty status or "-1" adds no column filter and leaves the AND side
                        // null. The shared text is always offered as an exact equality match on
                        // status.
                        if (searchColumnText.Length > 0 && searchColumnText != "-1")
                            findForAndFilter = x => x.status == statusColumnText;

                        findForOrFilter = x => x.status.Equals(statusGenericText);

                        EvaluateFilterMongoDB(column, findForAndFilter, findForOrFilter, x => x.status);
                        break;
                    #endregion

                    #region created date
                    case "createdDate":
                        // With no date text, the column takes part only in sorting, and only when
                        // it is orderable; both filters are passed as null.
                        if (searchColumnText.Trim().Length == 0)
                        {
                            if (column.isColumnOrderable)
                                EvaluateFilterMongoDB(column, null, null, x => x.createdDate);
                        }
                        else
                        {
                            // Filled text has the form flag,start-end. A first token of "false"
                            // skips the column entirely, sorting included. Otherwise the second
                            // token is split on '-' into a start and an end, so the dates
                            // themselves must not contain hyphens. Both bounds are inclusive, and
                            // the same range serves the AND and the OR side.
                            string[] columnSearchText = searchColumnText.Split(',');
                            if (columnSearchText[0] == "false")
                                break;
                            string dateRange = columnSearchText[1];
                            string[] dates = dateRange.Split('-');
                            var startDate = DateTime.Parse(dates[0]);
                            var endDate = DateTime.Parse(dates[1]);
                            EvaluateFilterMongoDB(column, x => x.createdDate >= startDate
                                    && x.createdDate <= endDate, x => x.createdDate >= startDate && x.createdDate <= endDate, x => x.createdDate);
                        }
                        break;
                    #endregion

                    #region balance
                    case "balance":
                        if (searchColumnText.Trim().Length == 0)
                        {
                            if (column.isColumnOrderable)
                                EvaluateFilterMongoDB(column, null, null, x => x.balance);
                        }                        
                        else
                        {
                            // Balance text is comma-separated, and its second token holds the
                            // number. An empty number falls back to sorting only, the same as an
                            // empty column.
                            string[] searchTokens = searchColumnText.Split(',');
                           

                            var balance_s = searchTokens[1].Trim();

                            if (balance_s.Trim().Length == 0)
                            {
                                if (column.isColumnOrderable)
                                    EvaluateFilterMongoDB(column, null, null, x => x.balance);
                            }

                            else
                            {
                                // For column text whose second token is "250", the value parses to
                                // 250 using the current culture's number format. Less-or-equal,
                                // equal and greater-or-equal filters against it are all built and
                                // passed along with the full raw text.
                                var balance_d = double.Parse(balance_s);
                                EvaluateNumericComparisonFilterMongoDB(column, searchColumnText, "balance", x => x.balance, Builders<CustomerGrid>.Filter.Lte(c => c.balance, balance_d), Builders<CustomerGrid>.Filter.Eq(c => c.balance, balance_d), Builders<CustomerGrid>.Filter.Gte(c => c.balance, balance_d));
                            }


                        }

                        break;
                    #endregion
                    default:
                        break;
                }
            }


            // Column filters are joined with And. If any shared-text filters exist, they are
            // joined with Or, and that result is ANDed with the column filters, or with the empty
            // filter when there are none. The filter stays null only when neither flag is set.
            FilterDefinition<CustomerGrid> filter = null;

            if (isAndPredicateAdded)
            {
                filter = Builders<CustomerGrid>.Filter.And(andPredicateMongoDB);
            }
            if (isOrPredicateAdded)
            {
                filter = Builders<CustomerGrid>.Filter.Or(orPredicateMongoDB) & (filter ?? Builders<CustomerGrid>.Filter.Empty);
            
            }

            #region total row
            // The total is counted before paging, so the grid learns how many rows match overall.
            // Without any filter it counts documents whose company is not empty, the same
            // condition the unfiltered page query uses.
            if (iBaseController != null)
            {
                int count = 0;
                if (filter != null)
                    count = Convert.ToInt32(customerCollection.Find(filter).Count());
                else
                    count = Convert.ToInt32(customerCollection.Count(u => u.company!=""));

                iBaseController.SetGridTotalRows(count);
            }
            #endregion

            // This projection differs from the one in Get: it loads the grid columns, including
            // city, region, balance, status and createdDate, and leaves out fields such as
            // DocumentGroupId.
            var projection = Builders<CustomerGrid>.Projection
                        .Include(x => x.Id)
                        .Include("company")
                        .Include("contactPerson")
                        .Include("createdDate")
                        .Include("phone")
                        .Include("CreatedBy")
                        .Include("fax")
                        .Include("email")
                        .Include("city")
                        .Include("region")
                        .Include("balance")
                        .Include("status");

            if (gridParameterCollector != null)
            {


                // Sorting uses the inherited sort definition built during the column pass. The
                // request's start and length give the offset and page size, so start 20 with
                // length 10 returns the rows ranked 21 to 30.
                if (filter == null)
                    customers = customerCollection.Find(x => x.company != "").Sort(sortDefMongoDB).Project<CustomerGrid>(projection).Skip(gridParameterCollector.start).Limit(gridParameterCollector.length).ToList();
                else
                    customers = customerCollection.Find(filter).Sort(sortDefMongoDB).Project<CustomerGrid>(projection).Skip(gridParameterCollector.start).Limit(gridParameterCollector.length).ToList();
            }

            return customers.ToArray();
        }

        /// <summary>
        /// Registers one filter control per grid column, in display order, and returns the
        /// inherited manifest list that these calls fill. The text columns use an input control,
        /// the date a dateRange control, status a select fed by GetStatus and balance a number
        /// control.
        /// </summary>
        public virtual List<ColumnFilterManifest> GetColumnFilterManifest(IBaseController iBaseController)
        {

            AddColumnControl("Company", null, FitlerType.input.ToString(), 15, 0);
            AddColumnControl("Contact Person", null, FitlerType.input.ToString(), 15, 0);
            AddColumnControl("Phone", null, FitlerType.input.ToString(), 15, 0);
            AddColumnControl("Fax", null, FitlerType.input.ToString(), 15, 0);
            AddColumnControl("City", null, FitlerType.input.ToString(), 15, 0);
            AddColumnControl("Region", null, FitlerType.input.ToString(), 15, 0);

            
            AddColumnControl("Date", null, FitlerType.dateRange.ToString(), 12, 0);
            AddColumnControl("Status", GetStatus(), FitlerType.select.ToString(), 100, 0);
            AddColumnControl("Balance", null, FitlerType.number.ToString(), 12, 0);
            
            return manifestList;
        }
        /// <summary>
        /// Gives the three status options as key/value pairs, in the order shown, where each key
        /// and value is the same label.
        /// </summary>
        protected object GetStatus()
        {
            string[] statuses = new string[] { "Un-Approved", "Active", "Dormant" };
            return statuses.Select(st => new KeyValuePair<string, string>(st, st)).ToList();
        }
        
    }
}
