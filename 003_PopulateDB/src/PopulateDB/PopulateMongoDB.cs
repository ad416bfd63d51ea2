/*
 * Builds 500,000 fake CustomerGrid records with Bogus using English-locale rules. It then passes
 * each record in turn to one shared Customer instance's Save method, and all of those calls share
 * a single response string.
 */
using System;
using System.Linq;
using Bogus;
using Common.Entity.Customer;
using BusinessLogic.Entity;

namespace PopulateDB
{
    public class PopulateMongoDB
    {
        public void PopulateCollection() {
            string[] status = new[] { "Un-Approved", "Active", "Dormant" };
            var faker = new Faker<CustomerGrid>("en")
                .RuleFor(c => c.company, f => f.Company.CompanyName())
                .RuleFor(c => c.firstName, f => f.Name.FirstName())
                .RuleFor(c => c.lastName, f => f.Name.LastName())
                .RuleFor(c => c.contactPerson, (f, u) => u.firstName + " " + u.lastName)
                .RuleFor(c => c.phone, f => f.Phone.PhoneNumber())
                .RuleFor(c => c.fax, f => f.Phone.PhoneNumber())
                .RuleFor(c => c.city, f => f.Address.City())
                .RuleFor(c => c.region, f => f.Address.State())
                .RuleFor(c => c.balance, f => f.Random.Int(0, 30000))
                .RuleFor(c => c.email, (f, u) => f.Internet.Email(u.firstName, u.lastName))
                .RuleFor(c => c.createdDate, f => f.Date.Between(DateTime.Parse("1/1/2001"), DateTime.Now))
                .RuleFor(c => c.status, f => f.PickRandom(status));

            // All records are built in memory before any of them is saved.
            var users = faker.Generate(500000);
            var customer = new Customer();
            string response = "";
            foreach (var user in users) {
                customer.Save(user, ref response);
            }
        }
    }
}
