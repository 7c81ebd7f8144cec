/*
 * Defines a contract that returns a connection string for a given name.
 */
namespace SolteFen.Providers
{
    public interface IConnectionStringStore
    {
        string GetConnectionString(string connectionStringName);
    }
}
