/*
 * Exception thrown by Compound.CompoundEntryNameMustBeValid, adding nothing to ECCHVIOsError.
 */
namespace GalnoRix
{
	public class ECompoundError : ECCHVIOsError
	{
		public ECompoundError() : base() {}
		public ECompoundError(string message) : base(message) {}
	} // ECompoundError
}
