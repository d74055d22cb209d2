/*
 * Maps a template kind to the fixed storage identifier string used for it; client-filter and
 * print-format kinds each get a constant.
 */
namespace GalnoRix
{
    public class TCCHStorageUtils
    {
        public static string GetStorageIdentifierByIndex(TCCHTemplateKind aTemplateKind)
        {
            // Stays empty for any other kind, so callers get an empty string rather than an
            // exception.
            string Result = "";
            if (aTemplateKind == TCCHTemplateKind.tkClientFilter)
            {
                Result = GetCMFilterIdentifier();
            }
            else if (aTemplateKind == TCCHTemplateKind.tkPrintFormat)
            {
                Result = GetPrintFormatIdentifier();
            }

            return Result;
        }

        public static string GetCMFilterIdentifier()
        {
            const string HResult = "CMFilter";
            return HResult;
        }

        public static string GetPrintFormatIdentifier()
        {
            const string HResult = "PrintFormat";
            return HResult;
        }
    }

}
