/*
 * Signs random ids with an HMAC key built from the constructor's string, and checks those
 * signatures on incoming WCF calls. WCF calls CheckAccessCore for each operation. The token
 * contract passes untouched, while every other call needs an Authorization header with a correctly
 * signed token. No token is stored, so any token signed with the same secret stays valid for as
 * long as that secret is used.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    /// <summary>
    /// Issues tokens signed with the server's secret through the "Auth" endpoint and admits only calls to that endpoint
    /// and calls whose header "Authorization: Bearer &lt;token&gt;" carries such a token.
    /// </summary>
    public class AuthorizationManagerService : ServiceAuthorizationManager, IAuthorizationManagerContract
    {
        /// <summary>
        /// Matched case-insensitively; its length of seven is what Substring skips before the
        /// token.
        /// </summary>
        private const string BEARER = "Bearer ";

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(AuthorizationManagerService));
        private readonly byte[] _chiffre;

        public AuthorizationManagerService(string chiffre)
        {
            // The secret's UTF-8 bytes are the HMAC key; a null secret throws instead of yielding
            // a key.
            _chiffre = Encoding.UTF8.GetBytes(chiffre ?? throw new ArgumentNullException(nameof(chiffre)));
        }

        /// <summary>
        /// A token is "&lt;random id&gt;.&lt;HMAC-SHA256 of the id with the secret, hex&gt;".
        /// </summary>
        public string GetToken()
        {
            // Format N gives 32 hex digits with no hyphens or dots, so the token splits into
            // exactly two parts.
            var id = Guid.NewGuid().ToString("N");
            return id + "." + Sign(id);
        }

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            if (operationContext.EndpointDispatcher?.ContractName == nameof(IAuthorizationManagerContract))
            {
                return true;
            }

            // Non-HTTP calls carry no HttpRequestMessageProperty, so authorization ends up null
            // and the call is refused.
            operationContext.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out object property);
            var authorization = (property as HttpRequestMessageProperty)?.Headers[HttpRequestHeader.Authorization];

            if (authorization != null && authorization.StartsWith(BEARER, StringComparison.OrdinalIgnoreCase) && IsValidToken(authorization.Substring(BEARER.Length).Trim()))
            {
                return true;
            }

            _log.Warn(nameof(CheckAccessCore), "Call without a valid token refused.");
            return false;
        }

        private bool IsValidToken(string token)
        {
            var parts = token.Split('.');
            // For example, id.SIG with SIG in upper case passes after lowering. A token like a.b.c
            // has three parts and fails, as does a token without a dot.
            return parts.Length == 2 && Sign(parts[0]) == parts[1].ToLowerInvariant();
        }

        private string Sign(string id)
        {
            // A fresh HMAC per call means concurrent checks never share one hashing object.
            using (var hmac = new HMACSHA256(_chiffre))
            {
                // BitConverter yields pairs like 3F-A0. Removing the hyphens and lowering gives 64
                // lowercase hex digits, the form IsValidToken compares.
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(id))).Replace("-", "").ToLowerInvariant();
            }
        }

        public void Dispose()
        {
        }
    }
}
