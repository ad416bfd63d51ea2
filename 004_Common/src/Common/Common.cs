/*
 * Holds one customer grid row as plain settable properties with no logic. It carries a numeric id,
 * a string id and a MongoDB ObjectId side by side, plus contact, location, balance, name, creation
 * date and status fields.
 */
using System;
using Common.Generic;
using System.Web;
using MongoDB.Bson;

namespace Common.Entity.Customer
{
    public class CustomerGrid
    {
        public double id { get; set; }
        public string idStr { get; set; }
        public string company { get; set; }
        public string contactPerson { get; set; }
        public string phone { get; set; }
        public string fax { get; set; }
        public string email { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string country { get; set; }
        public int countryId { get; set; }
        public int balance { get; set; }
        /// <summary>
        /// Id differs from id only by letter case, so the two are separate properties; this one
        /// holds a BSON ObjectId.
        /// </summary>
        public ObjectId Id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public DateTime createdDate { get; set; }
        public string status { get; set; }
    }
}
