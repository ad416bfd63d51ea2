/*
 * Holds one country record: an integer key and a text value.
 */
namespace AccessLayer
{
    public class country
    {
        public int countryId { get; set; }
        public string country1 { get; set; }
    }
}
