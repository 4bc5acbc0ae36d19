using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using Moq;
using Solriren.Data.Identity;
using Solriren.Data.Models.Identity;
using Solriren.Web.Filters;
using Xunit;

namespace Solriren.Tests;

public class AccessTests
{
    [Fact]
    public void AuthorizedUserIdIsTheIdClaimOfThePrincipal()
    {
        // The user store belongs to sign-in, which the program does not have.
        var users = new UserManager<User>(Mock.Of<IUserStore<User>>(), Options.Create(new IdentityOptions()), null, null, null, null, null, null, null);
        // Builds a provider over a principal that holds only the given claims, with the shared
        // user manager.
        AuthorizedUserProvider Provider(params Claim[] claims) =>
            new(new AuthorizedUser(new ClaimsPrincipalProvider(new ClaimsPrincipal(new ClaimsIdentity(claims, "test"))), users));

        // The id comes from the NameIdentifier claim, not from Name: 42 is expected, not 7.
        Assert.Equal(42, Provider(new Claim(ClaimTypes.NameIdentifier, "42"), new Claim(ClaimTypes.Name, "7")).GetAuthorizedUser().Id);
        // With no NameIdentifier claim the id reads 0 and nothing throws.
        Assert.Equal(0, Provider(new Claim(ClaimTypes.Name, "7")).GetAuthorizedUser().Id);
    }

    /// <summary>
    /// Loopback, same-as-local and unknown remote addresses pass on plain http. A foreign remote
    /// passes only over https.
    /// </summary>
    [Theory]
    [InlineData("127.0.0.1", null, "http", true)]
    [InlineData("192.168.1.5", "192.168.1.5", "http", true)]
    [InlineData(null, "192.168.1.5", "http", true)]
    [InlineData("203.0.113.7", "192.168.1.5", "https", true)]
    [InlineData("203.0.113.7", "192.168.1.5", "http", false)]
    public void LocalOrSecureRequestsPassAndRemotePlainOnesAreRefused(string remote, string local, string scheme, bool passes)
    {
        var http = new DefaultHttpContext();
        http.Connection.RemoteIpAddress = remote == null ? null : IPAddress.Parse(remote);
        http.Connection.LocalIpAddress = local == null ? null : IPAddress.Parse(local);
        http.Request.Scheme = scheme;
        // IsHttps is kept in step with the scheme, so the filter sees the same answer whichever it
        // reads.
        http.Request.IsHttps = scheme == "https";
        http.Request.Method = "POST";
        var context = new AuthorizationFilterContext(new ActionContext(http, new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>());

        new RequireSecureConnectionFilter().OnAuthorization(context);

        // A passing request leaves Result null. A refused one gets a 403 StatusCodeResult.
        Assert.Equal(passes, context.Result == null);
        if (!passes)
        {
            Assert.Equal(StatusCodes.Status403Forbidden, Assert.IsType<StatusCodeResult>(context.Result).StatusCode);
        }
    }
}
