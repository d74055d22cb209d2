/*
 * Stores and retrieves typed values in a TCompound by path. Each entry's qualifier holds the type
 * code at byte 0 and 'S' or 'B' (text or binary) at byte 1. When byte 2 is 'H', the value itself
 * follows from byte 3 instead of living in the entry's stream. Writes run WriteBeginning (delete
 * the old entry, build a two-byte qualifier), then encode the value, then run WriteFinalize (store
 * the qualifier, route any stream); reads start with ReadHeader. The m_ fields carry state between
 * these steps, and caught exceptions become false or default values unless MELRILIXShouldReRaise
 * asks for a rethrow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;
using ShineOn.Rtl;


namespace GalnoRix 
{

     public class TActionOnCompound 
     {
	     /// <summary>
	     /// Type codes stored at qualifier byte 0. cstALL is a wildcard that makes ReadHeader
	     /// accept any stored type.
	     /// </summary>
	     public const char cstSTR = '1';
	     public const char cstINT = '2';
	     public const char cstDEC = '3';
	     public const char cstBOOL = '4';
	     public const char cstLINE = '5';
	     public const char cstFILE = '6';
	     public const char cstBINARY = '7';
	     public const char cstALL = 'A';
         /// <summary>
         /// Values of at most this many characters or bytes can be inlined in the qualifier.
         /// String, line and file writes also require that the flag does not ask for encryption.
         /// </summary>
         public const int ToggleMaxLengthInHeader = 40;
	     public const int cstHeader = 6;
         /// <summary>
         /// Number of qualifier bytes before an inlined value: the type code, the encoding and 'H'.
         /// </summary>
         public const int cstQualifierHeader = 3;
	     public const int DELIMITER_LENGTH = 2;
	     /// <summary>
	     /// Line end used by binary strings and line lists. An inlined binary string keeps these
	     /// two bytes, and ReadString strips them.
	     /// </summary>
	     public const string DELIMITER = "\r\n";
	     public const int HeaderFlagIndex = 2; // For the Flag 'SS' or 'SB'
         /// <summary>
         /// Every flag has five characters. Positions 0 and 1 are 'U' for no compression, 2 and 3
         /// are 'S' or 'B' for the encoding, and 4 is 'E' for encryption; for example, "UUSSU"
         /// means uncompressed, text and unencrypted.
         /// </summary>
         public const int cstFlagLength = 2+cstQualifierHeader;


         private TCompound m_theCompound;

         /// <summary>
         /// Holds 'C' or 'U'; when it is 'C', WriteFinalize routes the stream through
         /// setCompressedVIOs.
         /// </summary>
         private char m_cCompressValue = '\0';
         /// <summary>
         /// Holds 'E' or 'U'; 'E' makes WriteFinalize call SetEncryptedVIOs after any compression
         /// step.
         /// </summary>
         private char m_cEncryptedValue = '\0';
         /// <summary>
         /// Qualifier byte 1 as last read by ReadHeader. Only 'B' selects the binary decoders and
         /// any other value selects the text ones; writes never set this field.
         /// </summary>
         private char m_cBinaryValue = '\0';
         /// <summary>
         /// Type code of the current write, or the type last read by ReadHeader. ReadStream uses it
         /// to decide whether to add a length prefix.
         /// </summary>
         private char m_cType = '\0';
         /// <summary>
         /// True when the value lives in the qualifier (byte 2 is 'H'), in which case no entry
         /// stream is opened or stored.
         /// </summary>
         private bool m_bwritetoheader = false;

         /// <summary>
         /// Every read and write acts on the compound given here.
         /// </summary>
         public TActionOnCompound(TCompound theCompound) 
         {
             m_theCompound = theCompound;
	     }


         /// <summary>
         /// Loads the entry's qualifier into theHeader and the m_ fields. Returns false when the
         /// path is missing, when the stored type differs from inType (unless inType is cstALL), or
         /// when the stream cannot be opened. On true, theVIO holds the entry's stream rewound to
         /// 0, or is left untouched if the value is inlined.
         /// </summary>
         private bool ReadHeader(ref TCCHVIOs theVIO, string thePath, char inType, out byte[] theHeader) 
         {
             bool e = true;
             theHeader = null;
             ICompoundEntry aICompoundEntry;
             try
             {
                 aICompoundEntry = m_theCompound.EntriesOneShot[thePath];
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 // A lookup that throws without needing a rethrow counts as a missing entry.
                 aICompoundEntry = null;
             }
             if (aICompoundEntry == null) 
             {
                 e = false;
                 return e;
             }
             try 
             {
                 if (aICompoundEntry.GetIsCompressed()) 
                 {
                     m_cCompressValue = 'C';
                 } 
                 else 
                 {
                     m_cCompressValue = 'U';
                 }
                 if (aICompoundEntry.GetIsEncrypted()) 
                 {
                     m_cEncryptedValue = 'E';
                 } 
                 else 
                 {
                     m_cEncryptedValue = 'U';
                 }
                 m_bwritetoheader = false;
                 byte[] currentHeader = aICompoundEntry.GetQualifier();
                 // A null qualifier skips the type check below, so the entry passes for any
                 // inType.
                 if (currentHeader != null) 
                 {
                     int aLength = currentHeader.Length;
                     theHeader = new byte[aLength];
                     if (aLength > 0) 
                     {
						 Buffer.BlockCopy(currentHeader, 0, theHeader, 0, aICompoundEntry.GetQualifier().Length);
                     }
                     // Qualifiers shorter than two bytes leave m_cType and m_cBinaryValue as an
                     // earlier call set them.
                     if (aLength >= 2) 
                     {
                         m_cType = AnsiEncoding.GetChar(theHeader[0]);
                         m_cBinaryValue = AnsiEncoding.GetChar(theHeader[1]);
                         if (aLength > 2) 
                         {
                             // Only a third byte of 'H' marks an inlined value; any other third
                             // byte means the data is in the stream.
                             if (theHeader[2] == (byte)'H') 
                             {
                                 m_bwritetoheader = true;
                             }
                         }
                     }
                     if (m_cType != inType && inType != cstALL) 
                     {
                         e = false;
                         return e;
                     }
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 e = false;
                 theHeader = null;
                 return e;
             }
             if (!m_bwritetoheader) 
             {
                 try
                 {
                     theVIO = m_theCompound.VIOsOneShot[thePath];
                     if (theVIO == null) 
                     {
                         e = false;
                         return e;
                     }
                     // Rewinding makes the Read methods decode from the stream's first byte.
                     theVIO.Seek(0L, SeekOrigin.Begin);
                 }
                 catch (Exception ex) 
                 {
                     if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                     // On failure, the stream is disposed if it implements IDisposable, and the
                     // caller gets null.
                     IDisposable anIDisposable = theVIO as IDisposable;
                     theVIO = null;
                     if (anIDisposable != null) 
                     {
                         anIDisposable.Dispose();
                     }
                     e = false;
                     return e;
                 }
             }
             aICompoundEntry = null;
             return e;
         } //  ReadHeader

         /// <summary>
         /// Returns the stored integer, or 0 when the entry is missing, has another type, or fails
         /// to parse, so a stored 0 looks the same as these cases.
         /// </summary>
         public int ReadInt(string thePath) 
         {
             int e = 0;
             TCCHVIOs theVIO = null;
             if (!ReadHeader(ref theVIO, thePath, cstINT, out byte[] theHeader)) 
             {
                 return e;
             }
             int aInt; 
             try 
             {
                 if (m_cBinaryValue == 'B') 
                 {
                     if (m_bwritetoheader) 
                     {
                         // This is the binary inline layout from the integer write: four
                         // BitConverter bytes at offset 3, so 258 on a little-endian host is
                         // stored as 02 01 00 00.
                         aInt = BitConverter.ToInt32(theHeader, 3);
                     } 
                     else 
                     {
                         // Stream-stored integers are read with ReadInteger in binary form, or
                         // with ReadString and parsing in text form.
                         theVIO.ReadInteger(out aInt);
                     }
                 } 
                 else 
                 {
                     String aString;
                     if (m_bwritetoheader) 
                     {
                         aString = AnsiEncoding.GetString(theHeader, 3, theHeader.Length - 3);
                         // Text is parsed with Convert.ToInt32 in the current culture: "258" gives
                         // 258, while text outside Int32 range throws and ends as 0.
                         aInt = Convert.ToInt32(aString);
                     } 
                     else 
                     {
                         theVIO.ReadString(out aString);
                         aInt = Convert.ToInt32(aString);
                     }
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 theVIO = null;
                 e = 0;
                 return e;
             }
             theVIO = null;
             e = aInt;
             return e;
         } // ReadInt

         /// <summary>
         /// Converts a little-endian 10-byte 80-bit extended into the 8 bytes of a double; any
         /// other length returns null.
         /// </summary>
         static byte[] DelphiExtendedToDouble(byte[] extended) 
         {
             if (extended.Length != 10) return null;

             byte sign10 = (byte)(extended[9] & 0x80);
             // The 15-bit exponent is biased by 16383, and the sign is the top bit of byte 9.
             Int16 exp10 = (Int16)(((extended[9] & 0x7F) << 8) | (extended[8]));
             byte sign08 = (byte)(extended[7] & 0x80);
             // Byte 7's top bit is the extended's explicit integer bit and is masked off, leaving
             // 63 fraction bits across bytes 0 to 7.
             long mant08 = (extended[7] & 0x7F);
             for (sbyte i = 6; i >= 0; --i) 
             {
                 mant08 <<= 8;
                 mant08 |= extended[i];
             }

             // Dropping 11 bits keeps the top 52 fraction bits. Subtracting 0x3c00 (16383 - 1023)
             // moves the exponent to the double's bias, so for 1.0 the exponent 0x3FFF becomes
             // 0x3FF.
             mant08 >>= 11;
             exp10 -= 0x3c00;

             byte[] Result = BitConverter.GetBytes(mant08);
             // On a little-endian host, byte 6's high nibble takes the exponent's low four bits,
             // and byte 7 takes the sign and the top seven bits. For 1.0 this gives F0 3F in bytes
             // 6 and 7, which is 0x3FF0000000000000.
             Result[6] = (byte)(((exp10 & 0x7F) << 4) | (Result[6]));
             Result[7] = (byte)(sign10 | (exp10 >> 4));
             return Result;
         }

         /// <summary>
         /// The 10-byte Delphi extended that DelphiExtendedToDouble reads back: the double's
         /// mantissa with its explicit leading bit, and its exponent rebased from 1023 to 16383.
         /// </summary>
         static byte[] DoubleToDelphiExtended(double value) 
         {
             long bits = BitConverter.DoubleToInt64Bits(value);
             var Result = new byte[10];
             // Both positive and negative zero store ten zero bytes.
             if ((bits & 0x7FFFFFFFFFFFFFFFL) == 0) return Result;
             long mantissa = unchecked((long)0x8000000000000000UL) | ((bits & 0xFFFFFFFFFFFFFL) << 11);
             // For 1.0 the mantissa is 0x8000000000000000 and the exponent is 0x3FF + 0x3c00 =
             // 0x3FFF, so bytes 8 and 9 are FF 3F.
             int exp = (int)((bits >> 52) & 0x7FF) + 0x3c00;
             BitConverter.GetBytes(mantissa).CopyTo(Result, 0);
             Result[8] = (byte)exp;
             Result[9] = (byte)((exp >> 8) | (bits < 0 ? 0x80 : 0));
             return Result;
         }

         /// <summary>
         /// Returns the stored decimal as a double, or 0.0 when the entry is missing, has another
         /// type, or cannot be decoded.
         /// </summary>
         public double ReadDec(string thePath) 
         {
             double e = 0.0;
             TCCHVIOs theVIO = null;
             if (!ReadHeader(ref theVIO, thePath, cstDEC, out byte[] theHeader)) 
             {
                 return e;
             }
             double aDouble = 0.0;
             try 
             {
                 if (m_cBinaryValue == 'B') 
                 {
                     if (m_bwritetoheader) 
                     {
                         var extended = new byte[theHeader.Length - 3];
                         for (int i = 3; i < theHeader.Length; ++i) 
                         {
                             extended[i - 3] = theHeader[i];
                         }
                         byte[] doubleBytes = DelphiExtendedToDouble(extended);
                         aDouble = BitConverter.ToDouble(doubleBytes, 0);
                     } 
                     else 
                     {
                         theVIO.ReadExtended(out aDouble);
                     }
                 } 
                 else 
                 {
                     String aString;
                     if (m_bwritetoheader) 
                     {
                         aString = AnsiEncoding.GetString(theHeader, 3, theHeader.Length - 3);
                         aDouble = Convert.ToDouble(aString);
                     } 
                     else 
                     {
                         theVIO.ReadString(out aString);
                         aDouble = Convert.ToDouble(aString);
                     }
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 theVIO = null;
             }
             theVIO = null;
             e = aDouble;
             return e;
         } // ReadDec

         /// <summary>
         /// Returns the stored boolean, or false when the entry is missing, has another type, or
         /// holds a value other than the two allowed ones.
         /// </summary>
         public bool ReadBool(string thePath) 
         {
             bool e = false;
             TCCHVIOs theVIO = null;
             if (!ReadHeader(ref theVIO, thePath, cstBOOL, out byte[] theHeader)) 
             {
                 return e;
             }
             bool aBool;
             try 
             {
                 string stringValue;
                 if (m_cBinaryValue == 'B') 
                 {
                     byte aByte;
                     if (m_bwritetoheader) 
                     {
                         aByte = theHeader[3];
                     } 
                     else 
                     {
                         theVIO.ReadByte(out aByte);
                     }
                     // A byte other than 0 or 1 raises EErrorClass inside the try. The caller sees
                     // it only when MELRILIXShouldReRaise asks for a rethrow; otherwise the result
                     // is false.
                     if (!new ArrayList(new int[] { 0, 1 }).Contains((int)aByte)) 
                     {
                         var pathstring = String.Format("The Error Path is : {0}", thePath);
                         throw new EErrorClass(1001, "The value for BOOL read in binary should be '0' or '1'", pathstring);
                     }
                     if (aByte == 0) 
                     {
                         aBool = false;
                     } 
                     else 
                     {
                         aBool = true;
                     }
                 } 
                 else 
                 {
                     if (m_bwritetoheader) 
                     {
                         stringValue = AnsiEncoding.GetString(theHeader, 3, theHeader.Length - 3);
                     } 
                     else 
                     {
                         theVIO.ReadString(out stringValue);
                     }
                     // The comparison is case-insensitive through ToUpper: "true", "True" and
                     // "TRUE" all give true, while "yes" is rejected.
                     stringValue = stringValue.ToUpper();
                     if (stringValue != "TRUE" && stringValue != "FALSE") 
                     {
                         var pathstring = String.Format("The Error Path is : {0}", thePath);
                         throw new EErrorClass(1001, "The value for BOOL read in String should be 'TRUE' or 'FALSE'", pathstring);
                     }
                     if (stringValue == "FALSE") 
                     {
                         aBool = false;
                     } 
                     else 
                     {
                         aBool = true;
                     }
                 }
                 theVIO = null;
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 theVIO = null;
                 return e;
             }
             e = aBool;
             return e;
         } // ReadBool

         /// <summary>
         /// Copies any entry's value, whatever its type, into a new TCCHMemoryStream rewound to 0,
         /// which the caller owns. Returns null when the entry is missing or the copy fails, and
         /// disposes the entry's own stream afterwards.
         /// </summary>
         public TCCHVIOs ReadStream(string thePath) 
         {
             TCCHVIOs e = null;
             TCCHVIOs theVIO = null;
             if (!ReadHeader(ref theVIO, thePath, cstALL, out byte[] theHeader)) 
             {
                 TCCHVIOsExtensions.Dispose(theVIO);
                 return e;
             }
             TCCHMemoryStream aStream;
             try 
             {
                 if (m_bwritetoheader) 
                 {
                     int aSize = theHeader.Length - 3;
                     aStream = new TCCHMemoryStream();
                     if (m_cBinaryValue != 'B') 
                     {
                         // Text-encoded inlined values other than lines, files and binaries get
                         // their byte count written first with WriteInteger; a text integer "258"
                         // becomes the count 3 followed by its three characters.
                         if (m_cType != cstLINE && m_cType != cstFILE && m_cType != cstBINARY) 
                         {
                             aStream.WriteInteger(aSize);
                         }
                     }
                     aStream.Write(theHeader, 3, aSize);
                     aStream.Seek(0L, SeekOrigin.Begin);
                     e = aStream;
                 } 
                 else 
                 {
                     aStream = new TCCHMemoryStream();
                     // Size bytes are copied, starting where ReadHeader rewound the stream.
                     aStream.CopyFrom(theVIO, theVIO.Size);
                     aStream.Seek(0L, SeekOrigin.Begin);
                     e = aStream;
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 aStream = null;
             } 
             TCCHVIOsExtensions.Dispose(theVIO);
             return e;
         } // ReadStream

         /// <summary>
         /// Returns the stored string, or an empty string when the entry is missing, has another
         /// type, or fails to read.
         /// </summary>
         public string ReadString(string thePath) 
         {
             string e = "";
             TCCHVIOs theVIO = null;
             if (!ReadHeader(ref theVIO, thePath, cstSTR, out byte[] theHeader)) 
             {
                 return e;
             }
             String aString = string.Empty;
             try 
             {
                 if (m_cBinaryValue == 'B') 
                 {
                     if (m_bwritetoheader) 
                     {
                         // Binary inline strings carry a trailing CR LF: "abc" is stored as 8
                         // qualifier bytes, and 8 - 3 - 2 = 3 characters are decoded.
                         int headerLength = theHeader.Length - cstQualifierHeader - DELIMITER_LENGTH;
                         if (headerLength > 0) 
                         {
                             aString = AnsiEncoding.GetString(theHeader, cstQualifierHeader, headerLength);
                         } 
                         else 
                         {
                             aString = "";
                         }
                     } 
                     else 
                     {
                         // Binary strings kept in a stream are read up to the CR LF that the
                         // string write appended.
                         theVIO.ReadLine(out aString, DELIMITER);
                     }
                 } 
                 else 
                 {
                     if (m_bwritetoheader) 
                     {
                         aString = AnsiEncoding.GetString(theHeader, 3, theHeader.Length - 3);
                     } 
                     else 
                     {
                         theVIO.ReadString(out aString);
                     }
                 }
                 if (theVIO != null) 
                 {
                     // The entry stream is disposed on both success and failure.
                     TCCHVIOsExtensions.Dispose(theVIO);
                 }
                 theVIO = null;
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 if (theVIO != null) 
                 {
                     TCCHVIOsExtensions.Dispose(theVIO);
                 }
                 theVIO = null;
             }
             e = aString;
             return e;
         } // ReadString

         /// <summary>
         /// Returns true when TCompound.Pack completes, and false on a caught failure.
         /// </summary>
         public bool PackCompound() 
         {
             bool e = true;
             try 
             {
                 m_theCompound.Pack();
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 e = false;
             }
             return e;
         } // PackCompound

         /// <summary>
         /// Removes the entry at the path if there is one. A missing path still returns true, so
         /// every Write can call this first to replace an older value.
         /// </summary>
         public bool DeleteOneResource(string inRessourceIDPath) 
         {
             bool e = true;
             try
             {
                 ICompoundEntry theCompoundEntry = m_theCompound[inRessourceIDPath];
                 if (theCompoundEntry != null) 
                 {
                     theCompoundEntry.Remove();
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 e = false;
             }
             return e;
         } // DeleteOneResource

         /// <summary>
         /// Clears the path, obtains the entry through AutoEntries and sets the compression and
         /// encryption markers from the flag. Returns the two-byte qualifier of type code plus 'S'
         /// or 'B', or false if any step fails.
         /// </summary>
         private bool WriteBeginning(char theType, char[] theFlag, string thePath, out byte[] theHeader) 
         {
             bool e = true;
             ICompoundEntry theCompoundEntry = null;
             if (!DeleteOneResource(thePath)) 
             {
                 e = false;
                 theHeader = null;
                 return e;
             }
             try 
             {
                 theCompoundEntry = m_theCompound.AutoEntries[thePath];
                 // Compression is on unless both leading flag characters are 'U': "UUSSU" is
                 // uncompressed and "CUSSU" is compressed.
                 if (theFlag[0] != 'U' || theFlag[1] != 'U') 
                 {
                     m_cCompressValue = 'C';
                 } 
                 else 
                 {
                     m_cCompressValue = 'U';
                 }
                 if (theFlag[4] == 'E') 
                 {
                     m_cEncryptedValue = 'E';
                 } 
                 else 
                 {
                     m_cEncryptedValue = 'U';
                 }
                 theHeader = new byte[2];
                 theHeader[0] = (byte)theType;
                 // Only "SS" at positions 2 and 3 gives 'S'; anything else, including "SB", is
                 // marked 'B'.
                 if (theFlag[2] == 'S' && theFlag[3] == 'S') 
                 {
                     theHeader[1] = (byte)'S';
                 } 
                 else 
                 {
                     theHeader[1] = (byte)'B';
                 }
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 e = false;
                 theHeader = null;
                 return e;
             }
             return e;
         } // WriteBeginning

         /// <summary>
         /// Stores the qualifier on the entry, then, unless the value was inlined, passes the
         /// stream to the compound's setters. theVIO is null on every return, so the caller keeps
         /// no reference to the stream it handed over.
         /// </summary>
         private bool WriteFinalize(string thePath, ref TCCHVIOs theVIO, byte[] theHeader) 
         {
             bool e = true;
             ICompoundEntry theCompoundEntry;
             try 
             {
                 theCompoundEntry = m_theCompound[thePath];
                 // The qualifier is written first, so an inlined value is already complete before
                 // the stream steps are skipped.
                 theCompoundEntry.SetQualifier(theHeader);
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 theVIO = null;
                 e = false;
                 return e;
             }
             try 
             {
                 if (!m_bwritetoheader) 
                 {
                     // A value that is both compressed and encrypted goes through
                     // setCompressedVIOs and then SetEncryptedVIOs; SetVIOs is used only when
                     // neither applies.
                     if (m_cCompressValue == 'C') 
                     {
                         m_theCompound.setCompressedVIOs(thePath, theVIO);
                     } 
                     else 
                     {
                         theCompoundEntry.SetIsCompressed(false);
                     }
                     if (m_cEncryptedValue == 'E') 
                     { // Encrypt at the end
                         m_theCompound.SetEncryptedVIOs(thePath, theVIO);
                     } 
                     else 
                     {
                         theCompoundEntry.SetIsEncrypted(false);
                     }
                     if (m_cEncryptedValue != 'E' && m_cCompressValue != 'C') 
                     { // Neither Encrypted or Compressed
                         m_theCompound.SetVIOs(thePath, theVIO);
                     }
                 }
                 theVIO = null;
             }
             catch (Exception ex) 
             {
                 if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                 theVIO = null;
                 e = false;
                 return e;
             }
             return e;
         } // WriteFinalize

         /// <summary>
         /// Stores a stream value. Only cstBINARY streams of at most 40 bytes are copied into the
         /// qualifier; any other stream goes to WriteFinalize as given. A flag whose length is not
         /// cstFlagLength returns true without writing anything, and the assert acts only in debug
         /// builds.
         /// </summary>
         public bool Write(char theType, char[] theFlag, string thePath, TCCHVIOs theValue) 
         {
             bool e = true;
             System.Diagnostics.Debug.Assert(theFlag.Length == cstFlagLength, "Flag size should be " + cstFlagLength);
             if (theFlag.Length != cstFlagLength) 
             {
                 return e;
             }
             m_cType = theType;
             m_bwritetoheader = false;
             byte[] theHeader;
             if (!WriteBeginning(theType, theFlag, thePath, out theHeader)) 
             {
                 e = false;
                 return e;
             }
             try 
             {
                 switch (theType) 
                 {
                     case cstBINARY:
                         // Seeking to the end yields the length. A 12-byte stream is inlined as a
                         // 15-byte qualifier (2 + 1 + 12), and ReadStream reads it back from
                         // offset 3.
                         long streamLength = theValue.Seek(0L, SeekOrigin.End);
                         if (streamLength <= ToggleMaxLengthInHeader) 
                         {
                             m_bwritetoheader = true;
                             theValue.Seek(0L, SeekOrigin.Begin);
                             Array.Resize(ref theHeader, (int)(theHeader.Length + 1 + streamLength));
                             theHeader[2] = (byte)'H';
                             theValue.Read(theHeader, 3, (int)streamLength);
                         }
                         break;
                 }
            }
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                theValue = null;
                e = false;
                return e;
            }
            if (!WriteFinalize(thePath, ref theValue, theHeader)) 
            {
                e = false;
                return e;
            }
            return e;
        } // Write

        /// <summary>
        /// Stores a list of lines for cstLINE. Unencrypted Text of at most 40 characters goes into
        /// the qualifier as one block; otherwise each line is written to a memory stream followed
        /// by CR LF.
        /// </summary>
        public bool Write(char theType, char[] theFlag, string thePath, TStrings theValue) 
        {
            bool e = true;
            System.Diagnostics.Debug.Assert(theFlag.Length == cstFlagLength, "Flag size should be " + cstFlagLength);
            if (theFlag.Length != cstFlagLength) 
            {
                return e;
            }
            TCCHVIOs theStream = null;
            m_cType = theType;
            m_bwritetoheader = false;
            byte[] theHeader;
            string line,theString;
            if (!WriteBeginning(theType, theFlag, thePath, out theHeader)) 
            {
                e = false;
                return e;
            }
            try 
            {
                switch (theType) 
                {
                    case cstLINE:
                        theString = theValue.Text;
                        if (theFlag[4] != 'E' && theString.Length <= ToggleMaxLengthInHeader) 
                        {
                            m_bwritetoheader = true;
                            // The qualifier grows by one byte for 'H' plus one per character, so a
                            // 10-character Text gives 13 bytes.
                            Array.Resize(ref theHeader, theHeader.Length + theString.Length + 1);
                            theHeader[2] = (byte)'H';
                            AnsiEncoding.Ansi.GetBytes(theString, 0, theString.Length, theHeader, 3);
                        } 
                        else 
                        {
                            theStream = new TCCHMemoryStream();
                            for (int I = 0; I < theValue.Count; I++) 
                            {
                                line = theValue[I];
                                theStream.WriteLine(line, DELIMITER);
                            }
                        }
                        break;
                 }
            }
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                theStream = null;
                e = false;
                return e;
            }
            if (!WriteFinalize(thePath, ref theStream, theHeader)) 
            {
                e = false;
                return e;
            }
            return e;
        } // Write

        /// <summary>
        /// Stores a number as cstINT or cstDEC, always inlined in the qualifier, so WriteFinalize
        /// never reaches the stream setters here, whatever the compression or encryption flags say.
        /// </summary>
        public bool Write(char theType, char[] theFlag, string thePath, double theValue) 
        {
            bool e = true;
            TCCHVIOs theStream = null;
            Int32 aInt;
            Double aDouble = 0;
            System.Diagnostics.Debug.Assert(theFlag.Length == cstFlagLength, "Flag size should be " + cstFlagLength);
            if (theFlag.Length != cstFlagLength) 
            {
                return e;
            }
            m_cType = theType;
            m_bwritetoheader = false;
            byte[] theHeader;
            if (!WriteBeginning(theType, theFlag, thePath, out theHeader)) 
            {
                e = false;
                return e;
            }
            try 
            {
                switch (theType) 
                {
                    case cstINT:
                        // Convert.ToInt32 rounds to the nearest integer with ties to even (2.5
                        // gives 2, 3.5 gives 4). It throws outside Int32 range, which ends the
                        // write with false unless the exception is rethrown.
                        aInt = Convert.ToInt32(theValue);
                        // If either encoding character is 'B', the binary form is used: a 7-byte
                        // qualifier of three prefix bytes and four BitConverter bytes, the layout
                        // that ReadInt decodes.
                        if (theFlag[2] == 'B' || theFlag[3] == 'B') 
                        {
                            const bool binary = true;
                            if (binary) 
                            {
                                m_bwritetoheader = true;
                                Array.Resize(ref theHeader, 3 + 4);
                                theHeader[2] = (byte)'H';
                                Buffer.BlockCopy(BitConverter.GetBytes(aInt), 0, theHeader, 3, 4);
                            }
                        } 
                        else 
                        {
                            const bool ascii = true;
                            if (ascii) 
                            {
                                m_bwritetoheader = true;
                                // The text form uses the current culture: 258 gives "258" and a
                                // 6-byte qualifier.
                                string valueString = aInt.ToString();
                                Array.Resize(ref theHeader, 3 + valueString.Length);
                                theHeader[2] = 72; // H
                                byte[] valueBytes = new byte[valueString.Length];
                                AnsiEncoding.GetBytes(valueString, 0, valueString.Length, valueBytes, 0);
                                Buffer.BlockCopy(valueBytes, 0, theHeader, 3, valueString.Length);
                            }
                        }
                        break;
                    case cstDEC:
                        if (theFlag[2] == 'B' || theFlag[3] == 'B') 
                        {
                            const bool binary = true;
                            if (binary) 
                            {
                                m_bwritetoheader = true;
                                Array.Resize(ref theHeader, 3 + 10);
                                theHeader[2] = (byte)'H';
                                // The ten extended bytes from DoubleToDelphiExtended make a
                                // 13-byte qualifier, which ReadDec converts back with
                                // DelphiExtendedToDouble.
                                Buffer.BlockCopy(DoubleToDelphiExtended(theValue), 0, theHeader, 3, 10);
                            }
                        }
                        else
                        {
                            const bool ascii = true;
                            if (ascii)
                            {
                                m_bwritetoheader = true;
                                // Text decimals use the current culture's format with every digit
                                // kept, and are read back with Convert.ToDouble.
                                string sValue = theValue.ToString("R");
                                int aLength = sValue.Length;
                                Array.Resize(ref theHeader, aLength + 3);
                                theHeader[2] = 72;
                                AnsiEncoding.GetBytes(sValue, 0, sValue.Length, theHeader, 3);
                            }
                        }
                        break;
                }
            } 
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                theStream = null;
                e = false;
                return e;
            }
            if (!WriteFinalize(thePath, ref theStream, theHeader)) 
            {
                e = false;
                return e;
            }
            return e;
        } // Write

        /// <summary>
        /// Stores a string value for cstSTR, cstBOOL or cstFILE; for cstFILE, theString is a file
        /// path and the file's contents are stored. Short unencrypted strings and file contents are
        /// inlined, and booleans are always inlined.
        /// </summary>
        public bool Write(char theType, char[] theFlag, string thePath, string theString) 
        {
            bool e = true;
            TCCHVIOs theStream = null;
            const Int32 FalseLength = 5;
            int valueLength;
            System.IO.FileStream aFileStream;
            Int64 fileSize;
            byte[] fileData;
            Int32 fileLength;
            int headerLength = 0;
            System.Diagnostics.Debug.Assert(theFlag.Length == cstFlagLength, "Flag size should be " + cstFlagLength);
            if (theFlag.Length != cstFlagLength) 
            {
                return e;
            }
            m_cType = theType;
            m_bwritetoheader = false;
            byte[] theHeader2;
            if (!WriteBeginning(theType, theFlag, thePath, out theHeader2)) 
            {
                e = false;
                return e;
            }
            try 
            {
                switch (theType) 
                {
                    case cstSTR:
                        valueLength = theString.Length;
                        if (theFlag[2] == 'B' || theFlag[3] == 'B') 
                        {
                            const bool binary = true;
                            if (binary) 
                            {
                                if (theFlag[4] != 'E' && valueLength <= ToggleMaxLengthInHeader) 
                                {
                                    m_bwritetoheader = true;
                                    // Binary strings keep the CR LF: "abc" gives 3 + 3 + 2 = 8
                                    // bytes, with 'H' at 2, the text at 3 to 5, and CR LF at 6 and
                                    // 7.
                                    headerLength = cstQualifierHeader + (valueLength + DELIMITER.Length);
                                    Array.Resize(ref theHeader2, headerLength);
                                    theHeader2[2] = (byte)'H';
                                    AnsiEncoding.GetBytes(theString, 0, valueLength, theHeader2, 3);
                                    AnsiEncoding.GetBytes(DELIMITER, 0, DELIMITER.Length, theHeader2, 3 + valueLength);
                                }
                                else
                                {
                                    theStream = new TCCHMemoryStream();
                                    // Longer or encrypted binary strings go to a stream as one CR
                                    // LF terminated line, which ReadString reads back with
                                    // ReadLine.
                                    theStream.WriteLine(theString, DELIMITER);
                                }
                            }
                        } 
                        else  // Force Ascii
                        {
                            if (theFlag[4] != 'E' && valueLength <= ToggleMaxLengthInHeader) 
                            {
                                m_bwritetoheader = true;
                                // Text strings are stored without a terminator, and ReadString
                                // takes all bytes from offset 3.
                                headerLength = cstQualifierHeader + theString.Length;
                                Array.Resize(ref theHeader2, headerLength);
                                theHeader2[2] = (byte)'H';
                                AnsiEncoding.GetBytes(theString, 0, theString.Length, theHeader2, 3);
                            } 
                            else 
                            {
                                theStream = new TCCHMemoryStream();
                                theStream.WriteString(theString);
                            }
                        }
                        break;
                    case cstBOOL:
                        // The boolean text form needs "SS"; any other encoding stores a single 0
                        // or 1 byte at offset 3, matching ReadBool's binary check.
                        if (theFlag[2] == 'S' && theFlag[3] == 'S') 
                        {
                            valueLength = FalseLength;
                            if (valueLength <= ToggleMaxLengthInHeader) 
                            {
                                m_bwritetoheader = true;
                                // With an "SS" flag, the boolean text is stored exactly as given,
                                // and ReadBool later accepts only TRUE or FALSE in any letter
                                // case.
                                headerLength = cstQualifierHeader + theString.Length;
                                Array.Resize(ref theHeader2, headerLength);
                                theHeader2[2] = (byte)'H';
                                AnsiEncoding.GetBytes(theString, 0, theString.Length, theHeader2, 3);
                            } 
                            else 
                            {
                                theStream = new TCCHMemoryStream();
                                theStream.WriteString(theString);
                            }
                        } 
                        else 
                        {
                            valueLength = 1;
                            if (valueLength <= ToggleMaxLengthInHeader) 
                            {
                                m_bwritetoheader = true;
                                Array.Resize(ref theHeader2, 4);
                                // Only a case-insensitive "TRUE" stores 1; every other string,
                                // including "yes", stores 0.
                                if (theString.ToUpper() == "TRUE") 
                                {
                                    theHeader2[2] = (byte)'H';
                                    theHeader2[3] = (byte)'\x1';
                                } 
                                else 
                                {
                                    theHeader2[2] = (byte)'H';
                                    theHeader2[3] = (byte)'\x0';
                                }
                            } 
                            else 
                            {
                                theStream = new TCCHMemoryStream();
                                if (theString.ToUpper() == "TRUE") 
                                {
                                    theStream.WriteByte(1);
                                } 
                                else 
                                {
                                    theStream.WriteByte(0);
                                }
                            }
                        }
                        break;
                    case cstFILE:
                        try 
                        {
                            aFileStream = new FileStream(theString, FileMode.Open, FileAccess.Read);
                            fileSize = aFileStream.Length;
                            aFileStream.Position = 0L;
                            fileData = new byte[fileSize + 1];
                            fileLength = aFileStream.Read(fileData, 0, (int)fileSize);
                            aFileStream.Close();
                            aFileStream = null;
                            // Only the fileLength bytes that Read reports are stored, inlined when
                            // there are at most 40 and encryption is not requested.
                            if (theFlag[4] != 'E' && fileLength <= ToggleMaxLengthInHeader) 
                            {
                                m_bwritetoheader = true;
                                Array.Resize(ref theHeader2, 3 + fileLength);
                                theHeader2[2] = (byte)'H';
                                Buffer.BlockCopy(fileData, 0, theHeader2, 3, fileLength);
                            } 
                            else 
                            {
                                theStream = new TCCHMemoryStream();
                                theStream.Write(fileData, fileLength);
                            }
                        } 
                        finally 
                        {
                            fileData = new byte[0];
                        }
                        break;
                }
            } 
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                theStream = null;
                e = false;
                return e;
            }
            if (!WriteFinalize(thePath, ref theStream, theHeader2)) 
            {
                e = false;
                return e;
            }
            return e;
        } // Write

        /// <summary>
        /// Returns true only when the entry exists and can be opened for reading as an
        /// ICompoundStream, and disposes the opened stream at once. An entry that is not an
        /// ICompoundStream fails the cast and yields false unless the exception is rethrown.
        /// </summary>
        public bool CheckIfResourceExist(string resource) 
        {
            bool e;
            TCCHVIOs theDataModuleStream = null;
            ICompoundEntry aICompoundEntry = null;
            e = true;
            try 
            {
                aICompoundEntry = m_theCompound.EntriesOneShot[resource];
                if (aICompoundEntry != null) 
                {
                    theDataModuleStream = ((ICompoundStream)aICompoundEntry).Open(TFileMode.fmOpenRead);
                    if (theDataModuleStream != null) 
                    {
                        TCCHVIOsExtensions.Dispose(theDataModuleStream);
                        theDataModuleStream = null;
                    } 
                    else 
                    {
                        e = false;
                    }
                } 
                else 
                {
                    e = false;
                }
            } 
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                e = false;
            }
            if (theDataModuleStream != null) TCCHVIOsExtensions.Dispose(theDataModuleStream);
            return e;
        } // CheckIfResourceExist

        /// <summary>
        /// Does a lookup only, without opening anything: true when EntriesOneShot yields a non-null
        /// entry for the path.
        /// </summary>
        public bool PathInCompoundValid(string thePath) 
        {
            bool e = true;
            try 
            {
                var anICompoundEntry = m_theCompound.EntriesOneShot[thePath];
                if (anICompoundEntry == null) 
                {
                        e = false;
                }
            } 
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                e = false;
            }
            return e;
        } // PathInCompoundValid

        /// <summary>
        /// Returns true when the compound is not locked for writing; a failure reading
        /// LockedInWrite gives false.
        /// </summary>
        public bool CanAccessCompoundFile() 
        {
            bool e = false;
            try 
            {
                e = (!m_theCompound.LockedInWrite);
            } 
            catch (Exception ex) 
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                e = false;
            }
            return e;
        } //CanAccessCompoundFile 

    } // TActionOnCompound
} // namespace
