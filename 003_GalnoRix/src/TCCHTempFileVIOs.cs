/*
 * A file stream that remembers the name passed to Open. When finalized, it closes the file and
 * deletes it, and FFileName is emptied afterwards even if the delete fails.
 */
using System.IO;

namespace GalnoRix
{
	public class TCCHTempFileVIOs : TCCHBasicFileStream
	{
		private string FFileName = string.Empty;

		public TCCHTempFileVIOs(string FileName, TFileMode Mode) : base(FileName, Mode)
		{

		}

        public TCCHTempFileVIOs(string FileName, TFileMode Mode, bool CloseAtDestroy) : base(FileName, Mode, CloseAtDestroy)
        {
        }
		
		~TCCHTempFileVIOs()
		{
			try
			{
				Close();

				if (!string.IsNullOrEmpty(FFileName))
                    File.Delete(FFileName);
			}
			finally
			{
				FFileName = "";
			}
		}

        public override bool Open(string FileName, TFileMode Mode, bool CloseAtDestroy)
        {
            // Recorded before the base opens the file, so the finalizer can delete a file opened
            // through this override.
            FFileName = FileName;

            bool result = base.Open(FileName, Mode, CloseAtDestroy);
            return result;
        }
    }
}
