/*
 * Contract for releasing every license held under one application name.
 */
namespace GARVAREN
{
    public interface ApplicationInterface
    {
        void ReleaseAllLicenses(string applicationName);
    }
}
