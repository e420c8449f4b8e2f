namespace Renlerio.NetSuite.Core
{
    using System.Collections.Generic;
    using MPC.Common.Integration.NetSuite;

    /// <summary>
    /// Convenience class to encapsulate NetSuite credential info.
    /// </summary>
    public sealed class NsServiceCredential
    {
        /// <summary>
        /// Initialize a new instance of this class to defaults.
        /// </summary>
        private NsServiceCredential()
        {
            // Both public constructors chain here, so SsoRoles is never null after construction
            // unless it is set to null later.
            SsoRoles = new List<NsRoleRef>();
        }

        /// <summary>
        /// Here RoleId comes from the identifier, while Email and Password stay null. IsLoginReady
        /// is therefore false unless they are set afterwards.
        /// </summary>
        public NsServiceCredential(INetSuiteIdentifier identifier, NsSingleSignOn nsOAuth = null) : this()
        {
            if(identifier == null)
                throw new System.ArgumentNullException("identifier");

            Identifier = identifier;

            RoleId = identifier.RoleId;

            NsOAuth = nsOAuth;
        }

        public NsServiceCredential(INetSuiteIdentifier identifier, string email, string password, string roleId) : this()
        {
            if(identifier == null)
                throw new System.ArgumentNullException("identifier");

            Identifier = identifier;

            Email = email;
            Password = password;
            RoleId = roleId;
            SsoRoles = new List<NsRoleRef>();
        }

        /// <summary>
        /// Get/set the NetSuite OAuth values
        /// </summary>
        public NsSingleSignOn NsOAuth { get; set; }

        /// <summary>
        /// Get the NetSuite account identifier data.
        /// </summary>
        public INetSuiteIdentifier Identifier { get; private set; }

        /// <summary>
        /// Get or set the login email.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Get or set the login password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Get or set the login role ID.
        /// </summary>
        public string RoleId { get; set; }

        /// <summary>
        /// Get or set the login SSO Internal Id.
        /// </summary>
        public string SsoInternalId { get; set; }

        /// <summary>
        /// Get or set the login SSO Email.
        /// </summary>
        public string SsoEmail { get; set; }

        /// <summary>
        /// Get or set the login SSO roles.
        /// </summary>
        public IList<NsRoleRef> SsoRoles { get; set; }

        /// <summary>
        /// Get whether this instance represents an OAuth credential.
        /// </summary>
        public bool IsOAuthCredential { get { return (NsOAuth != null); } }

        /// <summary>
        /// Get whether the credentials represent enough info to complete a login.
        /// </summary>
        public bool IsLoginReady
        {
            get 
            {
                // This only covers the email/password login. An OAuth credential with no email
                // reports false here.
                if (Identifier == null || Identifier.Account == null || Email == null || Password == null || RoleId == null)
                {
                    return false;
                }

                return true;
            }
        }

    }
}
