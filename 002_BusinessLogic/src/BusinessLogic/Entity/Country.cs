/*
 * Returns every country as anonymous value/text pairs, each call reading through a new data
 * context.
 */
using System.Linq;
using AccessLayer;
using BusinessLogic.Generic;

namespace BusinessLogic.Entity
{
    public class Country : IMasterData
    {
        public object GetAll()
        {
            var entities = new DataTableEntities();

            // ToList runs the query here, so the caller gets a filled list rather than a deferred
            // query.
            return entities.countries.Select(co => new {value = co.countryId, text = co.country1}).ToList();
        }
    }
}
