namespace SolteFen.Providers
{
    using System;

    /// <summary>
    /// The record db4oMembershipProvider keeps in its db4o file for each user: what a
    /// MembershipUser reports, the encoded password and answer, and the lockout counts.
    /// </summary>
    public class User
    {
        /// <summary>The user's ProviderUserKey.</summary>
        public Guid PKID { get; set; }
        public string ApplicationName { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Comment { get; set; }
        public string Password { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public bool IsApproved { get; set; }
        public bool IsLockedOut { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public DateTime LastActivityDate { get; set; }
        public DateTime LastPasswordChangedDate { get; set; }
        public DateTime LastLockoutDate { get; set; }
        /// <summary>Wrong passwords and answers given since FailedAttemptWindowStart.</summary>
        public int FailedAttemptCount { get; set; }
        public DateTime FailedAttemptWindowStart { get; set; }
    }
}
