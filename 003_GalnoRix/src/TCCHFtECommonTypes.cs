using System;
using System.Runtime.InteropServices;

namespace GalnoRix
{
    /// <summary>
    /// COM HRESULT values, held as long so the 0x8000xxxx codes stay positive and do not overflow
    /// int.
    /// </summary>
    public static class SystemConstants
    {
        public const long S_OK = 0;
        public const long S_FALSE = 1;
        public const long E_NOINTERFACE = 0x80004002;
        public const long E_UNEXPECTED = 0x8000FFFF;
        public const long E_NOTIMPL = 0x80004001;
        /// <summary>
        /// Same value as E_NOINTERFACE.
        /// </summary>
        public const long ENointerface = 0x80004002;
    }

    public enum TCCHBaseEncrypting : int
    {
        Base16 = 0,
        Base36 = 1,
        Base64 = 2
    }

    public enum TCCHButtonControlStyle : int
    {
        bcsButton,
        bcsChecked
    }

    /// <summary>
    /// The sign gives the order: negative means version 1 is older or invalid, positive means
    /// version 2 is. A magnitude of 2 marks a major difference and 3 an invalid version.
    /// </summary>
    public enum TCCHCompareVersions : int
    {
        cvInvalidVer1 = -3,
        cvOlderMajorVer1 = -2,
        cvOlderVer1 = -1,
        cvIdentical = 0,
        cvOlderVer2 = 1,
        cvOlderMajorVer2 = 2,
        cvInvalidVer2 = 3
    }

    public enum TCCHContextLevel : int
    {
        clField,
        clForm,
        clInfobase
    }

    public struct TCCHCCHHelpContextItem
    {
        public TCCHRelativeLanguage RelativeLanguage;
        public TCCHContextLevel ContextLevel;
    }
    /// <summary>
    /// Says whether a help infobase ships inside a collection or stands alone, matching the two
    /// names in TCCHCCHHelpTopic.
    /// </summary>
    public enum TCCHCCHHelpInfobasePackaging : int
    {
        ipInCollection, ipStandAlone
    }
    public struct TCCHCCHHelpTopic
    {
        public String Infobase;         // Named "DLL" for retro-compatibility
        public String InfobaseStandAlone;
        public String Jump;             // Already indexed informations (.toc file).
    }

    /// <summary>
    /// Four-part version number, each part limited to 0 through 65535.
    /// </summary>
    public struct TCCHDLLVersionInfo
    {
        public UInt16 Major;
        public UInt16 Minor;
        public UInt16 Patch;
        public UInt16 Build;
    }

    /// <summary>
    /// Ordered from most to least access.
    /// </summary>
    public enum TCCHFileEditionRights
    {
        feFullControl,
        feModifyOnly,
        feReadOnly,
        feNone
    }

    public delegate void TCCHSaveEvent(TCCHVIOs aStreamToSaveInto);

    /// <summary>
    /// Flags can be combined, for example ceNoCalc | ceShouldCalcsContinue gives 3.
    /// </summary>
    [Flags]
    public enum TCCHCalcEventOptions
    {
        ceNone = 0,
        ceNoCalc = 1,
        ceShouldCalcsContinue = 2
    }

    public enum TCCHCellReviewMark : int
    {
        rmFirst = 0,
        rmSecond,
        rmError,
        rmEstimated,
        rmSourceEstimated,
        rmOther
    }

    /// <summary>
    /// Shorter version of TCCHCellReviewMark; the first three values line up, but txrmOther is 3
    /// where rmOther is 5.
    /// </summary>
    public enum TCCHTXCellReviewMark : int
    {
        txrmFirst = 0,
        txrmSecond,
        txrmError,
        txrmOther
    }

    public enum TCCHFontScheme
    {
        fsNone,
        fsPlainText,
        fsTitle
    }

    public enum TCCHFormUsage : int
    {
        fuScreen = 0,
        fuPrint = 1
    }

    public enum TCCHHorzAlignment
    {
        ahLeft = 0,
        ahCenter,
        ahRight
    }

    public enum TCCHVertAlignment
    {
        avTop = 0,
        avCenter,
        avBottom
    }

    /// <summary>
    /// Graphic element ids follow declaration order from 0; only append new ids, because inserting
    /// one shifts every later value.
    /// </summary>
    public enum TCCHGraphic_ID
    {
        ID_Group,
        ID_ShortTextOut,
        ID_Line,
        ID_Rectangle,
        ID_FillRect,
        ID_Bitmap,
        ID_Ellipse,
        ID_Polygon,
        ID_RoundRect,
        ID_DrawText,
        ID_TextFld,
        ID_ComboFld,
        ID_CalendFld,
        ID_CheckFld,
        ID_RadioFld,
        ID_MemoFld,
        ID_TextOut,
        ID_PageBreak,
        ID_HorzBrowse,
        ID_HorzRepeat,
        ID_TextAlign,
        ID_MoveTo,
        ID_MoveY,
        ID_MoveRight,
        ID_BrowseToolBar,
        ID_DescFld,
        ID_LinkCombo,
        ID_BarCode,
        ID_GifiNotesFld,
        ID_ButtonCtl,
        ID_AdvancedCombo,
        ID_CustomFooter,
        ID_2DBarCode
    }

    public enum TCCHMSIPropertyType : int
    {
        ptString = 0,
        ptPath,
        ptRefKey,
        ptRefKeyPath
    }

    public enum TCCHPermissionRights
    {
        prAllow,
        prDisallow
    }

    public enum TCCHPrintTaxReturnButton
    {
        ptrbNone = 0,
        ptrbXpress,
        ptrbScan,
        ptrbDiagnostic,
        ptrbFormManager
    }
    /// <summary>
    /// Has one member, which is value 0.
    /// </summary>
    public enum TCCHRefreshOption
    {
        withInvalidate,
    }
    public enum TCCHRelativeLanguage
    {
        rlCurrentLanguage,
        rlOtherLanguage
    }

    /// <summary>
    /// Starts at 1, unlike TCCHCellReviewMark, which starts at 0.
    /// </summary>
    public enum TCCHReviewModeMark : int
    {
        rvRevModeFirst = 1,
        rvRevModeSecond,
        rvRevModeError,
        rvRevModeEstimate,
        rvRevModeOther
    }

    public enum TCCHServiceKind : int
    {
        feOptionsAndSettings = 0,
        srMELRILIXPrintingServices,
        srEFILE,
        srPrinting,
        srSEND
    }

    public enum TCCHSleepMode : int
    {
        smInactive = 0,
        smActive,
        smOSDependent
    }

    public delegate bool TCCHWantToRestoreEvent(String LastUserName);

    /// <summary>
    /// vioAllCapabilities is 15, every capability bit set.
    /// </summary>
    [Flags]
    public enum TCCHVIOsCapabilities
    {
        vioCanRead = 1,
        vioCanWrite = 2,
        vioCanSeek = 4,
        vioCanResize = 8,
        vioShrinkOnly = 16,
        vioAllCapabilities = (vioCanResize | vioCanSeek | vioCanRead | vioCanWrite)
    }

    /// <summary>
    /// zmUndefined is 0 and zmPageWidth is 1; the fixed percentages run from 2 (zm050) to 8
    /// (zm200).
    /// </summary>
    public enum TCCHZoomPercent : int
    {
        zmUndefined = 0,
        zmPageWidth,
        zm050,
        zm075,
        zm100,
        zm125,
        zm150,
        zm175,
        zm200
    }


    /// <summary>
    /// Listed as ordinals, not bit values; any set built from them depends on this order.
    /// </summary>
    public enum TCompoundEntryStates : int
    {
        cesOwnsEntryData,
        cesChanged,
        cesChildChanged,
        cesSaving,
        cesLoading,
        cesLoaded,
        cesFrozen,
        cesReadOnly,
        cesStoreStoragesCreateDate,
        cesStoreStoragesModDate,
        cesCompressStorages,
        cesStoreStreamsCreateDate,
        cesStoreStreamsModDate,
        cesCompressStreams,
        cesLoadedOnlyOne,
        cesEncryptedStreams
    }

    public delegate void TCompoundSavedNotification(UInt32 aPosition);

    /// <summary>
    /// The low byte holds the system attributes and the high byte holds the eight user attributes.
    /// For example, ceaUserAttrib1 is 256, which is 1 shifted left 8 places, and that is bit 0 of
    /// the byte from GetUserAttributes.
    /// </summary>
    [Flags]
    public enum TEntryAttributes
    {
        ceaIsCompressed = 1,
        ceaHaveCreationDate = 2,
        ceaHaveModificationDate = 4,
        ceaHaveHeader = 8,
        ceaHaveCache = 16,
        ceaHaveQualifier = 32,
        ceaHaveInternalInfo = 64,
        ceaIsEncrypted = 128,
        ceaUserAttrib1 = 256,
        ceaUserAttrib2 = 512,
        ceaUserAttrib3 = 1024,
        ceaUserAttrib4 = 2048,
        ceaUserAttrib5 = 4096,
        ceaUserAttrib6 = 8192,
        ceaUserAttrib7 = 16384,
        ceaUserAttrib8 = 32768
    }

    /// <summary>
    /// Value copy of one entry's metadata; which optional fields apply is given by the ceaHave
    /// flags in Attributes.
    /// </summary>
    public struct TEntryExplodedData
    {
        public String Name;
        public TEntryAttributes Attributes;
        public String Header;
        public String Cache;
        public byte[] Qualifier;
        public String InternalInfo;
        public DateTime CreationDate;
        public DateTime ModificationDate;
        public int AllocatedVIOSize;
    }

    public struct TImportExportNumberFormat
    {
        public String Separator;
        public String DecimalSeparator;
        public String ThousandSeparator;
        public int NegFormat;
        public TFileTypes FileType;
    }


    /// <summary>
    /// The low two bits are the access mode and the next two are the sharing mode. fmCreate is
    /// 0xFFFF, so it overlaps every other bit; test it by equality, not with HasFlag.
    /// </summary>
    [Flags]
    public enum TFileMode
    {
        fmOpenRead = 0x0001,
        fmOpenWrite = 0x0002,
        fmOpenReadWrite = 0x0003,
        fmShareDenyWrite = 0x0004,
        fmShareDenyRead = 0x0008,
        /// <summary>
        /// fmShareCompat and fmShareExclusive share the value 0x000C.
        /// </summary>
        fmShareCompat = 0x000C,
        fmShareExclusive = 0x000C,
        /// <summary>
        /// This is 0, so a HasFlag test for it is always true.
        /// </summary>
        fmShareDenyNone = 0x0000,
        fmCreate = 0xFFFF
    }

    public enum TCCHEncryptionError : int
    {
        eeSuccess = 0,
        eeUnresolvedKey,
        eeFailed
    }

    public enum TCCHTemplateKind : int
    {
        tkPrintFormat,
        tkClientFilter,
        tkClientLetter,
        tkPreparerProfile,
        tkRatesTable
    }

    public enum TCompressionLevel
    {
        clNone = 0,
        clFastest,
        clMax
    }

    /// <summary>
    /// Packed to 1 byte so its layout is exactly two 32-bit values, 8 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TCCHSegmentRec
    {
        public UInt32 Start;
        public UInt32 Stop;
    }
    public enum TSeekOrigin
    {
        soBeginning = 0, soCurrent = 1, soEnd = 2
    }
    /// <summary>
    /// Values are stored as a 32-bit field in TPersistentData; only the low seven bits have a
    /// defined use.
    /// </summary>
    [Flags]
    public enum TCompoundFlags : uint
    {
        cfStoreStoragesCreationDate = 0x000001,
        cfStoreStoragesModificationDate = 0x000002,
        cfCompressStorages = 0x000004,
        cfStoreStreamsCreationDate = 0x000008,
        cfStoreStreamsModificationDate = 0x000010,
        cfCompressStreams = 0x000020,
        cfEncryptedStreams = 0x000040,
        cfUnusedCompoundFlag07 = 0x000080,
        cfUnusedCompoundFlag08 = 0x000100,
        cfUnusedCompoundFlag09 = 0x000200,
        cfUnusedCompoundFlag10 = 0x000400,
        cfUnusedCompoundFlag11 = 0x000800,
        cfUnusedCompoundFlag12 = 0x001000,
        cfUnusedCompoundFlag13 = 0x002000,
        cfUnusedCompoundFlag14 = 0x004000,
        cfUnusedCompoundFlag15 = 0x008000,
        cfUnusedCompoundFlag16 = 0x010000,
        cfUnusedCompoundFlag17 = 0x020000,
        cfUnusedCompoundFlag18 = 0x040000,
        cfUnusedCompoundFlag19 = 0x080000,
        cfUnusedCompoundFlag20 = 0x100000,
        cfUnusedCompoundFlag21 = 0x200000,
        cfUnusedCompoundFlag22 = 0x400000,
        cfUnusedCompoundFlag23 = 0x800000,
        cfUnusedCompoundFlag24 = 0x1000000,
        cfUnusedCompoundFlag25 = 0x2000000,
        cfUnusedCompoundFlag26 = 0x4000000,
        cfUnusedCompoundFlag27 = 0x8000000,
        cfUnusedCompoundFlag28 = 0x10000000,
        cfUnusedCompoundFlag29 = 0x20000000,
        cfUnusedCompoundFlag30 = 0x40000000,
        cfUnusedCompoundFlag31 = 0x80000000
    }
    public enum TCCHSyncFileShareMode : int
    {
        sfsmExclusive,
        sfsmConcurrentRead
    }

    public enum TCCHSyncFileOpenMode : int
    {
        sfomRead,
        sfomReadWrite,
        sfomWrite,
        sfomCreate
    }

    public enum TCCHUpdatingMenuLevel
    {
        umFieldModify,
        umFieldMove,
        umFormChange,
        umFormEngine
    }

    /// <summary>
    /// The ordinals follow release order, each 64-bit version right after its 32-bit one, so
    /// comparing ordinals only holds while that order is kept.
    /// </summary>
    public enum TWindowsVersion
    {
        wsUnknown = 0,	// case windows OrgdX86 : with win_nt2K or win_2003 type ???
        wsDeprecated,	// windows 95, 98, 98ME, windows OrgdX86 with win_nt2K or win_2003 type ???
        wsWinNT,		// windows NT
        wsWin2K,		// windows 2000
        wsWinXP,		// windows XP 32bit
        wsWinXP_64Bit,	// windows XP 64bit
        wsServer2003,
        wsServer2003_64Bit,
        wsServer2003R2,
        wsServer2003R2_64Bit,
        wsVista,
        wsVista_64Bit,
        wsServer2008,
        wsServer2008_64Bit,
        wsWindows7,
        wsWindows7_64Bit,
        wsServer2008R2,
        wsServer2008R2_64Bit,
        wsWindows8,
        wsWindows8_64Bit,
        wsWindows8_1,
        wsWindows8_1_64Bit,
        wsServer2012,
        wsServer2012_64Bit,
        wsServer2012R2,
        wsServer2012R2_64Bit,
        wsHigher

    }

    public enum TFileTypes
    {
        ftCSV = 0,
        ftXLS = 1,
        ftXML = 2,
        ftCur = 3,
        ftDGI = 4
    }


    /// <summary>
    /// Values are taken by position, with placeholder members keeping later ordinals fixed. Do not
    /// remove or reorder members, including the dummy entries.
    /// </summary>
    public enum ShellEnumeration
    {
        eSH_DESKTOP,//<  ShellFolder IDL: ::{00021400-0000-0000-C000-000000000046}
        eSH_INTERNET,//<  ShellFolder IDL: ::{871C5380-42A0-101A-B56A-08002B2F84D0}, pseudo-alias for Internet Explorer shortcut
        eSH_PROGRAMS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_FONTS:::{1E87508D-89C2-42F0-8A7E-645A0F50CA58}>
        eSH_CONTROLS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{21EC2020-3AEA-1069-A2DD-08002B30309D}>, New to Win2K or higher only -- useless to go lower because this code ID / string is invalid on them
        eSH_PRINTERS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{2227A280-3AEA-1069-A2DE-08002B30309D}>
        eSH_PERSONAL,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_PERSONAL:::{A5E46E3A-8849-11D1-9D8C-00C04FC99D61}>   the id for Administrator; remaining overloaded on eSH_MYDOCUMENTS
        eSH_FAVORITES,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_FAVORITES:::{AB5FB87B-7CE2-4F83-915D-550846C9537B}>
        eSH_STARTUP,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - Time for the User:::{D6277990-4C6A-11CF-8D87-00AA0060F5BF}>
        eSH_RECENT,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_RECENT:::{AD5F8EE6-B9AB-49E8-A1E6-701651F37CC6}>
        eSH_SENDTO,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_SENDTO:::{BBF98A6D-5E6F-4D8F-A355-5829D9A13F25}>
        eSH_BITBUCKET,//<  ShellFolder IDL: <eSH_DESKTOP:::{645FF040-5081-101B-9F08-00001C5694B1} - Recycle_Bin:::{645FF040-5081-101B-9F08-00001C5694B1}>
        eSH_STARTMENU,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_STARTMENU:::{A6B6FA5F-AF3D-43F9-A355-5829D9A13F25}>
        eSH_dummyc,//<  I don't know why they skipped up to 12.
        eSH_MYMUSIC,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_MYMUSIC:::{1CF1260C-4DD0-4EBB-811F-33C572699FDE}>
        eSH_MYVIDEOS,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_MYVIDEO:::{48E7CAAB-B918-4E58-A94D-505461BB3917}>
        eSH_dummyf,//<  I don't know why they skipped up to 15.
        eSH_DESKTOPDIRECTORY,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_DESKTOP:::{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}>
        eSH_DRIVES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - OldName:::{34E65310-DB73-11CF-A89A-00AA005EF4FB}>
        eSH_NETWORK,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - OldName:::{20D04FE0-3AEA-1069-A2D8-08002B30305B}-00=0=20D04FE0-3AEA-1069-A2D8-08002B30309D:::{21EC2020-3AEA-1069-A2DD-08002B303080}>
        eSH_NETHOOD,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_NETHOOD:::{26B80400-1F02-492E-A20A-84C27D127FB1}>
        eSH_FONTS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_FONTS:::{BD84B380-8CA2-1069-AB1D-08000948F534}>
        eSH_TEMPLATES,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_TEMPLATES:::{A5E46D53-8849-11D1-9D8C-00C04FC99D61}>
        eSH_COMMON_STARTMENU,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_STARTMENU:::{AD157060-49C1-11D0-A3DF-00A0C9034945}>
        eSH_COMMON_PROGRAMS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_PROGRAMS:::{11721790-49C1-11D0-A3DF-00A0C9034945}>
        eSH_COMMON_STARTUP,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - MyComputer:::{AD157060-49C1-11D0-A3DF-00A0C9034945}>
        eSH_COMMON_DESKTOPDIRECTORY,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_DESKTOPDIRECTORY:::{15C51370-49C1-11D0-A3DF-00A0C9034945}>
        eSH_APPDATA,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_APPDATA:::{3EB685DB-65F9-4CF6-A03A-E3EF65729F3D}>
        eSH_PRINTHOOD,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_PRINTHOOD:::{6FD{274A957-8463-11D1-9D8C-00C04FC99D61}>
        eSH_LOCAL_APPDATA,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_LOCAL_APPDATA:::{5410B3DE-43D9-4B31-ABE4-A444A0B6E590}>
        eSH_ALTSTARTUP,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_ALTSTARTUP:::{24ADE8A6-21C9-4277-AF68-7B82109C3043}>
        eSH_COMMON_ALTSTARTUP,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_ALTSTARTUP:::{03A3D406-5FE6-42F9-B193-75B7641706BC}>
        eSH_COMMON_FAVORITES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - , {752E872C-4598-4B74-B7C7-918ADB50080E}>
        eSH_INTERNET_CACHE,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_INTERNET_CACHE:::{C995F363-5BBE-47A8-8363-B933EDF33B2A}>
        eSH_COOKIES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COOKIES:::{8590946D-4FD0-486E-9A6C-1320444C36D8}>
        eSH_HISTORY,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_HISTORY:::{B9FC2878-C433-4F94-9408-CA557B98F470}>
        eSH_COMMON_APPDATA,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_APPDATA:::{BAA51093-1A44-44B7-9700-4FC31B947BC9}>
        eSH_WINDOWS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_WINDOWS:::{5F176F8E-B6FF-4C0E-B9C7-E8C92A4F6D5F}>
        eSH_SYSTEM,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_SYSTEM:::{36B873BE-986F-4F14-AD20-BFBD27A10E37}>
        eSH_PROGRAM_FILES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - ProgramFiles' for a 32bit process running under C:\Program Files\, or C:\Program Files (x86)\ if running on 64bit system:::{85024064-47CF-4159-BA88-7CD7FF69D958}>
        eSH_MYPICTURES,//<  ShellFolder IDL: <eSH_DESKTOP:::{59031A47-3F72-44A7-89C5-5595FE6B30EE} - user's Files:::{450D8FBA-AD25-11D0-98A8-0800361B1103} - CSIDL_MYPICTURES:::{3E720B40-63F5-433B-B40B-F374A5899DDE}>
        eSH_PROFILE,//<  ShellFolder IDL: <eSH_DESKTOP:::{264B4092-4792-47A1-920D-135F068150B6} - user's Files:::{53F28C56-3B1D-45EF-BC97-0188CB5775C9}.{8790FE9F-D92E-4FA9-A36A-1E9CE97ACCB2} - CSIDL_PROFILE:::{5B4E87E5-EEA4-4B2E-8162-E40AAD5DA7DC}>
        eSH_SYSTEMx86,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_SYSTEMx86:::{D65231B0-B2F1-4857-A4CE-A8E7C6EA7D27}>
        eSH_PROGRAM_FILESx86,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_PROGRAM_FILESx86 - 'ProgramFiles' for a 32bit process running under C:\Program Files (x86)\, or C:\Program Files\ if running on 64bit system:::{7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E}>
        eSH_PROGRAM_FILES_COMMON,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_PROGRAM_FILES_COMMON - 'Common Files' located with 'ProgramFiles', same as eSH_PROGRAM_FILESx86 on 64bit environnement: Common Files are put in Program Files(x86) folter on native 64bit DLLs:::{F7F1ED05-9F6D-47A2-AAAE-29D317C6F066}>
        eSH_PROGRAM_FILES_COMMONX86,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_PROGRAM_FILES_COMMONX86 - 'Common Files' located with 'ProgramFilesx86', same as eSH_PROGRAM_FILES on 32bit environnement: Common Files are put in Program Files folder on 32bit DLLs:::{DE974D24-D9C6-4D3E-BF91-F4455120B917}>
        eSH_COMMON_TEMPLATES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_TEMPLATES:::{B94237E7-57AC-4347-9151-B08C6C32D1F7}>
        eSH_COMMON_DOCUMENTS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_DOCUMENTS:::{ED8BAD0D-211F-11CE-9222-00AA00C00E6D}>
        eSH_COMMON_ADMINTOOLS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_ADMINTOOLS:::{0ACE80D8-AE47-47AC-A960-D545C630DA8E}>
        eSH_ADMINTOOLS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_ADMINTOOLS:::{D32DA07C-98B6-40D2-BB38-7F9E48F7CA2F}>
        eSH_CONNECTIONS,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - , {992CFFA0-F557-101A-88EC-00DD010CCC48}>
        /// <summary>
        /// Positional placeholders that keep the values after them fixed.
        /// </summary>
        eSH_dummy_32,//<  placeholder so we'll be compatible with currently maintained embedded helps with the brand new DLL
        eSH_dummy_33,//<  placeholder so we'll be compatible with currently maintained embedded helps with the brand new DLL
        eSH_dummy_34,//<  placeholder so we'll be compatible with currently maintained embedded helps with the brand new DLL
        eSH_COMMON_MUSIC,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_MUSIC:::{19521233-A52C-4C7A-AC7F-7684DA69CC42}>
        eSH_COMMON_PICTURES,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_PICTURES:::{BD276C93-09AB-44E9-BBBA-4AB33185D38C}>
        eSH_COMMON_VIDEO,//<  ShellFolder IDL: <eSH_DESKTOP:::{20D04FE0-3AEA-1069-A2D8-08002B30309D} - MyComputer:::{7BE4C860-D7BA-11CF-ADBE-00AA0051E510} - CSIDL_COMMON_VIDEO:::{F829A187-24C6-4869-A5EA-D8349B1CBE7D}>
        eSH_TEMPORARY_PATH,//< Not a shell folder, but a location retreived via GetTempPathW api call
    }

    public delegate void TOnOptionsRequested(ICCHConfiguration Config);
    public delegate void TOnServerPathRequested(ref String path);
    public delegate void TOnServerPropertiesRequested();
    public delegate void TOnSetShowEndDialog(Boolean value);
}
