/*
 * Declares an internal class holding nothing but an empty constructor.
 */
namespace IndexCommons.Lucene
{
    internal class IndexCleaner
    {
        public IndexCleaner()
        {

        }
    }
}
