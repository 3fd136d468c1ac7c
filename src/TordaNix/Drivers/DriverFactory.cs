/*
 * Returns a new import driver instance on every call.
 */
namespace TordaNix.Drivers
{
    public static class DriverFactory
    {
        public static IImportDriver GetImportDriver()
        {
            return new ImportDriver();
        }
    }
}
