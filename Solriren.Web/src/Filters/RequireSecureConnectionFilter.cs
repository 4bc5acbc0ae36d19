using Solriren.Web.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Solriren.Web.Filters
{
    /// <summary>
    /// // Custom implementation of Microsoft's 
    /// Microsoft.AspNetCore.Mvc.RequireHttpsAttribute
    /// It won't redirect to https if the connection is 
    /// local or connected via wifi with a static ip for the UI.
    /// </summary>
    [Shared.Attributes.UnitTestCoverageExcludeAttribute("HttpContext is difficult to mock.")]
    public class RequireSecureConnectionFilter : RequireHttpsAttribute
    {
        public override void OnAuthorization(AuthorizationFilterContext filterContext)
        {
            // Local connections skip the HTTPS requirement entirely, so plain HTTP requests from
            // them pass without redirect or rejection.
            if (filterContext.HttpContext.Connection.IsLocal())
            {

            } else
            {
                // Non-local requests get the standard RequireHttpsAttribute handling.
                base.OnAuthorization(filterContext);
            }
        }
    }
}
