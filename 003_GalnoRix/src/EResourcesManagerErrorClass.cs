/*
 * Error object that passes its number, description and extra information unchanged to EErrorClass,
 * taking the extra information either as TStrings or as a string.
 */
namespace GalnoRix
{
	using ShineOn.Rtl;

	public class EResourcesManagerErrorClass : EErrorClass
	{				
		public EResourcesManagerErrorClass(int errorNumber, string errorDescription, TStrings errorInfo) : base(errorNumber, errorDescription, errorInfo)
		{
		}

        public EResourcesManagerErrorClass(int errorNumber, string errorDescription, string errorInfo)
            : base(errorNumber, errorDescription, errorInfo)
        {
        }
    }
}
