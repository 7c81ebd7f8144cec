/*
 * Starts db4oMembershipProvider through its parameterless constructor. Its connectionStringName
 * "db4ostart" is resolved from the test assembly's config. The test creates and validates one
 * user, then opens the resulting db4o file directly to count the stored User records.
 */
namespace SolteFen.Providers
{
    using System.Collections.Specialized;
    using System.IO;
    using System.Web.Security;
    using Db4objects.Db4o;
    using NUnit.Framework;


    /// <summary>
    /// The provider as ASP.NET starts it: the parameterless constructor, with the connection
    /// string and machine key of the test assembly's config file (tests/App.config).
    /// </summary>
    [TestFixture]
    public class db4oMembershipProviderStartTests
    {
        [Test]
        public void ParameterlessConstructor_UsesTheApplicationConfig()
        {
            NameValueCollection config = new NameValueCollection();
            config.Add("connectionStringName", "db4ostart");
            config.Add("passwordFormat",       "Hashed");
            db4oMembershipProvider provider = new db4oMembershipProvider();
            provider.Initialize("start", config);

            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1!", "email1", null, null, true, null, out status);
            try
            {
                Assert.AreEqual(MembershipCreateStatus.Success, status);
                Assert.IsTrue(provider.ValidateUser("username1", "password1!"));
                // A direct open of the file is used to confirm that exactly one User record was
                // written.
                using (IObjectContainer db = Db4oFactory.OpenFile("db4ostart.db4o"))
                    Assert.AreEqual(1, db.Query<User>().Count);
            }
            finally
            {
                // The delete sits in finally so that, even after a failed assertion, the next run
                // starts without a file that already holds username1.
                File.Delete("db4ostart.db4o");
            }
        }
    }
}
