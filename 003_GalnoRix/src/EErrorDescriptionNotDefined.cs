/*
 * Exception thrown by GetErrorDescription when a code has no message.
 */
using System;

namespace GalnoRix
{
	public class EErrorDescriptionNotDefined : Exception
	{
		public EErrorDescriptionNotDefined()
		{
		}
	}
}
