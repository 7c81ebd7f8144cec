/*
 * NUnit tests for db4oMembershipProvider that check each membership operation end to end against a
 * db4o file. Before every test, SetUp builds a fresh provider from a fixed settings collection and
 * two mock dependencies. It then registers the provider in the process-wide Membership.Providers
 * collection, unlocking and relocking that collection through SetReadWrite. TearDown undoes the
 * registration and deletes MockConnectionStringStore.DBFileName, so no users carry over from one
 * test to the next. A few tests also open the same db4o file directly through the stored
 * connection string, either to check what the provider persisted or to change stored dates behind
 * its back.
 */
namespace SolteFen.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration.Provider;
    using System.IO;
    using System.Reflection;
    using System.Web.Security;
    using Db4objects.Db4o;
    using NUnit.Framework;


    /// <summary>
    /// NUnit runs TestSetUp before and TestTearDown after every [Test] method below, so each test
    /// starts with a newly initialized provider and an empty user store.
    /// </summary>
    [TestFixture]
    public class db4oMembershipProviderTests
    {
        /// <summary>
        /// The provider settings passed to Initialize in TestSetUp; the Initialize test checks that
        /// each entry surfaces as the matching provider property.
        /// </summary>
        private NameValueCollection          config;
        /// <summary>
        /// Rebuilt for every test in TestSetUp and cleared in TestTearDown; its Name ("db4otest")
        /// is the key used to register and remove it in Membership.Providers.
        /// </summary>
        private db4oMembershipProvider       provider;
        /// <summary>
        /// Kept in a field, not just handed to the provider, so tests can ask it for the same
        /// connection string and open the provider's db4o file themselves.
        /// </summary>
        private IConnectionStringStore    connectionStringStore;


        /// <summary>
        /// the provider collection's read-only flag is not public, so must use reflection to set it to 
        /// readwrite.
        /// </summary>
        private void SetReadWrite()
        {
            // ProviderCollection is the type of the static Membership.Providers instance whose
            // read-only flag is flipped below.
            Type t = typeof(ProviderCollection);

            // This depends on the private field name inside ProviderCollection (Mono calls it
            // readOnly); if neither is found, fi is null and the next line throws NullReferenceException.
            FieldInfo fi = t.GetField("_ReadOnly", BindingFlags.NonPublic | BindingFlags.Instance) ?? t.GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            // Setting the private flag to false lets Add and Remove succeed on a collection that
            // is normally frozen after configuration; callers must call SetReadOnly afterwards,
            // since the collection is shared by the whole process.
            fi.SetValue(Membership.Providers, false);
        }


        /// <summary>
        /// Order matters here: the provider must be initialized before it is added, because the
        /// collection keys providers by Name, which Initialize sets.
        /// </summary>
        [SetUp]
        public void TestSetUp()
        {
            config = new NameValueCollection();
            // The value is the name handed to the connection string store, not a connection string
            // itself.
            config.Add("connectionStringName",            "connectionstringname");
            config.Add("ApplicationName",                 "db4otest");
            config.Add("EnablePasswordReset",             "true");
            config.Add("EnablePasswordRetrieval",         "true");
            // Three failed attempts is the threshold the lockout tests rely on; they make four or
            // ten bad ValidateUser calls to go past it.
            config.Add("MaxInvalidPasswordAttempts",      "3");
            config.Add("MinRequiredNonAlphanumericCharacters", "0");
            config.Add("MinRequiredPasswordLength",       "5");
            config.Add("PasswordAttemptWindow",           "5");
            // With a Clear format and EnablePasswordRetrieval true, GetPassword can hand back the
            // original password, which the GetPassword test asserts.
            config.Add("PasswordFormat",                  "Clear");
            // An empty expression; the Initialize test expects it to come back as an empty string
            // rather than null.
            config.Add("PasswordStrengthRegularExpression", "");
            // Requiring a question and answer is why ResetPassword with an empty answer is
            // expected to throw in ResetPassword_WrongPasswordAnswer.
            config.Add("RequiresQuestionAndAnswer",       "true");
            config.Add("RequiresUniqueEmail",             "true");

            // The mock decides where the database lives; TearDown deletes
            // MockConnectionStringStore.DBFileName, so the provider's file is expected to be that
            // one.
            connectionStringStore = new MockConnectionStringStore();

            provider = new db4oMembershipProvider(connectionStringStore, new MockValidationKeyInfo());
            // "db4otest" becomes the provider's Name and is the name later removed from
            // Membership.Providers in TestTearDown.
            provider.Initialize("db4otest", config);

            SetReadWrite();
            // MembershipUser objects look up their provider name in Membership.Providers, so the
            // provider is registered before any test creates or fetches users.
            Membership.Providers.Add(provider);
            // Relocks the shared collection so it is left in its normal frozen state while the
            // test runs.
            Membership.Providers.SetReadOnly();
        }

        [TearDown]
        public void TestTearDown()
        {
            // The collection was relocked in SetUp, so it has to be unlocked again before Remove
            // can succeed.
            SetReadWrite();
            Membership.Providers.Remove(provider.Name);
            Membership.Providers.SetReadOnly();
            // Deleting the db4o file gives the next test an empty store; tests reuse the same
            // usernames and rely on it.
            File.Delete(MockConnectionStringStore.DBFileName);
            provider = null;
        }

        [Test]
        public void Initialize()
        {
            // Each assertion pairs one config entry with its property, so a failure message names
            // the setting that was parsed wrongly.
            Assert.AreEqual("db4otest",               provider.ApplicationName,                   "wrong ApplicationName");
            Assert.AreEqual(true,                    provider.EnablePasswordReset,               "wrong EnablePasswordReset");
            Assert.AreEqual(true,                    provider.EnablePasswordRetrieval,           "wrong EnablePasswordRetrieval");
            Assert.AreEqual(3,                       provider.MaxInvalidPasswordAttempts,        "wrong MaxInvalidPasswordAttempts");
            Assert.AreEqual(0,                       provider.MinRequiredNonAlphanumericCharacters,         "wrong MinRequiredNonAlphanumericCharacters");
            Assert.AreEqual(5,                       provider.MinRequiredPasswordLength,         "wrong MinRequiredPasswordLength");
            Assert.AreEqual(5,                       provider.PasswordAttemptWindow,             "wrong PasswordAttemptWindow");
            // The string "Clear" from config is expected to be parsed into the
            // MembershipPasswordFormat enum value.
            Assert.AreEqual(MembershipPasswordFormat.Clear,                        provider.PasswordFormat,                    "wrong PasswordFormat");
            Assert.AreEqual("",                      provider.PasswordStrengthRegularExpression, "wrong PasswordStrengthRegularExpression");
            Assert.AreEqual(true,                    provider.RequiresQuestionAndAnswer,         "wrong RequiresQuestionAndAnswer");
            Assert.AreEqual(true,                    provider.RequiresUniqueEmail,               "wrong RequiresUniqueEmail");
        }

        [Test]
        public void CreateUser()
        {
            MembershipCreateStatus status;
            // A null providerUserKey leaves the key to the provider; the asserts below expect it
            // to generate a Guid.
            MembershipUser user = provider.CreateUser("username", "password", "email@email.com", "passwordQ1", "passwordA1", true, null, out status);
            Assert.AreEqual(MembershipCreateStatus.Success, status,     "status not Success");
            Assert.AreEqual("username",               user.UserName,    "wrong Username");
            Assert.AreEqual("email@email.com",        user.Email,       "wrong Email");
            Assert.AreEqual(true,                    user.IsApproved,  "wrong IsApproved");
            Assert.AreEqual("passwordQ1",             user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.IsNotNull(user.ProviderUserKey, "ProviderUserKey is null");
            Assert.IsTrue(user.ProviderUserKey is Guid, "ProviderUserKey is not a Guid");

            // Opens the provider's db4o file directly to confirm CreateUser actually persisted the
            // user; the using block disposes the container, which closes the file again.
            using (IObjectContainer db = Db4oFactory.OpenFile(connectionStringStore.GetConnectionString("connectionStringName")))
            {
                // A db4o native query: the delegate is applied to stored User objects and only
                // those named "username" are returned.
                IList<User> users = db.Query<User>(delegate(User user2) { return user2.Username == "username"; });
                // Exactly one match also shows the creation did not store the user twice.
                Assert.AreEqual(1, users.Count);
                User userInDB = users[0];
                Assert.AreEqual("username",                userInDB.Username);
                Assert.AreEqual("email@email.com",         userInDB.Email);
                // The key returned on the MembershipUser must be the same Guid stored as the
                // record's PKID.
                Assert.AreEqual(user.ProviderUserKey,      userInDB.PKID);
            }
        }

        [Test]
        public void ValidateUser()
        {
            MembershipCreateStatus status;
            // Three users with distinct passwords; the checks below form a 3x3 grid where only
            // matching name and password pairs may validate.
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, null, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, null, out status);

            // Each user gets at most two wrong passwords in this grid (username3 gets two before
            // its own), which stays below the three-attempt lockout threshold, so each correct
            // password is still expected to validate.
            bool ret = provider.ValidateUser("username1", "password1");
            Assert.IsTrue(ret, "failure 1");
            ret = provider.ValidateUser("username1", "password2");
            Assert.IsFalse(ret, "failure 2");
            ret = provider.ValidateUser("username1", "password3");
            Assert.IsFalse(ret, "failure 3");

            ret = provider.ValidateUser("username2", "password1");
            Assert.IsFalse(ret, "failure 4");
            ret = provider.ValidateUser("username2", "password2");
            Assert.IsTrue(ret, "failure 5");
            ret = provider.ValidateUser("username2", "password3");
            Assert.IsFalse(ret, "failure 6");

            ret = provider.ValidateUser("username3", "password1");
            Assert.IsFalse(ret, "failure 7");
            ret = provider.ValidateUser("username3", "password2");
            Assert.IsFalse(ret, "failure 8");
            ret = provider.ValidateUser("username3", "password3");
            Assert.IsTrue(ret, "failure 9");
        }

        [Test]
        public void ChangePassword()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, null, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, null, out status);

            // An unknown user name must make ChangePassword return false rather than throw.
            bool ret = provider.ChangePassword("foo", "password2", "newpassword");
            Assert.IsFalse(ret, "ChangePassword should not have succeeded");

            // A wrong current password for a real user must also return false.
            ret = provider.ChangePassword("username2", "foo", "newpassword");
            Assert.IsFalse(ret, "ChangePassword should not have succeeded");

            ret = provider.ChangePassword("username2", "password2", "newpassword");
            Assert.IsTrue(ret, "ChangePassword failed");

            // Succeeding with "newpassword" as the old password shows the first change was stored,
            // not just reported.
            ret = provider.ChangePassword("username2", "newpassword", "newnewpassword");
            Assert.IsTrue(ret, "ChangePassword failed when changing password again");
        }

        [Test]
        public void UnlockUser()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1",  true, null, out status);

            // try to log on this user 4 times with a password that isn't originally associated with the user
            for (int i = 0; i < 4; ++i)
                provider.ValidateUser("username1", "blarf");

            // should not work with incorrect username
            bool ret = provider.UnlockUser("blarf");
            // UnlockUser is expected to report an unknown user with false instead of an exception.
            Assert.IsFalse(ret, "Should have failed");

            // should work with correct username
            ret = provider.UnlockUser("username1");
            Assert.IsTrue(ret, "Should have succeeded");

            // No assertion is needed: GetPassword throws on a locked-out user, so reaching the end
            // of the test shows the unlock took effect.
            provider.GetPassword("username1", "passwordA1");
        }

        /// <summary>
        /// NUnit's ExpectedException passes the test only if this exception type is thrown with
        /// exactly this message.
        /// </summary>
        [Test]
        [ExpectedException(typeof(MembershipPasswordException), ExpectedMessage = "The supplied user name is not found.")]
        public void GetPassword_BadUsername()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // An existing user is created first so that the failure is caused by the unknown name
            // rather than an empty store.
            provider.GetPassword("blarf", "blarf");
        }

        /// <summary>
        /// The test expects the lockout exception even though it passes an empty answer.
        /// </summary>
        [Test]
        [ExpectedException(typeof(MembershipPasswordException), ExpectedMessage = "The supplied user is locked out.")]
        public void GetPassword_LockedOut()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // try to log on this user 4 times with a password that isn't originally associated with the user
            for (int i = 0; i < 4; ++i)
                provider.ValidateUser("username1", "blarf");

            // Because the answer is empty, getting the lockout message shows the lockout check is
            // expected to come before any check of the answer.
            provider.GetPassword("username1", "");
        }


        [Test]
        [ExpectedException(typeof(MembershipPasswordException), ExpectedMessage = "Incorrect password answer.")]
        public void GetPassword_WrongAnswer()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // The user exists and is not locked out, so the only thing left to fail is the answer.
            provider.GetPassword("username1", "blarf");
        }

        [Test]
        public void GetPassword()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // Retrieval needs the right answer ("passwordA1"); the password itself comes back
            // because the format is Clear.
            string password = provider.GetPassword("username1", "passwordA1");

            Assert.AreEqual("password1", password, "wrong Password retrieved");
        }

        [Test]
        public void GetUserNameByEmail()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // An unknown email is expected to yield an empty string, not null.
            string username = provider.GetUserNameByEmail("blarf");
            Assert.AreEqual("", username, "should not return a username");

            username = provider.GetUserNameByEmail("email@email.com1");
            Assert.AreEqual("username1", username, "should return the username");
        }

        [Test]
        public void GetUser()
        {
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            // Caller-supplied Guids become the provider user keys, which lets GetUser look each
            // user up by key.
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, id3, out status);

            // Passing false for userIsOnline is the read-only lookup; the middle key is used so
            // the match cannot just be the first or last stored user.
            MembershipUser user = provider.GetUser(id2, false);

            Assert.AreEqual("username2",              user.UserName, "wrong Username");
            Assert.AreEqual("email@email.com2",       user.Email, "wrong Email");
            Assert.AreEqual("passwordQ2",             user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.AreEqual(true,                    user.IsApproved, "wrong IsApproved");
            Assert.AreEqual(false,                   user.IsLockedOut, "wrong IsLockedOut");
        }

        [Test]
        public void UpdateUser()
        {
            MembershipCreateStatus status;
            MembershipUser user = provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            Assert.AreEqual("username1",              user.UserName, "wrong Username");
            Assert.AreEqual("email@email.com1",       user.Email, "wrong Email");
            // A new user's Comment is expected to be an empty string, not null.
            Assert.AreEqual("",                       user.Comment, "wrong Comment");
            Assert.AreEqual("passwordQ1",             user.PasswordQuestion, "wrong PasswordQuestion");
            Assert.AreEqual(true,                    user.IsApproved, "wrong IsApproved");
            Assert.AreEqual(false,                   user.IsLockedOut, "wrong IsLockedOut");

            // With RequiresUniqueEmail true, "foo" is accepted only because no other user holds
            // that address.
            user.Email = "foo";
            user.Comment = "bar";
            user.IsApproved = false;
            // UpdateUser takes the changed MembershipUser; fetching it again below shows the
            // changes were written to the store and not just kept on the object.
            provider.UpdateUser(user);

            user = provider.GetUser("username1", false);
            Assert.AreEqual("username1",              user.UserName, "wrong Username after change");
            Assert.AreEqual("foo",                    user.Email, "wrong Email after change");
            Assert.AreEqual("bar",                    user.Comment, "wrong Comment");
            Assert.AreEqual(false,                   user.IsApproved, "wrong IsApproved after change");
        }

        [Test]
        public void ResetPassword()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            bool ret = provider.ValidateUser("username1", "password1");
            Assert.AreEqual(true, ret, "old password should validate");
            // The reset password is generated, so the test captures the returned value to validate
            // with it below.
            string newpassword = provider.ResetPassword("username1", "passwordA1");

            // After the reset the old password must fail, so the reset replaced the stored
            // password instead of adding a second one.
            ret = provider.ValidateUser("username1", "password1");
            Assert.AreEqual(false, ret, "old password should NOT validate");
            ret = provider.ValidateUser("username1", newpassword);
            Assert.AreEqual(true, ret, "new password should validate");
        }

        /// <summary>
        /// Unlike the GetPassword failures, this one and the empty-answer case expect
        /// ProviderException, not MembershipPasswordException.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ProviderException), ExpectedMessage = "The supplied user name is not found.")]
        public void ResetPassword_WrongUsername()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            provider.ResetPassword("foo", "bar");
        }

        [Test]
        [ExpectedException(typeof(ProviderException), ExpectedMessage = "Password answer required for password reset.")]
        public void ResetPassword_WrongPasswordAnswer()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // An empty answer is expected to be rejected outright because
            // RequiresQuestionAndAnswer is true.
            provider.ResetPassword("username1", "");
        }

        [Test]
        [ExpectedException(typeof(MembershipPasswordException), ExpectedMessage = "The supplied user is locked out.")]
        public void ResetPassword_UserLockedOut()
        {
            MembershipCreateStatus status;
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, null, out status);

            // Ten failures are well past the threshold of three, so the user is expected to be
            // locked out before the reset is tried.
            for (int i = 0; i < 10; ++i)
                provider.ValidateUser("username1", "foo");
            // The correct answer is supplied, so the only possible cause of the expected exception
            // is the lockout.
            provider.ResetPassword("username1", "passwordA1");
        }

        [Test]
        public void FindUserByName()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid pkid1 = Guid.NewGuid();
            Guid pkid2 = Guid.NewGuid();
            Guid pkid3 = Guid.NewGuid();
            Guid pkid4 = Guid.NewGuid();
            Guid pkid5 = Guid.NewGuid();
            Guid pkid6 = Guid.NewGuid();
            Guid pkid7 = Guid.NewGuid();
            // Names share the substring "username", and three prefixes (BAD, BAT, CAT) make
            // smaller match sets; fixed Guids make the keys known.
            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, pkid1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, pkid2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, pkid3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, pkid4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, pkid5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, pkid6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, pkid7, out status);

            // get all
            MembershipUserCollection users = provider.FindUsersByName("username", 0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1",           users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2",           users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5",           users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6",           users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7",           users["CATusername7"].UserName, "wrong username7 1");

            // grab middle 2
            users = provider.FindUsersByName("username", 1, 2, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 2");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 2");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 2");

            // grab the last page
            users = provider.FindUsersByName("username", 3, 2, out totalRecords);
            Assert.AreEqual(1, users.Count, "wrong Count 3");
            Assert.AreEqual("CATusername7",           users["CATusername7"].UserName, "wrong username7 3");

            // grab the BAT users
            users = provider.FindUsersByName("BAT", 0, 100, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 4");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 4");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 4");

            // overflow
            users = provider.FindUsersByName("BAT", 2, 2, out totalRecords);
            Assert.AreEqual(0, users.Count, "wrong Count 5");

            // get by an invalid name
            users = provider.FindUsersByName("foo", 0, 100, out totalRecords);
            Assert.AreEqual(0, users.Count, "wrong Count 6");
        }

        [Test]
        public void FindUserByEmail()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            Guid id4 = Guid.NewGuid();
            Guid id5 = Guid.NewGuid();
            Guid id6 = Guid.NewGuid();
            Guid id7 = Guid.NewGuid();
            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, id3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, id4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, id5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, id6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, id7, out status);

            // get all emails with "email"
            MembershipUserCollection users = provider.FindUsersByEmail("email@email.com", 0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1",           users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2",           users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5",           users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6",           users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7",           users["CATusername7"].UserName, "wrong username7 1");

            // Same paging as FindUserByName: page 1 of size 2 skips two matches and returns the
            // BAT users.
            users = provider.FindUsersByEmail("email@email.com", 1, 2, out totalRecords);
            Assert.AreEqual(2, users.Count, "wrong Count 2");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 2");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 2");
        }

        [Test]
        public void GetAllUsers()
        {
            int totalRecords;
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            Guid id4 = Guid.NewGuid();
            Guid id5 = Guid.NewGuid();
            Guid id6 = Guid.NewGuid();
            Guid id7 = Guid.NewGuid();
            provider.CreateUser("BADusername1", "password1", "BADemail@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("BADusername2", "password2", "BADemail@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("BATusername3", "password3", "BATemail@email.com3", "passwordQ3", "passwordA3", true, id3, out status);
            provider.CreateUser("BATusername4", "password4", "BATemail@email.com4", "passwordQ4", "passwordA4", true, id4, out status);
            provider.CreateUser("CATusername5", "password5", "CATemail@email.com5", "passwordQ5", "passwordA5", true, id5, out status);
            provider.CreateUser("CATusername6", "password6", "CATemail@email.com6", "passwordQ6", "passwordA6", true, id6, out status);
            provider.CreateUser("CATusername7", "password7", "CATemail@email.com7", "passwordQ7", "passwordA7", true, id7, out status);

            // get all users
            MembershipUserCollection users = provider.GetAllUsers(0, 100, out totalRecords);
            Assert.AreEqual(7, users.Count, "wrong Count 1");
            Assert.AreEqual("BADusername1",           users["BADusername1"].UserName, "wrong username1 1");
            Assert.AreEqual("BADusername2",           users["BADusername2"].UserName, "wrong username2 1");
            Assert.AreEqual("BATusername3",           users["BATusername3"].UserName, "wrong username3 1");
            Assert.AreEqual("BATusername4",           users["BATusername4"].UserName, "wrong username4 1");
            Assert.AreEqual("CATusername5",           users["CATusername5"].UserName, "wrong username5 1");
            Assert.AreEqual("CATusername6",           users["CATusername6"].UserName, "wrong username6 1");
            Assert.AreEqual("CATusername7",           users["CATusername7"].UserName, "wrong username7 1");
        }

        [Test]
        public void GetNumberOfUsersOnline()
        {
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, id3, out status);

            // should all be online since they were all created within the minutes window
            int count = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(3, count, "wrong count 1");

            // change the user dates so the users aren't online
            using (IObjectContainer db = Db4oFactory.OpenFile(connectionStringStore.GetConnectionString("connectionstringname")))
            {
                // An untyped query for every stored User object; the result is enumerated and each
                // object is changed in place.
                IObjectSet os = db.Query(typeof(User));
                foreach (User user in os)
                {
                    user.LastActivityDate = DateTime.Now.AddDays(-1);
                    user.LastLoginDate    = DateTime.Now.AddDays(-1);
                    // Store saves the changed object, and disposing the container closes the file
                    // so the provider can open it again.
                    db.Store(user);
                }
            }
            count = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(0, count, "wrong count 2");

            // GetUser with userIsOnline false is expected to leave the activity date alone, so the
            // count stays at zero.
            provider.GetUser("username1", false);
            count = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(0, count, "wrong count 3");

            // GetUser with userIsOnline true is expected to refresh username1's activity date,
            // bringing exactly one user back online.
            provider.GetUser("username1", true);
            count = provider.GetNumberOfUsersOnline();
            Assert.AreEqual(1, count, "wrong count 4");
        }

        [Test]
        public void DeleteUser()
        {
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, id3, out status);

            // Each user is checked first, so the later null can only come from the delete and not
            // from a failed creation.
            MembershipUser user = provider.GetUser(id1, false);
            Assert.IsNotNull(user, "should not be null 1");
            user = provider.GetUser(id2, false);
            Assert.IsNotNull(user, "should not be null 2");
            user = provider.GetUser(id3, false);
            Assert.IsNotNull(user, "should not be null 3");

            // deleteAllRelatedData is true; only username2 is removed, and the checks below make
            // sure its neighbours survive.
            provider.DeleteUser("username2", true);

            user = provider.GetUser(id1, false);
            Assert.IsNotNull(user, "should not be null 4");
            user = provider.GetUser(id2, false);
            // Looking up a deleted key is expected to return null rather than throw.
            Assert.IsNull(user, "should be null");
            user = provider.GetUser(id3, false);
            Assert.IsNotNull(user, "should not be null 6");
        }

        [Test]
        public void ChangePasswordQuestionAndAnswer()
        {
            MembershipCreateStatus status;
            Guid id1 = Guid.NewGuid();
            Guid id2 = Guid.NewGuid();
            Guid id3 = Guid.NewGuid();
            provider.CreateUser("username1", "password1", "email@email.com1", "passwordQ1", "passwordA1", true, id1, out status);
            provider.CreateUser("username2", "password2", "email@email.com2", "passwordQ2", "passwordA2", true, id2, out status);
            provider.CreateUser("username3", "password3", "email@email.com3", "passwordQ3", "passwordA3", true, id3, out status);

            // The second argument is the account password, not the old answer; "foo" is wrong, so
            // nothing is changed.
            bool ret = provider.ChangePasswordQuestionAndAnswer("username1", "foo", "bar", "quux");
            Assert.AreEqual(false, ret, "should have failed" );
            ret = provider.ChangePasswordQuestionAndAnswer("username1", "password1", "bar", "quux");
            Assert.AreEqual(true, ret, "should have succeeded 1" );
            // Resetting with the new answer "quux" shows the answer was stored; the generated
            // password it returns is needed for the next call.
            string newpassword = provider.ResetPassword("username1", "quux");
            // Succeeding with the reset password shows that ResetPassword stored the password it
            // returned.
            ret = provider.ChangePasswordQuestionAndAnswer("username1", newpassword, "abc", "def");
            Assert.AreEqual(true, ret, "should have succeeded 2" );
        }
    }
}
