namespace SolteFen.Providers
{
    using System.Configuration;

    /// <summary>Resolves connection strings from the application's &lt;connectionStrings&gt;.</summary>
    public class ConfigurationConnectionStringStore : IConnectionStringStore
    {
        /// <summary>The named connection string, or null when the configuration has none by that name.</summary>
        public string GetConnectionString(string connectionStringName)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            return null == settings ? null : settings.ConnectionString;
        }
    }
}
