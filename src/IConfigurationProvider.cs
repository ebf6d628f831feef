/*
 * Contract for setting a connection string and reading one back.
 */
namespace SelbeVel
{
    public interface IConfigurationProvider
    {
        void SetConnectionString(string sConnStr);

        string ConnectionString { get; }
    }
}
