/*
 * Builds a filtered, sorted and paged grid query over TDriveClassGrid rows, for either a LINQ
 * IQueryable or the MongoDB driver. For each grid column a subclass calls one of the Evaluate
 * methods: a column with its own search text adds an AND condition, otherwise the grid-wide search
 * text adds an OR condition, and an orderable column sets the sort. The LINQ path keeps its state
 * in andPredicate, orPredicate and records, and the MongoDB path in the two filter lists and
 * sortDefMongoDB, while the three flags are shared by both paths. ForgeGridData then applies the
 * LINQ state in one pass and returns the requested page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using LinqKit;
using LinqKit.Core;
using System.Linq.Expressions;
using Common.Generic;
using System.Text.RegularExpressions;

namespace BusinessLogic.Entity
{
    /// <summary>
    /// Generic base for grid entities. The records field must be assigned before any LINQ ordering
    /// method or ForgeGridData runs, because they all read and replace it.
    /// </summary>
    public class Base<TDriveClassGrid> : IDisposable
    {
        /// <summary>
        /// Set by either ordering method; when still false, ForgeGridData falls back to the default
        /// order expression.
        /// </summary>
        protected bool hasOrderByClause = false;
        /// <summary>
        /// These two flags tell ForgeGridData whether a Where is needed. Without them, the
        /// untouched orPredicate, which starts as False, would filter out every row.
        /// </summary>
        protected bool isAndPredicateAdded = false;
        protected bool isOrPredicateAdded = false;

        protected IBaseController iBaseController;
        protected IQueryable<TDriveClassGrid> records;
        protected List<ColumnFilterManifest> manifestList = new List<ColumnFilterManifest>();
        protected string searchColumnText = "";
        protected string genericSearchText = "";
        
        /// <summary>
        /// The AND chain starts from True and the OR chain from False, the identity values for each
        /// operator. Appending with And or Or then never changes the meaning of the first real
        /// condition.
        /// </summary>
        protected Expression<Func<TDriveClassGrid, bool>> andPredicate = PredicateBuilder.True<TDriveClassGrid>();
        protected Expression<Func<TDriveClassGrid, bool>> orPredicate = PredicateBuilder.False<TDriveClassGrid>();

        /// <summary>
        /// MongoDB counterparts of the predicates. Conditions are only collected here and are not
        /// combined in this class.
        /// </summary>
        protected List<MongoDB.Driver.FilterDefinition<TDriveClassGrid>> andPredicateMongoDB = new List<MongoDB.Driver.FilterDefinition<TDriveClassGrid>>();
        protected List<MongoDB.Driver.FilterDefinition<TDriveClassGrid>> orPredicateMongoDB = new List<MongoDB.Driver.FilterDefinition<TDriveClassGrid>>();
        
        /// <summary>
        /// Holds a single sort definition, so the last orderable column evaluated replaces any
        /// earlier one.
        /// </summary>
        protected MongoDB.Driver.SortDefinition<TDriveClassGrid> sortDefMongoDB;        
        
        /// <summary>
        /// Applies a column's own filter when its search text is not blank and an expression is
        /// supplied. Otherwise it ORs in the generic filter when the grid-wide text is not blank.
        /// The result keeps rows that pass every column filter and at least one generic filter.
        /// Ordering is applied whether or not the column is searchable.
        /// </summary>
        protected void EvaluateFilter<U>(ColumnParameterCollector column, Expression<Func<TDriveClassGrid, bool>> columnFilterExpression, Expression<Func<TDriveClassGrid, bool>> genericFilterExpression, Expression<Func<TDriveClassGrid, U>> orderExpression)
        {
            if (column.isColumnSearchable)
            {
                if (column.columnSearchText.Trim().Length != 0 && columnFilterExpression != null)
                {
                    andPredicate = andPredicate.And(columnFilterExpression);
                    isAndPredicateAdded = true;
                }
                else
                {
                    if (genericSearchText.Trim().Length != 0)
                    {
                        if (genericFilterExpression != null)
                        {
                            orPredicate = orPredicate.Or(genericFilterExpression);
                            isOrPredicateAdded = true;
                        }
                    }
                }
            }

            OrderByField(column, orderExpression);
        }

        /// <summary>
        /// Same rule as EvaluateFilter, but the conditions go into the MongoDB lists. The lambda
        /// expressions are stored there as MongoDB FilterDefinition values.
        /// </summary>
        protected void EvaluateFilterMongoDB(ColumnParameterCollector column, Expression<Func<TDriveClassGrid, bool>> columnFilterExpression, Expression<Func<TDriveClassGrid, bool>> genericFilterExpression, Expression<Func<TDriveClassGrid, object>> orderExpression)
        {
            if (column.isColumnSearchable)
            {
                if (column.columnSearchText.Trim().Length != 0 && columnFilterExpression != null)
                {
                    andPredicateMongoDB.Add(columnFilterExpression);
                    isAndPredicateAdded = true;
                }
                else
                {
                    if (genericSearchText.Trim().Length != 0)
                    {
                        if (genericFilterExpression != null)
                        {
                            orPredicateMongoDB.Add(genericFilterExpression);
                            isOrPredicateAdded = true;
                        }
                    }
                }
            }

            OrderByFieldMongoDB(column, orderExpression);
        }

        /// <summary>
        /// Variant for callers that have already built MongoDB FilterDefinition objects instead of
        /// lambda expressions.
        /// </summary>
        protected void EvaluateFilterMongoDBExpression(ColumnParameterCollector column, MongoDB.Driver.FilterDefinition<TDriveClassGrid> columnFilterExpression, MongoDB.Driver.FilterDefinition<TDriveClassGrid> genericFilterExpression, Expression<Func<TDriveClassGrid, object>> orderExpression)
        {
            if (column.isColumnSearchable)
            {
                if (column.columnSearchText.Trim().Length != 0 && columnFilterExpression != null)
                {
                    andPredicateMongoDB.Add(columnFilterExpression);
                    isAndPredicateAdded = true;
                }
                else
                {
                    if (genericSearchText.Trim().Length != 0)
                    {
                        if (genericFilterExpression != null)
                        {
                            orPredicateMongoDB.Add(genericFilterExpression);
                            isOrPredicateAdded = true;
                        }
                    }
                }
            }

            OrderByFieldMongoDB(column, orderExpression);
        }

        /// <summary>
        /// Adds a condition to the AND list without any column or search-text checks.
        /// </summary>
        protected void EvaluateFilterForReportMongoDB(Expression<Func<TDriveClassGrid, bool>> columnFilterExpression)
        {
            andPredicateMongoDB.Add(columnFilterExpression);
            isAndPredicateAdded = true;            
        }

        /// <summary>
        /// Unconditional AND for callers that filter without column parameters.
        /// </summary>
        protected void EvaluateFilterForReport(Expression<Func<TDriveClassGrid, bool>> columnFilterExpression)
        {
            andPredicate = andPredicate.And(columnFilterExpression);
            isAndPredicateAdded = true;
        }

        /// <summary>
        /// Parses search text of the form "option,value". Option "1" means less than or equal, "2"
        /// means equal and "3" means greater than or equal, applied to the property named
        /// fieldName. For example, "3, 100" on an integer property becomes x =&gt; x.Prop &gt;=
        /// 100. Text with a token count other than two, a value that fails IsNumber, or an unknown
        /// option adds no filter.
        /// </summary>
        protected void EvaluateNumericComparisonFilter<U>(ColumnParameterCollector column, String searchColumnText, String fieldName, Expression<Func<TDriveClassGrid, U>> orderExpression)
        {
            if (column.isColumnSearchable && column.columnSearchText.Trim().Length != 0)
            {
                String[] searchTokens = searchColumnText.Split(',');

                if (searchTokens.Length == 2)
                {
                    String filterOption = searchTokens[0].Trim();
                    String filterValue = searchTokens[1].Trim();

                    if (IsNumber(filterValue))
                    {
                        Decimal amountValue = Decimal.Parse(filterValue);
                        // Builds the comparison by reflection, so fieldName must name a public
                        // property of TDriveClassGrid. Convert.ChangeType turns the decimal into
                        // the property's own type, and Expression.MakeBinary needs both operand
                        // types to match.
                        var p = typeof(TDriveClassGrid).GetProperty(fieldName);
                        ParameterExpression g = Expression.Parameter(typeof(TDriveClassGrid));
                        Expression propertyInfo = Expression.Property(g, p);
                        Expression constantValue = Expression.Constant(Convert.ChangeType(amountValue, p.PropertyType));

                        BinaryExpression condition = null;

                        switch (filterOption)
                        {
                            case "1":
                                condition = Expression.MakeBinary(ExpressionType.LessThanOrEqual, propertyInfo, constantValue);
                                break;
                            
                            case "2":
                                condition = Expression.MakeBinary(ExpressionType.Equal, propertyInfo, constantValue);
                                break;

                            case "3":
                                condition = Expression.MakeBinary(ExpressionType.GreaterThanOrEqual, propertyInfo, constantValue);
                                break;
                        }

                        if (condition != null)
                        {
                            // Wraps the comparison in a lambda over the same parameter g, so that
                            // LinqKit can merge it into the AND chain.
                            var comparisonExpression = Expression.Lambda<Func<TDriveClassGrid, bool>>(condition, g);

                            andPredicate = andPredicate.And(comparisonExpression);
                            isAndPredicateAdded = true;
                        }

                        OrderByField(column, orderExpression);
                    }
                }
            }

            OrderByField(column, orderExpression);
        }

        /// <summary>
        /// Only "asc" and "desc" sort; any other direction leaves records unchanged. In standard
        /// LINQ, a further OrderBy call sorts again rather than adding a secondary key.
        /// </summary>
        protected void OrderByField<U>(ColumnParameterCollector column, Expression<Func<TDriveClassGrid, U>> orderExpression)
        {
            if (column.isColumnOrderable)
            {
                switch (column.orderDirection)
                {
                    case "asc":
                        records = records.OrderBy(orderExpression);
                        hasOrderByClause = true;
                        break;

                    case "desc":
                        records = records.OrderByDescending(orderExpression);
                        hasOrderByClause = true;
                        break;
                }
            }
        }

        /// <summary>
        /// MongoDB form of the numeric filter. The caller supplies the three prebuilt filters, and
        /// the parsed option only chooses which one is added, so "1,5" adds lteExpression.
        /// </summary>
        protected void EvaluateNumericComparisonFilterMongoDB(ColumnParameterCollector column, String searchColumnText, String fieldName, Expression<Func<TDriveClassGrid, object>> orderExpression, MongoDB.Driver.FilterDefinition<TDriveClassGrid> lteExpression, MongoDB.Driver.FilterDefinition<TDriveClassGrid> eqExpression, MongoDB.Driver.FilterDefinition<TDriveClassGrid> gteExpression)
        {
            if (column.isColumnSearchable && column.columnSearchText.Trim().Length != 0)
            {
                String[] searchTokens = searchColumnText.Split(',');

                if (searchTokens.Length == 2)
                {
                    String filterOption = searchTokens[0].Trim();
                    String filterValue = searchTokens[1].Trim();

                    if (IsNumber(filterValue))
                    {
                        Decimal amountValue = Decimal.Parse(filterValue);
                        var p = typeof(TDriveClassGrid).GetProperty(fieldName);
                        ParameterExpression g = Expression.Parameter(typeof(TDriveClassGrid));
                        Expression propertyInfo = Expression.Property(g, p);
                        Expression constantValue = Expression.Constant(Convert.ChangeType(amountValue, p.PropertyType));

                        MongoDB.Driver.FilterDefinition<TDriveClassGrid> filterExp = null;

                        switch (filterOption)
                        {
                            case "1":                                
                                filterExp = lteExpression;
                                break;

                            case "2":                                
                                filterExp = eqExpression;
                                break;

                            case "3":                                
                                filterExp = gteExpression;
                                break;
                        }

                        if (filterExp != null)
                        {
                            andPredicateMongoDB.Add(filterExp);
                            isAndPredicateAdded = true;
                        }

                        OrderByFieldMongoDB(column, orderExpression);
                    }
                }
            }
            
            OrderByFieldMongoDB(column, orderExpression);
        }

        /// <summary>
        /// Replaces sortDefMongoDB with an ascending or descending sort on the column. Directions
        /// other than "asc" and "desc" are ignored.
        /// </summary>
        protected void OrderByFieldMongoDB(ColumnParameterCollector column, Expression<Func<TDriveClassGrid, object>> orderExpression)
        {
            if (column.isColumnOrderable)
            {
                switch (column.orderDirection)
                {
                    case "asc":
                        sortDefMongoDB = MongoDB.Driver.Builders<TDriveClassGrid>.Sort.Ascending(orderExpression);
                        
                        hasOrderByClause = true;
                        break;

                    case "desc":
                        sortDefMongoDB = MongoDB.Driver.Builders<TDriveClassGrid>.Sort.Descending(orderExpression);

                        hasOrderByClause = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after every column has been evaluated. It reads and overwrites records, so calling
        /// it a second time would stack a second set of filters and paging on top of the first.
        /// </summary>
        protected TDriveClassGrid[] ForgeGridData<T>(IBaseController iBaseController, GridParameterCollector gridParameterCollector, Expression<Func<TDriveClassGrid, T>> defaultOrderExpression)
        {
            if (!hasOrderByClause)
            {
                records = records.OrderBy(defaultOrderExpression);
            }

            if (isAndPredicateAdded)
            {
                // AsExpandable lets LinqKit expand the combined predicate so that the query
                // provider can translate it.
                records = records.AsExpandable().Where<TDriveClassGrid>(andPredicate);
            }

            if (isOrPredicateAdded)
            {
                records = records.AsExpandable().Where<TDriveClassGrid>(orPredicate);
            }

            // The total is counted after filtering but before Skip and Take, so the grid gets the
            // number of matching rows rather than the page size.
            if (iBaseController != null)
            {
                iBaseController.SetGridTotalRows(records.Count());
            }

            if (gridParameterCollector != null)
            {
                // With start 20 and length 10, rows 21 to 30 of the filtered, ordered set are
                // returned.
                records = records.Skip(gridParameterCollector.start).Take(gridParameterCollector.length);
            }

            return records.ToArray();
        }

        /// <summary>
        /// Accepts an optional minus sign, then either 0 or an integer without leading zeros, then
        /// an optional fraction that must end in a nonzero digit. For example, "-12.05" and "1.5"
        /// match, while "1.50", "007", "1." and the empty string do not. Values that pass are later
        /// handed to Decimal.Parse.
        /// </summary>
        public Boolean IsNumber(String value)
        {
            return Regex.IsMatch(value, @"^-?(([1-9]\d*)|0)(\.0*[1-9](0*[1-9])*)?$");
        }

        /// <summary>
        /// Appends one column's filter description, meaning its data, type and two element widths,
        /// to manifestList.
        /// </summary>
        protected void AddColumnControl(string columnName, object filterData, string filterType, int firstElementWidth, int secondElementWidth)
        {
            manifestList.Add(new ColumnFilterManifest
            {
                columnName = columnName, 
                filterData = filterData, 
                filterType = filterType, 
                firstElementWidth = firstElementWidth,
                secondElementWidth = secondElementWidth
            });
        }

        /// <summary>
        /// Only records that disposal happened. The class releases no resources of its own, and
        /// subclasses can override this method to add cleanup.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            disposed = true;
        }
        private Boolean disposed = false;

        /// <summary>
        /// Standard dispose pattern: it runs the virtual cleanup and then tells the garbage
        /// collector that no finalizer call is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
