/*
 * Maps one customer record to plain properties; balance and countryId are nullable, so absent
 * database values arrive as null, not zero.
 */
namespace AccessLayer
{
    using System;
    
    public class customer
    {
        public int customerID { get; set; }
        public string company { get; set; }
        public string contactPerson { get; set; }
        public string phone { get; set; }
        public string fax { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public Nullable<int> balance { get; set; }
        public Nullable<int> countryId { get; set; }
    }
}
