/*
 * Tests a db4o-backed ASP.NET membership provider that keeps passwords in clear text, with one
 * NUnit test per provider operation. TestSetUp builds a fresh provider from a fixed configuration,
 * gives it mock connection-string and validation-key objects, and registers it in the global
 * Membership.Providers collection. TestTearDown unregisters it and deletes the database file, so
 * every test starts with an empty store. Each test creates its own users through CreateUser, then
 * calls the operation under test and checks return values, exception messages, or, in two tests,
 * User records read straight from the db4o file. Both registration and removal go through
 * SetReadWrite, because the collection is left read-only between tests.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Security;
using Db4objects.Db4o;
using NUnit.Framework;
using SolteFen.Providers;
using User = SolteFen.Providers.User;
namespace SolteFen.db4oProviders
{
	/// <summary>
	/// NUnit runs TestSetUp before each [Test] and TestTearDown after it, so the fields below hold
	/// state for a single test only.
	/// </summary>
	[TestFixture()]
	public class db4oMembershipProviderTestsWhenClear
	{
		/// <summary>
		/// Provider settings consumed by Initialize; the Initialize test checks that each string
		/// entry was turned into the matching typed property.
		/// </summary>
		private NameValueCollection config;
		/// <summary>
		/// The provider under test, rebuilt for every test and set to null in teardown.
		/// </summary>
		private db4oMembershipProvider provider;
		/// <summary>
		/// Kept so tests can open the same db4o file the provider uses and read or change stored
		/// User objects directly.
		/// </summary>
		private IConnectionStringStore connectionStringStore;

		[SetUp()]
		public void TestSetUp()
		{
			// A new collection for each test, because NameValueCollection.Add on an existing key
			// appends a second value instead of replacing the first.
			config = new NameValueCollection();
			config.Add("connectionStringName", "connectionstringname");
			config.Add("ApplicationName", "db4otest");
			config.Add("EnablePasswordReset", "true");
			config.Add("EnablePasswordRetrieval", "true");
			// With MaxInvalidPasswordAttempts at 3, the lockout tests make 4 or 10 bad
			// ValidateUser calls, which is enough to pass the limit. ValidateUser and
			// ResetPassword make at most two bad attempts per user, so they stay under it.
			config.Add("MaxInvalidPasswordAttempts", "3");
			config.Add("MinRequiredNonAlphanumericCharacters", "0");
			config.Add("MinRequiredPasswordLength", "5");
			config.Add("PasswordAttemptWindow", "5");
			// Clear format together with EnablePasswordRetrieval is what lets GetPassword return
			// the original text, which the GetPassword test compares with "password1".
			config.Add("PasswordFormat", "Clear");
			config.Add("PasswordStrengthRegularExpression", "");
			// The reset, retrieval and lockout tests expect the password answer to be checked, and
			// they pass both empty and wrong answers.
			config.Add("RequiresQuestionAndAnswer", "true");
			config.Add("RequiresUniqueEmail", "true");
			// Teardown deletes the file named by MockConnectionStringStore.DBFileName, and the
			// tests that inspect stored data ask this store for the path to open.
			connectionStringStore
				= new MockConnectionStringStore();

			// Both dependencies are supplied as mocks through the constructor.
			provider = new db4oMembershipProvider(connectionStringStore,
												  new MockValidationKeyInfo());
			// ProviderBase.Initialize takes "db4otest" as the provider's Name, and TestTearDown
			// later removes the provider under that name.
			provider.Initialize("db4otest", config);

			SetReadWrite();
			// ProviderCollection.Add throws if a provider with the same name is already present,
			// so this only works because the previous test's teardown removed it.
			Membership.Providers.Add(provider);
			// The collection is locked again so that it stays read-only between tests; the next
			// SetReadWrite call unlocks it.
			Membership.Providers.SetReadOnly();
		}

		[TearDown()]
		public void TestTearDown()
		{
			SetReadWrite();
			// Removing by name lets the next TestSetUp add a new provider called "db4otest"
			// without a duplicate-name error.
			Membership.Providers.Remove(provider.Name);
			Membership.Providers.SetReadOnly();

			// DropAll runs before the file is removed, the same order used in the tests that open
			// the file themselves.
			SafeDB.DropAll();
			// File.Delete does not throw when the file does not exist, so teardown also succeeds
			// for a test that never created a user.
			File.Delete(MockConnectionStringStore.DBFileName);
			provider = null;
		}

		/// <summary>
		/// Membership.Providers is read-only once ASP.NET has loaded its configuration, so Add and
		/// Remove would throw without this. It clears the private _ReadOnly field of
		/// ProviderCollection (readOnly on Mono) by reflection. If that field were renamed, GetField would return null
		/// and every setup and teardown would fail with a NullReferenceException.
		/// </summary>
		private void SetReadWrite()
		{
			(typeof(System.Configuration.Provider.ProviderCollection)
				.GetField("_ReadOnly",
						  BindingFlags.Instance | BindingFlags.NonPublic)
			 ?? typeof(System.Configuration.Provider.ProviderCollection).GetField("readOnly", BindingFlags.Instance | BindingFlags.NonPublic))
				.SetValue(Membership.Providers, false);
		}

		[Test()]
		public void ChangePassword()
		{
			MembershipCreateStatus status;
			provider.CreateUser("username1", "password1", "email@email.com1",
								"passwordQ1", "passwordA1", true, null, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, null, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, null, out status);

			bool result;
			// An unknown user name makes ChangePassword return false instead of throwing.
			result = provider.ChangePassword("foo", "password2", "newpassword");
			Assert.IsFalse(result, "ChangePassword should not have succeeded");
			// A wrong old password for an existing user also returns false. This is username2's
			// only bad attempt, well under the limit of 3, so the next call is not blocked by a
			// lockout.
			result = provider.ChangePassword("username2", "foo", "newpassword");
			Assert.IsFalse(result, "ChangePassword should not have succeeded");
			// After this succeeds, the following call passes "newpassword" as the old password,
			// which proves the new value was actually stored.
			result = provider.ChangePassword("username2", "password2", "newpassword");
			Assert.IsTrue(result, "ChangePassword failed");
			// should be able to change password again
			result = provider.ChangePassword("username2", "newpassword", "newnewpassword");
			Assert.IsTrue(result, "ChangePassword failed when changing password again");
		}

		[Test()]
		public void ChangePasswordQuestionAndAnswer()
		{
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			provider.CreateUser("username1", "password1", "email@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);

			bool success;
			// The wrong current password "foo" makes the change fail, leaving the old question and
			// answer in place.
			success = provider.ChangePasswordQuestionAndAnswer(
				"username1", "foo", "bar", "quux");
			Assert.AreEqual(false, success, "should have failed");
			// With the right password, the new question "bar" and answer "quux" replace passwordQ1
			// and passwordA1.
			success = provider.ChangePasswordQuestionAndAnswer(
				"username1", "password1", "bar", "quux");
			Assert.AreEqual(true, success, "should have succeeded 1");
			// Resetting with "quux" only works if the answer really changed. It returns a
			// generated password, which is then used as the current password for the second
			// change.
			string newpass = provider.ResetPassword("username1", "quux");
			success = provider.ChangePasswordQuestionAndAnswer(
				"username1", newpass, "abc", "def");
			Assert.AreEqual(true, success, "should have succeeded 2");
		}

		[Test()]
		public void CreateUser()
		{
			MembershipCreateStatus status;
			// A null providerUserKey leaves the choice of key to the provider; the assertions
			// below require the result to be a Guid.
			MembershipUser u = provider.CreateUser(
				"username", "password", "email@email.com", 
				"passwordQ1", "passwordA1",
				true, null, out status);
			Assert.AreEqual(MembershipCreateStatus.Success, 
							status,
							"status not Success");
			Assert.AreEqual("username", u.UserName, "wrong Username");
			Assert.AreEqual("email@email.com", u.Email, "wrong Email");
			Assert.AreEqual(true, u.IsApproved, "wrong IsApproved");
			Assert.AreEqual("passwordQ1", u.PasswordQuestion, "wrong PasswordQuestion");
			Assert.IsNotNull(u.ProviderUserKey, "ProviderUserKey is null");
			Assert.IsTrue(u.ProviderUserKey is Guid,
						  "ProviderUserKey is not a Guid");

			// DropAll runs before the file is opened directly, the same order
			// GetNumberOfUsersOnline uses before it opens the file.
			SafeDB.DropAll();

			// Opens the provider's database file directly to check what was actually persisted,
			// not just what CreateUser returned.
			using(IObjectContainer db = Db4oFactory.OpenFile(connectionStringStore.GetConnectionString(
				"connectionStringName")))
			{
				// A db4o native query with a delegate predicate. Exactly one stored User must
				// match, so a single CreateUser call must store exactly one record for the name.
				IList<User> result 
					= db.Query<User>(delegate(User user)
									 {
										 return user.Username == "username";
									 });
				Assert.AreEqual(1, result.Count);
				User dUser = result[0];
				Assert.AreEqual("username", dUser.Username);
				Assert.AreEqual("email@email.com", dUser.Email);
				// PKID on the stored record must equal the key returned in the MembershipUser, so
				// a key handed to callers can find the stored record.
				Assert.AreEqual(u.ProviderUserKey, dUser.PKID);
			}
		}

		[Test()]
		public void DeleteUser()
		{
			MembershipCreateStatus status;
			// Caller-chosen Guids are passed as providerUserKey, and the same values are later
			// used with GetUser(object, bool) to look the users up.
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			provider.CreateUser("username1", "password1", "email@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);

			MembershipUser user;
			// All three users are found by key before the delete, so a null result afterwards can
			// only come from DeleteUser.
			user = provider.GetUser(key1, false);
			Assert.IsNotNull(user, "should not be null 1");
			user = provider.GetUser(key2, false);
			Assert.IsNotNull(user, "should not be null 2");
			user = provider.GetUser(key3, false);
			Assert.IsNotNull(user, "should not be null 3");

			// Deleting username2, with its related data, must leave username1 and username3
			// untouched.
			provider.DeleteUser("username2", true);

			user = provider.GetUser(key1, false);
			Assert.IsNotNull(user, "should not be null 4");
			user = provider.GetUser(key2, false);
			// For a key whose user was deleted, GetUser returns null rather than throwing.
			Assert.IsNull(user, "should be null");
			user = provider.GetUser(key3, false);
			Assert.IsNotNull(user, "should not be null 6");
		}

		[Test()]
		public void FindUserByEmail()
		{
			int count;
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			Guid key4 = Guid.NewGuid();
			Guid key5 = Guid.NewGuid();
			Guid key6 = Guid.NewGuid();
			Guid key7 = Guid.NewGuid();
			provider.CreateUser("BADusername1", "password1", "BADemail@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("BADusername2", "password2", "BADemail@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("BATusername3", "password3", "BATemail@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);
			provider.CreateUser("BATusername4", "password4", "BATemail@email.com4",
								"passwordQ4", "passwordA4", true, key4, out status);
			provider.CreateUser("CATusername5", "password5", "CATemail@email.com5",
								"passwordQ5", "passwordA5", true, key5, out status);
			provider.CreateUser("CATusername6", "password6", "CATemail@email.com6",
								"passwordQ6", "passwordA6", true, key6, out status);
			provider.CreateUser("CATusername7", "password7", "CATemail@email.com7",
								"passwordQ7", "passwordA7", true, key7, out status);

			MembershipUserCollection users;
			users = provider.FindUsersByEmail("email@email.com", 0, 100, out count);
			Assert.AreEqual(7, users.Count, "wrong Count 1");
			Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
			Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
			Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
			Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
			Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");
			// Page index 1 with size 2 skips the first two matches (BADusername1, BADusername2)
			// and returns the next two. Results must therefore come back in creation order, which
			// here is also alphabetical order.
			users = provider.FindUsersByEmail("email@email.com", 1, 2, out count);
			Assert.AreEqual(2, users.Count, "wrong Count 2");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 2");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 2");
		}

		[Test()]
		public void FindUserByName()
		{
			int count;
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			Guid key4 = Guid.NewGuid();
			Guid key5 = Guid.NewGuid();
			Guid key6 = Guid.NewGuid();
			Guid key7 = Guid.NewGuid();
			provider.CreateUser("BADusername1", "password1", "BADemail@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("BADusername2", "password2", "BADemail@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("BATusername3", "password3", "BATemail@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);
			provider.CreateUser("BATusername4", "password4", "BATemail@email.com4",
								"passwordQ4", "passwordA4", true, key4, out status);
			provider.CreateUser("CATusername5", "password5", "CATemail@email.com5",
								"passwordQ5", "passwordA5", true, key5, out status);
			provider.CreateUser("CATusername6", "password6", "CATemail@email.com6",
								"passwordQ6", "passwordA6", true, key6, out status);
			provider.CreateUser("CATusername7", "password7", "CATemail@email.com7",
								"passwordQ7", "passwordA7", true, key7, out status);

			MembershipUserCollection users;
			// Every user name contains "username", so all 7 users match.
			users = provider.FindUsersByName("username", 0, 100, out count);
			Assert.AreEqual(7, users.Count, "wrong Count 1");
			Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
			Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
			Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
			Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
			Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");
			users = provider.FindUsersByName("username", 1, 2, out count);
			Assert.AreEqual(2, users.Count, "wrong Count 2");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 2");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 2");
			// Page 3 of size 2 skips 3 × 2 = 6 matches, which leaves only the seventh,
			// CATusername7.
			users = provider.FindUsersByName("username", 3, 2, out count);
			Assert.AreEqual(1, users.Count, "wrong Count 3");
			Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 3");

			// Only BATusername3 and BATusername4 contain "BAT".
			users = provider.FindUsersByName("BAT", 0, 100, out count);
			Assert.AreEqual(2, users.Count, "wrong Count 4");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 4");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 4");
			// Page 2 of size 2 skips 4 matches, but only 2 exist, so the result is an empty page
			// rather than an error.
			users = provider.FindUsersByName("BAT", 2, 2, out count);
			Assert.AreEqual(0, users.Count, "wrong Count 5");

			// When nothing matches, the result is an empty collection and not null, because its
			// Count is read directly.
			users = provider.FindUsersByName("foo", 0, 100, out count);
			Assert.AreEqual(0, users.Count, "wrong Count 6");
		}

		[Test()]
		public void GetAllUsers()
		{
			int count;
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			Guid key4 = Guid.NewGuid();
			Guid key5 = Guid.NewGuid();
			Guid key6 = Guid.NewGuid();
			Guid key7 = Guid.NewGuid();
			provider.CreateUser("BADusername1", "password1", "BADemail@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("BADusername2", "password2", "BADemail@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("BATusername3", "password3", "BATemail@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);
			provider.CreateUser("BATusername4", "password4", "BATemail@email.com4",
								"passwordQ4", "passwordA4", true, key4, out status);
			provider.CreateUser("CATusername5", "password5", "CATemail@email.com5",
								"passwordQ5", "passwordA5", true, key5, out status);
			provider.CreateUser("CATusername6", "password6", "CATemail@email.com6",
								"passwordQ6", "passwordA6", true, key6, out status);
			provider.CreateUser("CATusername7", "password7", "CATemail@email.com7",
								"passwordQ7", "passwordA7", true, key7, out status);

			// A single page of 100 holds all 7 users. Users are looked up by name because
			// MembershipUserCollection is indexed by user name.
			MembershipUserCollection users = provider.GetAllUsers(0, 100, out count);
			Assert.AreEqual(7, users.Count, "wrong Count 1");
			Assert.AreEqual("BADusername1", users["BADusername1"].UserName, "wrong username1 1");
			Assert.AreEqual("BADusername2", users["BADusername2"].UserName, "wrong username2 1");
			Assert.AreEqual("BATusername3", users["BATusername3"].UserName, "wrong username3 1");
			Assert.AreEqual("BATusername4", users["BATusername4"].UserName, "wrong username4 1");
			Assert.AreEqual("CATusername5", users["CATusername5"].UserName, "wrong username5 1");
			Assert.AreEqual("CATusername6", users["CATusername6"].UserName, "wrong username6 1");
			Assert.AreEqual("CATusername7", users["CATusername7"].UserName, "wrong username7 1");
		}

		[Test()]
		public void GetNumberOfUsersOnline()
		{
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			provider.CreateUser("username1", "password1", "email@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);

			// All 3 users count as online right after creation; the backdating below shows that
			// the count depends on their stored activity dates.
			int users = provider.GetNumberOfUsersOnline();
			Assert.AreEqual(3, users, "wrong count 1");
			SafeDB.DropAll();
			// The container is disposed when the using block ends, which closes the file before
			// the provider reads it again.
			using(IObjectContainer db =
				  Db4oFactory.OpenFile(
					  connectionStringStore.GetConnectionString("connectionstringname")))
			{
				// Every stored User has its activity and login dates moved one day into the past
				// and is stored back, so afterwards the provider must count none of them as
				// online.
				IObjectSet results = db.Query(typeof(User));
				foreach(User user in results)
				{
					user.LastActivityDate = DateTime.Now.AddDays(-1);
					user.LastLoginDate = DateTime.Now.AddDays(-1);
					db.Store(user);
				}
			}
			users = provider.GetNumberOfUsersOnline();
			Assert.AreEqual(0, users, "wrong count 2");
			// With userIsOnline false, GetUser must leave the activity date unchanged, so the
			// count stays at 0.
			provider.GetUser("username1", false);
			users = provider.GetNumberOfUsersOnline();
			Assert.AreEqual(0, users, "wrong count 3");
			// With userIsOnline true, GetUser refreshes username1's activity date only, which
			// brings the count to 1.
			provider.GetUser("username1", true);
			users = provider.GetNumberOfUsersOnline();
			Assert.AreEqual(1, users, "wrong count 4");
		}

		[Test()]
		public void GetPassword()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1", 
				"passwordQ1", "passwordA1",
				true, null, out status);
			// The correct answer passwordA1 returns the password, and with Clear format it comes
			// back exactly as it was set.
			string password = provider.GetPassword("username1", "passwordA1");
			Assert.AreEqual("password1", password, "wrong Password retrieved");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "The supplied user name is not found.")]
		public void GetPassword_BadUsername()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1", 
				"passwordQ1", "passwordA1",
				true, null, out status);
			// NUnit compares the thrown exception's message with the ExpectedMessage text exactly,
			// so any change to the provider's wording fails this test.
			provider.GetPassword("blarf", "blarf");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "The supplied user is locked out.")]
		public void GetPassword_LockedOut()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1", 
				"passwordQ1", "passwordA1",
				true, null, out status);
			// Four bad passwords go past the limit of 3 and lock the account.
			for(int i = 0; i < 4; i++)
				provider.ValidateUser("username1", "blarf");
			// The empty answer does not decide the outcome here: the expected message is the
			// locked-out one, so a lockout is reported ahead of any problem with the answer.
			provider.GetPassword("username1", "");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "Incorrect password answer.")]
		public void GetPassword_WrongAnswer()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1", 
				"passwordQ1", "passwordA1",
				true, null, out status);
			// A wrong answer for an account that is not locked throws instead of returning null or
			// an empty string.
			provider.GetPassword("username1", "blarf");
		}

		[Test()]
		public void GetUser()
		{
			MembershipCreateStatus status;
			Guid key1 = Guid.NewGuid();
			Guid key2 = Guid.NewGuid();
			Guid key3 = Guid.NewGuid();
			provider.CreateUser("username1", "password1", "email@email.com1",
								"passwordQ1", "passwordA1", true, key1, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, key2, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, key3, out status);
			// A lookup by the caller's key must return the second user, not the first or last one
			// created.
			MembershipUser u = provider.GetUser(key2, false);
			Assert.AreEqual("username2", u.UserName, "wrong Username");
			Assert.AreEqual("email@email.com2", u.Email, "wrong Email");
			Assert.AreEqual("passwordQ2", u.PasswordQuestion, "wrong PasswordQuestion");
			Assert.AreEqual(true, u.IsApproved, "wrong IsApproved");
			// A new account with no failed logins is not locked out.
			Assert.AreEqual(false, u.IsLockedOut, "wrong IsLockedOut");
		}

		[Test()]
		public void GetUserNameByEmail()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1",
				true, null, out status);
			// An unknown address gives an empty string, not null.
			string username = provider.GetUserNameByEmail("blarf");
			Assert.AreEqual("", username, "should not return a username");
			username = provider.GetUserNameByEmail("email@email.com1");
			Assert.AreEqual("username1", username, "should return the username");
		}

		[Test()]
		public void Initialize()
		{
			// Each assertion checks one entry from TestSetUp's config after parsing. For example,
			// "3" becomes the int 3, "true" becomes the bool true, and "Clear" becomes
			// MembershipPasswordFormat.Clear.
			Assert.AreEqual("db4otest", provider.ApplicationName,
							"wrong ApplicationName");
			Assert.AreEqual(true, provider.EnablePasswordReset,
							"wrong EnablePasswordReset");
			Assert.AreEqual(true, provider.EnablePasswordRetrieval,
							"wrong EnablePasswordRetrieval");
			Assert.AreEqual(3, provider.MaxInvalidPasswordAttempts,
							"wrong MaxInvalidPasswordAttempts");
			Assert.AreEqual(0, provider.MinRequiredNonAlphanumericCharacters,
							"wrong MinRequiredNonAlphanumericCharacters");
			Assert.AreEqual(5, provider.MinRequiredPasswordLength,
							"wrong MinRequiredPasswordLength");
			Assert.AreEqual(5, provider.PasswordAttemptWindow,
							"wrong PasswordAttemptWindow");
			Assert.AreEqual(MembershipPasswordFormat.Clear, provider.PasswordFormat,
							"wrong PasswordFormat");
			Assert.AreEqual("", provider.PasswordStrengthRegularExpression,
							"wrong PasswordStrengthRegularExpression");
			Assert.AreEqual(true, provider.RequiresQuestionAndAnswer,
							"wrong RequiresQuestionAndAnswer");
			Assert.AreEqual(true, provider.RequiresUniqueEmail,
							"wrong RequiresUniqueEmail");
		}

		[Test()]
		public void ResetPassword()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			// Checking first that the old password works means the later false result can only
			// come from the reset.
			bool success = provider.ValidateUser("username1", "password1");
			Assert.AreEqual(true, success, "old password should validate");
			// The generated password is returned to the caller and replaces the stored one.
			string npass = provider.ResetPassword("username1", "passwordA1");
			success = provider.ValidateUser("username1", "password1");
			Assert.AreEqual(false, success, "old password should NOT validate");
			// The earlier rejection of the old password counts as one bad attempt, under the limit
			// of 3, so the new password is still accepted.
			success = provider.ValidateUser("username1", npass);
			Assert.AreEqual(true, success, "new password should validate");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "The supplied user is locked out.")]
		public void ResetPassword_UserLockedOut()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			// Ten bad attempts go far past the limit of 3, so even the correct answer is then
			// refused because of the lockout.
			for(int i = 0; i < 10; i++)
				provider.ValidateUser("username1", "foo");
			provider.ResetPassword("username1", "passwordA1");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "Password answer required for password reset.")]
		public void ResetPassword_WrongPasswordAnswer()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			// An empty answer is refused with the "answer required" message, not with the
			// incorrect-answer one.
			provider.ResetPassword("username1", "");
		}

		[Test()]
		[ExpectedException(ExpectedMessage = "The supplied user name is not found.")]
		public void ResetPassword_WrongUsername()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			// An unknown user name throws the user-not-found message even though a different user
			// exists.
			provider.ResetPassword("foo", "bar");
		}

		[Test()]
		public void UnlockUser()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			// Four bad attempts lock username1, which is the same setup that makes
			// GetPassword_LockedOut throw.
			for(int i = 0; i < 4; i++)
				provider.ValidateUser("username1", "blarf");
			// Unlocking an unknown user returns false.
			bool unlocked = provider.UnlockUser("blarf");
			Assert.IsFalse(unlocked, "Should have failed");
			unlocked = provider.UnlockUser("username1");
			Assert.IsTrue(unlocked, "Should have succeeded");
			// If the unlock had not taken effect, GetPassword would throw the locked-out message,
			// so reaching the end without an exception is the check.
			provider.GetPassword("username1", "passwordA1");
		}

		[Test()]
		public void UpdateUser()
		{
			MembershipCreateStatus status;
			MembershipUser u = provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1", true, null, out status);
			Assert.AreEqual("username1", u.UserName, "wrong Username");
			Assert.AreEqual("email@email.com1", u.Email, "wrong Email");
			// A user created without a comment reports an empty string, not null.
			Assert.AreEqual("", u.Comment, "wrong Comment");
			Assert.AreEqual("passwordQ1", u.PasswordQuestion, "wrong PasswordQuestion");
			Assert.AreEqual(true, u.IsApproved, "wrong IsApproved");
			Assert.AreEqual(false, u.IsLockedOut, "wrong IsLockedOut");

			// These changes are made on the returned MembershipUser and only reach the store
			// through the UpdateUser call below.
			u.Email = "foo";
			u.Comment = "bar";
			u.IsApproved = false;
			provider.UpdateUser(u);
			// Reading the user back with GetUser shows that the new email, comment and approval
			// state were saved, while the user name stays the same.
			u = provider.GetUser("username1", false);
			Assert.AreEqual("username1", u.UserName, "wrong Username after change");
			Assert.AreEqual("foo", u.Email, "wrong Email after change");
			Assert.AreEqual("bar", u.Comment, "wrong Comment");
			Assert.AreEqual(false, u.IsApproved, "wrong IsApproved after change");
		}

		[Test()]
		public void ValidateUser()
		{
			MembershipCreateStatus status;
			provider.CreateUser(
				"username1", "password1", "email@email.com1",
				"passwordQ1", "passwordA1",
				true, null, out status);
			provider.CreateUser("username2", "password2", "email@email.com2",
								"passwordQ2", "passwordA2", true, null, out status);
			provider.CreateUser("username3", "password3", "email@email.com3",
								"passwordQ3", "passwordA3", true, null, out status);
			bool result;
			// Each user is tried with all three passwords, and only the matching pair may succeed.
			result = provider.ValidateUser("username1", "password1");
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
			// username3's two failures stay below the limit of 3, so its correct password on the
			// last call is still accepted.
			result = provider.ValidateUser("username3", "password1");
			Assert.IsFalse(result, "failure 7");
			result = provider.ValidateUser("username3", "password2");
			Assert.IsFalse(result, "failure 8");
			result = provider.ValidateUser("username3", "password3");
			Assert.IsTrue(result, "failure 9");
		}
	}
}
