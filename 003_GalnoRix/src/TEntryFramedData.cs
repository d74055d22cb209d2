namespace GalnoRix {
	using System;
	
	using MelrilixFramework;
	
	/// <summary>
	/// Holds byte offsets into a shared data stream rather than the values themselves; each
	/// property seeks to its offset and reads on demand, so every read moves the shared stream's
	/// position.
	/// </summary>
	public class TEntryFramedData {
		/// <summary>
		/// The stream that all properties seek and read; it is set by both constructors and is not
		/// checked for null before use.
		/// </summary>
		TCCHVIOs FEntryDataPtr = null;

		/// <summary>
		/// Each index is an absolute offset from the stream's start, where -1 marks the part as
		/// absent; 0 is a valid offset because the checks are "&gt; -1".
		/// </summary>
		public int FNameIndex = 0;
		public int FAttributeSetIndex = 0;
		public int FHeaderIndex = 0;
		public int FCacheIndex = 0;
		public int FQualifierIndex = 0;
		public int FInternalInfoIndex = 0;
		public int FCreationDateIndex = 0;
		public int FModificationDateIndex = 0;
		public int FListOfBlockIndex = 0;
		public int FListOfBlockCount = 0;
		public TEntryAttributes FAttributes;
		
		public string Name {
			get {
				string Result = "";
				if(FNameIndex > -1) {
					FEntryDataPtr.Seek(FNameIndex, System.IO.SeekOrigin.Begin);
						Result = FEntryDataPtr.ReadShortString();
				}
				return Result;
			}
		}

		public TEntryAttributes Attributes {
			get {
				TEntryAttributes Result = FAttributes;
				return Result;
			}
		}
		
		public string Header {
			get {
				string Result = "";
				if(FHeaderIndex > -1) {
					FEntryDataPtr.Seek(FHeaderIndex, System.IO.SeekOrigin.Begin);
						Result = FEntryDataPtr.ReadShortString();
				}
				return Result;
			}
		}

		public string Cache {
			get {
				string Result = "";
				if(FCacheIndex > -1) {
					FEntryDataPtr.Seek(FCacheIndex, System.IO.SeekOrigin.Begin);
						Result = FEntryDataPtr.ReadShortString();
				}
				return Result;
			}
		}

		/// <summary>
		/// The stream holds one length byte followed by that many bytes, so a qualifier is at most
		/// 255 bytes. Unlike the string parts, an absent qualifier gives null rather than an empty
		/// value.
		/// </summary>
		public byte[] Qualifier {
			get {
				byte[] Result = null;
				if(FQualifierIndex > -1) {
					FEntryDataPtr.Seek(FQualifierIndex, System.IO.SeekOrigin.Begin);
						Result = new byte[FEntryDataPtr.ReadByte()];
						FEntryDataPtr.Read(Result, Result.Length);
				}
				return Result;
			}
		}
		public string InternalInfo {
			get {
				string Result = string.Empty;
				if(FInternalInfoIndex > -1) {
					FEntryDataPtr.Seek(FInternalInfoIndex, System.IO.SeekOrigin.Begin);
						Result = FEntryDataPtr.ReadShortString();
				}	
				return Result;
			}
		}
		/// <summary>
		/// The date is stored as an OLE Automation double. When absent, the current time is
		/// returned, so two reads can give different values.
		/// </summary>
		public DateTime CreationDate {
			get {
				DateTime Result;
				if(FCreationDateIndex > -1) {
					FEntryDataPtr.Seek(FCreationDateIndex, System.IO.SeekOrigin.Begin);
						Result = DateTime.FromOADate(FEntryDataPtr.ReadDouble());
				} else
					Result = DateTime.Now;
				return Result;
			}
		}
		public DateTime ModificationDate {
			get {
				DateTime Result;
				if(FModificationDateIndex > -1) {
					FEntryDataPtr.Seek(FModificationDateIndex, System.IO.SeekOrigin.Begin);
						Result = DateTime.FromOADate(FEntryDataPtr.ReadDouble());
				} else
					Result = DateTime.Now;
				return Result;
			}
		}
		public TListOfBlock ListOfBlock {
			get {
				TListOfBlock Result;
				
				// Like the other parts, an index of -1 marks the block list as absent, and an
				// empty block list is returned.
				if(FListOfBlockIndex < 0)
					return new TListOfBlock(0);
				// The layout is a 16-bit block count, then a Start and a Stop value for each block
				// in that order. For example, a count of 2 is followed by Start0, Stop0, Start1,
				// Stop1.
				FEntryDataPtr.Seek(FListOfBlockIndex, System.IO.SeekOrigin.Begin);
					
					ushort NumberOfBlocks = FEntryDataPtr.ReadWord();
					Result = new TListOfBlock(NumberOfBlocks);
					for(int I = 0; I < Result.Count; I++) {
						Result.Blocks[I].Start=FEntryDataPtr.ReadCardinal();
						Result.Blocks[I].Stop=FEntryDataPtr.ReadCardinal();
					}
				return Result;
			}
		}
		// Constructeurs
		public TEntryFramedData(TCCHVIOs aDataPack,int aNameIndex,int aAttributeSetIndex,int aHeaderIndex,int aCacheIndex,int aQualifierIndex,int aInternalInfoIndex,int aCreationDateIndex,int aModificationDateIndex,int aListOfBlockIndex) {
			FEntryDataPtr=aDataPack;
			FNameIndex  = aNameIndex;
			FAttributeSetIndex = aAttributeSetIndex;
			FHeaderIndex = aHeaderIndex;
			FCacheIndex = aCacheIndex;
			FQualifierIndex = aQualifierIndex;
			FInternalInfoIndex = aInternalInfoIndex;
			FCreationDateIndex = aCreationDateIndex;
			FModificationDateIndex = aModificationDateIndex;
			FListOfBlockIndex = aListOfBlockIndex;
		}
		/// <summary>
		/// Marks every part as absent, so the string parts read as empty, Qualifier as null, the
		/// dates as the current time, ListOfBlock as empty and the attributes as 0.
		/// </summary>
		public TEntryFramedData(TCCHVIOs aDataPack) {
			FEntryDataPtr = aDataPack;
			FNameIndex = -1;
			FAttributeSetIndex = -1;
			FHeaderIndex = -1;
			FCacheIndex = -1;
			FQualifierIndex = -1;
			FInternalInfoIndex = -1;
			FCreationDateIndex = -1;
			FModificationDateIndex = -1;
			FListOfBlockIndex = -1;
			
			FAttributes = 0;
		}
	}
}
