// Stand-in for the product's sign-in service: checks HTTP Basic credentials against a small users file
// (one "name:password:role,role" line each) and gives the request a principal with those roles.
// A request without credentials stays anonymous; wrong credentials get 401.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.SignIn
{
    public class BasicAuthenticationHandler : DelegatingHandler
    {
        private readonly string _usersFile;

        public BasicAuthenticationHandler(string usersFile)
        {
            _usersFile = usersFile;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var header = request.Headers.Authorization;
            if (header != null && header.Scheme == "Basic")
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter ?? "")).Split(new[] { ':' }, 2);
                var user = File.ReadAllLines(_usersFile)
                    .Select(line => line.Split(':'))
                    .FirstOrDefault(f => f.Length == 3 && credentials.Length == 2 && f[0] == credentials[0] && f[1] == credentials[1]);
                if (user == null)
                    return Task.FromResult(request.CreateResponse(HttpStatusCode.Unauthorized));
                var principal = new GenericPrincipal(new GenericIdentity(user[0], "Basic"),
                    user[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                request.GetRequestContext().Principal = principal;
                Thread.CurrentPrincipal = principal;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
