/*
 * Lists the client-side roles that ApplicationContext derives from a server role plus the user's
 * approval and customer-element flags.
 */
namespace Application
{
	public enum ApplicationRoles
    {
        SpAdmin,
        SpAdminNotActivated,
        SpTechAdmin,
        TechAdmin,
        SpTechUser,
        CustomerAdmin,
        CustomerUser,
        CorpAdmin,
        CorpTechAdmin,
        CorpTechUser,
        PersonalUser,
        FreePersonalUser,
    }
}
