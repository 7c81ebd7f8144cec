/*
 * Tests db4oMembershipProvider set to the hashed password format against a db4o file reached
 * through a mock connection-string store. SetUp builds a fresh provider from a settings
 * collection, initializes it and registers it in the process-wide Membership.Providers collection.
 * TearDown unregisters it, calls SafeDB.DropAll and deletes the database file, so no users carry
 * over between tests. Adding and removing a provider needs the collection's read-only flag cleared
 * first through reflection and set again afterward. Some tests skip the provider and open the db4o
 * file directly to read or backdate stored User records, calling SafeDB.DropAll before they do.
 */
using System.Configuration.Provider;
using System.Reflection;
using Db4objects.Db4o;
using NUnit.Framework;
using System;
using System.IO;
using System.Web.Security;
using SolteFen.Providers;
using User = SolteFen.Providers.User;
using System.Collections.Specialized;

namespace SolteFen.db4oProviders
{
    [TestFixture]
    public class db4oMembershipProviderTestsWhenHashed
    {
        /// <summary>
        /// Settings handed to Initialize; the Initialize test asserts that each one comes back
        /// through the matching provider property.
        /// </summary>
        private NameValueCollection config;
        /// <summary>
        /// Rebuilt by every SetUp and set to null in TearDown, so no test sees another test's
        /// provider instance.
        /// </summary>
        private db4oMembershipProvider provider;
        /// <summary>
        /// Kept as a field so tests can ask it for the same connection string the provider was
        /// built with and open that file themselves.
        /// </summary>
        private IConnectionStringStore connectionStringStore;

        [SetUp]
        public void TestSetUp()
        {
            config = new NameValueCollection();
            config.Add("connectionStringName", "connectionstringname");
            config.Add("ApplicationName", "db4otest");
            config.Add("EnablePasswordReset", "true");
            config.Add("EnablePasswordRetrieval", "true");
            // Three is the limit the lockout tests push past: UnlockUser makes four bad attempts
            // and ResetPassword_UserLockedOut makes ten, all well inside the five-unit attempt
            // window. ValidateUser stays under it, with at most two failures per user.
            config.Add("MaxInvalidPasswordAttempts", "3");
            config.Add("MinRequiredNonAlphanumericCharacters", "0");
            // Every password used below is at least eight characters long ("password1" has nine),
            // so none of them should fall foul of this five-character minimum.
            config.Add("MinRequiredPasswordLength", "5");
            config.Add("PasswordAttemptWindow", "5");
            // Hashed is the format this fixture exists to cover; the Initialize test asserts that
            // it comes back as MembershipPasswordFormat.Hashed.
            config.Add("PasswordFormat", "Hashed");
            // An empty pattern adds no strength rule of its own; Initialize asserts that the
            // property returns the empty string rather than null.
            config.Add("PasswordStrengthRegularExpression", "");
            // With answers required, ResetPassword needs the stored answer, which
            // ResetPassword_WrongPasswordAnswer checks by passing an empty one.
            config.Add("RequiresQuestionAndAnswer", "true");
            // Each test user gets its own email because of the digit suffix, so unique-email
            // checking should never turn away the setup users.
            config.Add("RequiresUniqueEmail", "true");

            connectionStringStore = new MockConnectionStringStore();

            // Both dependencies are mocks, so the provider reads its connection string and
            // validation key from test code rather than from application configuration.
            provider = new db4oMembershipProvider(connectionStringStore, new MockValidationKeyInfo());
            // ProviderBase.Initialize sets Name to the first argument, so "db4otest" is the key
            // TearDown later passes to Membership.Providers.Remove.
            provider.Initialize("db4otest", config);

            // A ProviderCollection that is read-only throws NotSupportedException on Add, so the
            // flag must be cleared before registering.
            SetReadWrite();
            // ProviderCollection rejects a second provider under the same name, which is why
            // TearDown must remove this one before the next SetUp adds a new one.
            Membership.Providers.Add(provider);
            // Restores the read-only state the framework normally keeps after startup.
            Membership.Providers.SetReadOnly();
        }

        [TearDown]
        public void TestTearDown()
        {
            // Remove is also refused while the collection is read-only, so the flag is cleared
            // again here.
            SetReadWrite();
            Membership.Providers.Remove(provider.Name);
            Membership.Providers.SetReadOnly();
            // DropAll runs before the file is deleted and before any test opens the file itself.
            SafeDB.DropAll();
            // File.Delete does not throw when the file is already gone, so teardown also succeeds
            // for tests that never created a user.
            File.Delete(MockConnectionStringStore.DBFileName);
            provider = null;
        }

        /// <summary>
        /// Shared by SetUp and TearDown; the change applies to the single global
        /// Membership.Providers instance, not to a copy.
        /// </summary>
        private void SetReadWrite()
        {
            // hack to allow the setting of _ReadOnly to false
            Type t = typeof(ProviderCollection);
            // The field name is looked up by reflection, so GetField returns null and the next
            // line throws if the framework's ProviderCollection ever lacks a non-public instance
            // field named "_ReadOnly" or, as on Mono, "readOnly".
            FieldInfo fi = t.GetField("_ReadOnly", BindingFlags.Instance | BindingFlags.NonPublic) ?? t.GetField("readOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            // Only the flag is written; the caller is expected to call SetReadOnly once its Add or
            // Remove is done.
            fi.SetValue(Membership.Providers, false);
        }

        [Test]
        public void ChangePassword()
        {
            MembershipCreateStatus status;
            // The out status is overwritten by each call and never checked; these tests assume
            // creation succeeds.
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, null, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, null, out status);

            // Unknown user name: expected to return false rather than throw.
            bool result = provider.ChangePassword("foo", "password2", "newpassword");
            Assert.IsFalse(result, "ChangePassword should not have succeeded");

            // Right user, wrong old password: also expected to return false.
            result = provider.ChangePassword("username2", "foo", "newpassword");
            Assert.IsFalse(result, "ChangePassword should not have succeeded");

            // Correct old password; the change is expected to succeed.
            result = provider.ChangePassword("username2", "password2", "newpassword");
            Assert.IsTrue(result, "ChangePassword failed");

            // Using "newpassword" as the old password shows that the stored hash was replaced, not
            // just that the call returned true.
            result = provider.ChangePassword("username2", "newpassword", "newnewpassword");
            Assert.IsTrue(result, "ChangePassword failed when changing password again");
        }

        [Test]
        public void ChangePasswordQuestionAndAnswer()
        {
            MembershipCreateStatus status;
            // Explicit GUIDs are passed as provider user keys so tests can fetch users by key
            // later.
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);

            // A wrong password must stop the question and answer from being changed.
            bool result = provider.ChangePasswordQuestionAndAnswer("username1", "foo", "bar", "quux");
            Assert.AreEqual(false, result, "should have failed");
            // With the correct password the question becomes "bar" and the answer "quux".
            result = provider.ChangePasswordQuestionAndAnswer("username1", "password1", "bar", "quux");
            Assert.AreEqual(true, result, "should have succeeded 1");

            // ResetPassword takes the answer, so succeeding with "quux" shows the new answer was
            // actually stored. The generated password it returns is then used to change the
            // question and answer a second time.
            string newPassword = provider.ResetPassword("username1", "quux");
            result = provider.ChangePasswordQuestionAndAnswer("username1", newPassword, "abc", "def");
            Assert.AreEqual(true, result, "should have succeeded 2");
        }

        [Test]
        public void CreateUser()
        {
            MembershipCreateStatus status;
            // A null providerUserKey is passed, and the assertions below expect the provider to
            // generate a Guid key itself.
            MembershipUser user = provider.CreateUser("username", "password", "email@email.com", "passwordQ1", "passwordA1", true, null, out status);
            Assert.AreEqual(MembershipCreateStatus.Success, status, "status not Success");
            Assert.AreEqual("username", user.UserName, "wrong Username");
            Assert.AreEqual("email@email.com", user.Email, "wrong Email");
            Assert.AreEqual(true, user.IsApproved, "wrong IsApproved");
            Assert.AreEqual("passwordQ1", user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.IsNotNull(user.ProviderUserKey, "ProviderUserKey is null");
            Assert.IsTrue(user.ProviderUserKey is Guid, "ProviderUserKey is not a Guid");

            // check the raw saved record
            SafeDB.DropAll();
            // Opens the same file the provider writes to, using the connection string the mock
            // store returns.
            using (IObjectContainer db = Db4oFactory.OpenFile(connectionStringStore.GetConnectionString("connectionStringName")))
            {
                // db4o native query filtering stored User objects by their Username field; exactly
                // one match is expected.
                var users = db.Query<User>(delegate(User ouser) { return ouser.Username == "username"; });
                Assert.AreEqual(1, users.Count);
                User rawUser = users[0];
                Assert.AreEqual("username", rawUser.Username);
                Assert.AreEqual("email@email.com", rawUser.Email);
                // The key on the returned MembershipUser must equal the stored record's PKID,
                // which ties the two together.
                Assert.AreEqual(user.ProviderUserKey, rawUser.PKID);
            }
        }

        [Test]
        public void DeleteUser()
        {
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);

            // GetUser by key with userIsOnline false, so the lookup should not count as activity.
            MembershipUser user = provider.GetUser(guid1, false);
            Assert.IsNotNull(user, "should not be null 1");
            user = provider.GetUser(guid2, false);
            Assert.IsNotNull(user, "should not be null 2");
            user = provider.GetUser(guid3, false);
            Assert.IsNotNull(user, "should not be null 3");

            // deleteAllRelatedData is true; afterwards only the second key should fail to resolve.
            provider.DeleteUser("username2", true);

            user = provider.GetUser(guid1, false);
            Assert.IsNotNull(user, "should not be null 4");
            user = provider.GetUser(guid2, false);
            // A deleted user is expected to come back as null, not as an exception.
            Assert.IsNull(user, "should be null");
            user = provider.GetUser(guid3, false);
            Assert.IsNotNull(user, "should not be null 6");
        }

        [Test]
        public void FindUserByEmail()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            Guid guid4 = Guid.NewGuid();
            Guid guid5 = Guid.NewGuid();
            Guid guid6 = Guid.NewGuid();
            Guid guid7 = Guid.NewGuid();

            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, guid4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, guid5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, guid6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, guid7, out status);
            MembershipUserCollection users = provider.FindUsersByEmail("email@email.com", 0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");

            // Page index 1 with page size 2 covers zero-based positions 2 and 3, so users 3 and 4
            // are expected. Names and creation order agree here, so either ordering gives the same
            // page.
            users = provider.FindUsersByEmail("email@email.com", 1, 2, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 2");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 2");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 2");
        }

        [Test]
        public void FindUserByName()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            Guid guid4 = Guid.NewGuid();
            Guid guid5 = Guid.NewGuid();
            Guid guid6 = Guid.NewGuid();
            Guid guid7 = Guid.NewGuid();

            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, guid4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, guid5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, guid6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, guid7, out status);
            // Every user name contains "username", so all seven are expected.
            MembershipUserCollection users = provider.FindUsersByName("username", 0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");

            // Page 1 of size 2 is positions 2–3, which are the two BAT users.
            users = provider.FindUsersByName("username", 1, 2, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 2");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 2");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 2");

            // Page 3 of size 2 starts at position 6; with seven matches only position 6,
            // CATusername7, is left.
            users = provider.FindUsersByName("username", 3, 2, out totalRecords);
            Assert.AreEqual(1, users.Count, "wrong Count 3");
            Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 3");

            // "BAT" appears only in the two BATusername entries.
            users = provider.FindUsersByName("BAT", 0, 100, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 4");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 4");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 4");

            // Page 2 of size 2 starts at position 4, past the two BAT matches, so an empty
            // collection is expected rather than an error.
            users = provider.FindUsersByName("BAT", 2, 2, out totalRecords);
            Assert.AreEqual(0, users.Count, "wrong Count 5");

            // No name contains "foo"; an empty collection, not null, is expected.
            users = provider.FindUsersByName("foo", 0, 100, out totalRecords);
            Assert.AreEqual(0, users.Count, "wrong Count 6");
        }

        [Test]
        public void GetAllUsers()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            Guid guid4 = Guid.NewGuid();
            Guid guid5 = Guid.NewGuid();
            Guid guid6 = Guid.NewGuid();
            Guid guid7 = Guid.NewGuid();

            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, guid4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, guid5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, guid6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, guid7, out status);
            // No filter; one page of 100 holds all seven users.
            MembershipUserCollection users = provider.GetAllUsers(0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");
        }

        [Test]
        public void GetNumberOfUsersOnline()
        {
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);
            // Newly created users are expected to count as online right away, giving 3.
            int number = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(3, number, "wrong count 1");

            // The records are changed directly in the file to move activity out of the online
            // window without going through the provider.
            SafeDB.DropAll();
            using (IObjectContainer db = Db4oFactory.OpenFile(connectionStringStore.GetConnectionString("connectionstringname")))
            {
                // Untyped query over every stored User; the foreach cast only works because
                // nothing else is stored under that type.
                IObjectSet users = db.Query(typeof(User));
                foreach (User user in users)
                {
                    // One day ago is expected to fall outside any online window the provider uses,
                    // so the count should drop to 0.
                    user.LastActivityDate = DateTime.Now.AddDays(-1);
                    user.LastLoginDate = DateTime.Now.AddDays(-1);
                    // db4o needs Store to write the changed fields of an object it has already
                    // loaded back to the file.
                    db.Store(user);
                }
            }
            number = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(0, number, "wrong count 2");

            // userIsOnline false must not refresh the activity date, so the count stays 0.
            provider.GetUser("username1", false);
            number = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(0, number, "wrong count 3");

            // userIsOnline true is expected to stamp current activity, bringing exactly this user
            // back online.
            provider.GetUser("username1", true);
            number = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(1, number, "wrong count 4");
        }

        [Test]
        public void GetUser()
        {
            MembershipCreateStatus status;
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();
            Guid guid3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, guid1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, guid2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, guid3, out status);

            // Fetches by the second key and expects every field to belong to username2, not to a
            // neighbouring record.
            MembershipUser user = provider.GetUser(guid2, false);

            Assert.AreEqual("username2", user.UserName, "wrong Username");
            Assert.AreEqual("email@email.com2", user.Email, "wrong Email");
            Assert.AreEqual("passwordQ2", user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.AreEqual(true, user.IsApproved, "wrong IsApproved");
            Assert.AreEqual(false, user.IsLockedOut, "wrong IsLockedOut");
        }

        [Test]
        public void GetUserNameByEmail()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // An unknown email is expected to give back the empty string, not null.
            string username = provider.GetUserNameByEmail("blarf");
            Assert.AreEqual("", username, "should not return a username");

            username = provider.GetUserNameByEmail("email@email.com1");
            Assert.AreEqual("username1", username, "should return the username");
        }

        [Test]
        public void Initialize()
        {
            // Each assertion pairs with a value in the config built by SetUp.
            Assert.AreEqual("db4otest", provider.ApplicationName, "wrong ApplicationName");
            Assert.AreEqual(true, provider.EnablePasswordReset, "wrong EnablePasswordReset");
            Assert.AreEqual(true, provider.EnablePasswordRetrieval, "wrong EnablePasswordRetrieval");
            Assert.AreEqual(3, provider.MaxInvalidPasswordAttempts, "wrong MaxInvalidPasswordAttempts");
            Assert.AreEqual(0, provider.MinRequiredNonAlphanumericCharacters, "wrong MinRequiredNonAlphanumericCharacters");
            Assert.AreEqual(5, provider.MinRequiredPasswordLength, "wrong MinRequiredPasswordLength");
            Assert.AreEqual(5, provider.PasswordAttemptWindow, "wrong PasswordAttemptWindow");
            Assert.AreEqual(MembershipPasswordFormat.Hashed, provider.PasswordFormat, "wrong PasswordFormat");
            Assert.AreEqual("", provider.PasswordStrengthRegularExpression, "wrong PasswordStrengthRegularExpression");
            Assert.AreEqual(true, provider.RequiresQuestionAndAnswer, "wrong RequiresQuestionAndAnswer");
            Assert.AreEqual(true, provider.RequiresUniqueEmail, "wrong RequiresUniqueEmail");
        }

        [Test]
        public void ResetPassword()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // Confirms the hashed original password validates before the reset.
            bool loginShouldWork = provider.ValidateUser("username1", "password1");
            Assert.AreEqual(true, loginShouldWork, "old password should validate");

            // Right answer given; the return value is the new generated password in clear text.
            string newPassword = provider.ResetPassword("username1", "passwordA1");

            // After the reset the old password must stop working.
            loginShouldWork = provider.ValidateUser("username1", "password1");
            Assert.AreEqual(false, loginShouldWork, "old password should NOT validate");

            loginShouldWork = provider.ValidateUser("username1", newPassword);
            Assert.AreEqual(true, loginShouldWork, "new password should validate");
        }

        /// <summary>
        /// NUnit compares the exception message against this text, so a change in the provider's
        /// wording fails this test.
        /// </summary>
        [ExpectedException(ExpectedMessage = "The supplied user is locked out.")]
        [Test]
        public void ResetPassword_UserLockedOut()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // Ten wrong passwords is well over the limit of three, inside the attempt window, so
            // the user should be locked out.
            for (int i = 0; i < 10; i++)
                provider.ValidateUser("username1", "foo");

            // Even the correct answer should be refused once the user is locked out.
            string newPassword = provider.ResetPassword("username1", "passwordA1");
        }

        /// <summary>
        /// The expected message is about a missing answer, which matches the empty answer passed
        /// below.
        /// </summary>
        [ExpectedException(ExpectedMessage = "Password answer required for password reset.")]
        [Test]
        public void ResetPassword_WrongPasswordAnswer()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            // An empty answer is passed, so the required-answer check is expected to fire before
            // any comparison with the stored answer.
            string newPassword = provider.ResetPassword("username1", "");
        }

        [ExpectedException(ExpectedMessage = "The supplied user name is not found.")]
        [Test]
        public void ResetPassword_WrongUsername()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            // Unknown user name: expected to throw, unlike ChangePassword and UnlockUser, which
            // return false for unknown names.
            string newPassword = provider.ResetPassword("foo", "bar");
        }

        [Test]
        public void UnlockUser()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // Four failures go past the limit of three, leaving the user locked out before
            // unlocking.
            for (int i = 0; i < 4; i++)
                provider.ValidateUser("username1", "blarf");

            // Unlocking a name that does not exist is expected to return false.
            bool result = provider.UnlockUser("blarf");
            Assert.IsFalse(result, "Should have failed");
            result = provider.UnlockUser("username1");
            Assert.IsTrue(result, "Should have succeeded");
        }

        [Test]
        public void UpdateUser()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            Assert.AreEqual("username1", user.UserName, "wrong Username");
            Assert.AreEqual("email@email.com1", user.Email, "wrong Email");
            // Comment is expected to start out as the empty string, not null.
            Assert.AreEqual("", user.Comment, "wrong Comment");
            Assert.AreEqual("passwordQ1", user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.AreEqual(true, user.IsApproved, "wrong IsApproved");
            Assert.AreEqual(false, user.IsLockedOut, "wrong IsLockedOut");

            // Only Email, Comment and IsApproved are changed; UpdateUser is expected to save these
            // fields.
            user.Email = "foo";
            user.Comment = "bar";
            user.IsApproved = false;
            provider.UpdateUser(user);

            // Reads the user again from storage, so the assertions check saved values and not the
            // in-memory object.
            user = provider.GetUser("username1", false);

            Assert.AreEqual("username1", user.UserName, "wrong Username after change");
            Assert.AreEqual("foo", user.Email, "wrong Email after change");
            Assert.AreEqual("bar", user.Comment, "wrong Comment");
            Assert.AreEqual(false, user.IsApproved, "wrong IsApproved after change");
        }

        [Test]
        public void ValidateUser()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, null, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, null, out status);

            // A three-by-three grid: only each user's own password should validate.
            bool result = provider.ValidateUser("username1", "password1");
            Assert.IsTrue(result, "failure 1");
            result = provider.ValidateUser("username1", "password2");
            Assert.IsFalse(result, "failure 2");
            result = provider.ValidateUser("username1", "password3");
            Assert.IsFalse(result, "failure 3");

            result = provider.ValidateUser("username2", "password1");
            Assert.IsFalse(result, "failure 4");
            result = provider.ValidateUser("username2", "password2");
            Assert.IsTrue(result, "failure 5");
            result = provider.ValidateUser("username2", "password3");
            Assert.IsFalse(result, "failure 6");

            // username3 gets its two failures before its correct password. Two stays under the
            // limit of three, so the final check is still expected to pass.
            result = provider.ValidateUser("username3", "password1");
            Assert.IsFalse(result, "failure 7");
            result = provider.ValidateUser("username3", "password2");
            Assert.IsFalse(result, "failure 8");
            result = provider.ValidateUser("username3", "password3");
            Assert.IsTrue(result, "failure 9");
        }
    }
}
