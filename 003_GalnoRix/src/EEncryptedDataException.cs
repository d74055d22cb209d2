/*
 * Defines an exception subclass that passes a message id and text unchanged to TCCHException.
 */
namespace GalnoRix {
    public class EEncryptedDataException : TCCHException {
        public EEncryptedDataException( string Msgid, string msg ) : base( Msgid, msg ) { }
    }
} // namespace GalnoRix
