/*
 * Identity user keyed by long that adds an Enabled flag.
 */
using Microsoft.AspNetCore.Identity;

namespace Solriren.Data.Models.Identity
{
    public class User : IdentityUser<long>
    {
        public bool Enabled { get; set; }
    }
}
