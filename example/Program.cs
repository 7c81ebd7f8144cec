namespace SolteFen.Example
{
    using System;
    using System.Web.Security;

    /// <summary>
    /// Creates the user named on the command line through ASP.NET's Membership, which App.config
    /// points at db4oMembershipProvider, then validates the password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (3 != args.Length)
            {
                Console.Error.WriteLine("usage: Example.exe USERNAME PASSWORD EMAIL");
                return 2;
            }
            MembershipCreateStatus status;
            Membership.CreateUser(args[0], args[1], args[2], null, null, true, out status);
            Console.WriteLine(status);
            Console.WriteLine(Membership.ValidateUser(args[0], args[1]));
            return 0;
        }
    }
}
