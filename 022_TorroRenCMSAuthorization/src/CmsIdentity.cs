using System;
using System.Collections.Generic;
using System.IdentityModel;
using System.Security.Claims;

namespace TorroRen.CMS.Authorization
{
    /// <summary>
    /// Subject identity abstraction taht contains data about the user trying to gain access to a resource.
    /// </summary>
    public class CmsIdentity : ClaimsIdentity
    {
        /// <summary>
        /// XmlSerializer needs this constructor. It only round-trips settable public members, so of
        /// the members declared here only Login and Password are restored.
        /// </summary>
        public CmsIdentity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TorroRen.CMS.Authorization.CmsIdentity"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="clientName">Name of the client.</param>
        /// <param name="claims">The claims.</param>
        public CmsIdentity(Guid id, string name, string clientName, IEnumerable<Claim> claims)
            : base(claims)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Id = id;
            Name = name;
            ClientName = clientName;
        }

        /// <summary>
        /// Counts as authenticated only when a System claim with the Desktop value is present. The
        /// authentication type plays no part.
        /// </summary>
        public override bool IsAuthenticated
        {
            get
            {
                return HasClaim(ClaimTypes.System, CmsSystemTypes.Desktop);
            }
        }

        public override string Name { get; }

        public string ClientName { get; }

        public Guid Id { get; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
