/*
 * Holds shared constants and helpers for compound files: the ANSI signature and version byte
 * arrays, the entry-name rule that forbids the backslash separator, and a factory for scratch
 * storage. GetTemporaryVIOs picks an in-memory TCCHMemoryStream for known sizes under 2 MiB and
 * otherwise falls back to a TCCHTempFileVIOs on a fresh temp file. The static constructor fills
 * the array fields that ValidCompoundEntryName relies on, and C# runs it before any static member
 * other than the constants is used.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using ShineOn.Rtl;

namespace GalnoRix 
{
	public class Compound 
    {
        public static byte[] DefaultCompoundSignature;
        public static byte[] DefaultCompoundVersion;

        public const char DefaultStorageSeparator = '\\';
        public static char[] StorageSeparatorCharSet;
        public const string DefaultCompoundSignatureString = "MELRILIX's Compound, ";
        public const string DefaultCompoundVersionString = "v 2.00  ";
        public static bool ValidCompoundEntryName(string aName) 
        {
            bool e = false;
            // Names must be 1 to 254 characters long and contain no character from
            // StorageSeparatorCharSet, so both "a\b" and "" fail.
            if (aName.Length > 0 && aName.Length < 255) 
            {
                for (int i = 0; i < aName.Length; i++) 
                {
                    if (new ArrayList(StorageSeparatorCharSet).Contains(aName[i])) 
                    {
                        return e;
                    }
                }
                e = true;
            }
            return e;
        } // ValidCompoundEntryName 

        // CompoundEntryNameMustBeValid 
        // does nothing when valid, throws an exception when invalid
        public static void CompoundEntryNameMustBeValid(string aName) 
        {
            if (ValidCompoundEntryName(aName)) 
            {
                return;
            } 
            else 
            {
                throw new ECompoundError("Invalid Compound Entry Name: \"" + aName + "\"");
            }
        } // CompoundEntryNameMustBeValid

        public static string GetTemporaryPath() 
        {
            string e;
            e = System.IO.Path.GetTempPath();
            int Length = e.Length;
            // Paths longer than three characters lose their last character, normally the separator
            // that GetTempPath appends: C:\Temp\ becomes C:\Temp, while C:\ stays as it is.
            if (Length > 3) 
            {
                Length--;
            }
            Delphi.SetLength(ref e, Length);
            return e;
        } // GetTemporaryPath 

        public static string GetTemporaryFileName(string FileName) 
        {
            string e = string.Empty;
      
            // Path.GetTempFileName creates a zero-byte file on disk and returns its full path.
            e = System.IO.Path.GetTempFileName(); 
            if (e == "") 
            {
                throw new Exception("Error creating Tmp file");
            }
            return e;
        } // GetTemporaryFileName 

        public static TCCHVIOs GetTemporaryVIOs(long aKnowSize) 
        {
            TCCHVIOs e = null;
            // Known sizes from 0 up to just under 2 MiB stay in memory: 4000 constructs
            // TCCHMemoryStream(1001), then sets Capacity to 4000. A size of -1, a larger size, or
            // a failed Capacity set falls through to a temp file.
            if (aKnowSize >= 0L && aKnowSize < 1024 * 1024 * 2) 
            {
                e = new TCCHMemoryStream(((int)aKnowSize / 4) + 1);
                try 
                {
                    ((TCCHMemoryStream)e).Capacity = aKnowSize;
                } 
                catch (Exception ex) 
                {
                    e = null;
                    if (MELRILIXException.MELRILIXShouldReRaise(ex)) throw;
                }
            }
            if (e == null) 
            {
                e = new TCCHTempFileVIOs(GetTemporaryFileName(GetTemporaryPath()), TFileMode.fmCreate, true);
            }
            return e;
        } // GetTemporaryVIOs


        public static TCCHVIOs GetTemporaryVIOs() 
        {
            return GetTemporaryVIOs(-1L);
        } // GetTemporaryVIOs 

        static Compound() 
        {
            StorageSeparatorCharSet = new char[] { DefaultStorageSeparator };
            DefaultCompoundSignature = AnsiEncoding.GetBytes(DefaultCompoundSignatureString);
            DefaultCompoundVersion = AnsiEncoding.GetBytes(DefaultCompoundVersionString);
        }



	} // class

    public struct TListOfBlock 
    {
        public ushort Count;
        public TCCHSegmentRec[] Blocks;

        public TListOfBlock(ushort acount) 
        {
            Count = acount;
            Blocks = new TCCHSegmentRec[Count];
        }
    }
} // namespace
