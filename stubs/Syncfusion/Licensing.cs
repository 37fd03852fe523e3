// Stands in for the licensing package of the office-document component suite: the stand-ins in this
// project need no key, so registering one does nothing and records nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
