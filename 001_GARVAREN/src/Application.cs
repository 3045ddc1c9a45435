/*
 * Forwards a release-all-licenses request for the named application to a separate licensing class.
 */
namespace GARVAREN
{
    public class Application : GARVAREN.ApplicationInterface
    {
        public void ReleaseAllLicenses(string applicationName)
        {
            Soraco.GarvarenQlmLicensing.ReleaseAllLicenses(applicationName);
        }
    }
}
