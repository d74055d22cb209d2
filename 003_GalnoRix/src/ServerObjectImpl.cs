/*
 * Keeps process-wide static state for the server object: an owner reference and a lock file
 * stream, plus the file names, wildcard and path delimiter used to build server file paths.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GalnoRix
{
    public static class ServerObjectImpl
	{
        /// <summary>
        /// These backing fields are public, so code can write them directly and bypass the private
        /// Owner setter.
        /// </summary>
        public static Object fOwner;
        public static FileStream fLockFileStream;
        public static Object Owner
        {
            get { return fOwner; }
            private set { fOwner = value; }
        }
        public static FileStream LockFileStream
        {
            get { return fLockFileStream; }
            set { fLockFileStream = value; }
        }

		public const String SERVER_FILENAME = "Server.dat";
		public const String GROUPS_FILENAME = "Groups.dat";
		public const String USERS_FILENAME = "Users.dat";
		public const String SERVER_LOCK_FILENAME = "lock.tmp";
		public const String AllFilesWildCard = "*.*";
		public const Char PathDelimiter = '\\';
		public const int C1 = 52845;
		public const int C2 = 22719;
		public const string XSD_FILE_NAME = "ServerObject.xsd";
        public const string XSD_FILE_PATH = "";
    }
}
