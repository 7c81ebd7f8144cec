namespace SolteFen.Providers
{
    using System;
    using System.Collections.Generic;
    using Db4objects.Db4o;

    /// <summary>
    /// Opens a db4o file for one caller at a time and closes it again: db4o refuses a second open
    /// of a file in one process, and ASP.NET calls its providers from many threads.
    /// </summary>
    public static class SafeDB
    {
        private static readonly Dictionary<string, object> locks = new Dictionary<string, object>();
        private static readonly Dictionary<string, IObjectContainer> open = new Dictionary<string, IObjectContainer>();

        /// <summary>
        /// Runs work on the file's container; closing it commits what work stored, even when work
        /// throws.
        /// </summary>
        public static T Use<T>(string fileName, Func<IObjectContainer, T> work)
        {
            object fileLock;
            lock (locks)
            {
                if (!locks.TryGetValue(fileName, out fileLock))
                    locks[fileName] = fileLock = new object();
            }
            lock (fileLock)
            {
                IObjectContainer db = Db4oEmbedded.OpenFile(fileName);
                lock (open) open[fileName] = db;
                try
                {
                    return work(db);
                }
                finally
                {
                    lock (open) open.Remove(fileName);
                    db.Close();
                }
            }
        }

        /// <summary>Closes every container still open, so that its file can be opened elsewhere.</summary>
        public static void DropAll()
        {
            lock (open)
            {
                foreach (IObjectContainer db in open.Values)
                    db.Close();
                open.Clear();
            }
        }
    }
}
