/*
 * Main is empty, so running this assembly does nothing.
 */
using Solriren.Shared.Attributes;

namespace Solriren.Data
{
    public class Program
    {
        [UnitTestCoverageExclude("Empty")]
        public static void Main(string[] args)
        {
            
        }
    }
}
