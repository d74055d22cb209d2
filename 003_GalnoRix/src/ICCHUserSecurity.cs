/*
 * Declares user security that is set up from a file path, loaded by Load, and has path accessors.
 */
using GalnoRix;
using ShineOn.Rtl;
using System.Windows.Forms;

namespace GalnoRix
{
    public interface ICCHUserSecurity
    {
        void Initialize(string aFilePath);
        void Load();
        void SetPath(string aPath);
        string getPath();
     }
}
