/*
 * The entry point runs a single population pass and ignores command-line arguments.
 */
namespace PopulateDB
{
    class Program
    {
        static void Main(string[] args)
        {
            PopulateDB.PopulateMongoDB populateDB = new PopulateDB.PopulateMongoDB();
            populateDB.PopulateCollection();
        }
    }
}
