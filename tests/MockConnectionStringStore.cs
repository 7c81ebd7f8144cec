namespace SolteFen.Providers
{
    using System;

    /// <summary>
    /// Resolves the name the fixtures configure to a db4o file in the working folder. Configuration
    /// names are case-insensitive, and the fixtures spell this one two ways.
    /// </summary>
    public class MockConnectionStringStore : IConnectionStringStore
    {
        public static readonly string DBFileName = "db4otest.db4o";

        public string GetConnectionString(string connectionStringName)
        {
            return string.Equals("connectionStringName", connectionStringName, StringComparison.OrdinalIgnoreCase) ? DBFileName : null;
        }
    }
}
