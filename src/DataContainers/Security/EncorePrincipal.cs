/*
 * A principal for the current thread that carries a company id; it has no roles, so IsInRole is
 * false for any role. Both values are fixed once built.
 */
using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    public class EncoreIdentity : GenericIdentity
    {
        public EncoreIdentity(string name, int companyId)
            : base(name)
        {
            CompanyId = companyId;
        }

        public int CompanyId { get; private set; }
    }

    public class EncorePrincipal : GenericPrincipal
    {
        public EncorePrincipal(EncoreIdentity identity)
            : base(identity, new string[0])
        {
            EncoreIdentity = identity;
        }

        public EncoreIdentity EncoreIdentity { get; private set; }
    }
}
