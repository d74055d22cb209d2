using GalnoRix.Classes;
using ShineOn.Rtl;

namespace GalnoRix
{
	/// <summary>
	/// Switches a configuration to user level for this object's lifetime.
	/// </summary>
	public class TCCHConfigurationUserAccess : ICCHConfigurationUserAccess
	{
		private ICCHSecurConfiguration FConfiguration = null;
		private enumLevelType FOldLevel;

		public ICCHConfiguration Config
		{
			get
			{
				return getConfig();
			}
		}

		public TCCHConfigurationUserAccess(ICCHConfiguration aConfiguration)
		{
			FConfiguration = (ICCHSecurConfiguration)aConfiguration;
			FOldLevel = FConfiguration.GetLevelType();
			FConfiguration.SetLevelType(enumLevelType.ltUserConfiguration);
		}

		/// <summary>
		/// The level is restored only when the finalizer runs, which happens at an unpredictable
		/// time after the object is dropped.
		/// </summary>
		~TCCHConfigurationUserAccess()
		{
			FConfiguration.SetLevelType(FOldLevel);
		}

		public ICCHConfiguration getConfig()
		{
			ICCHConfiguration getConfig_result = FConfiguration;
			return getConfig_result;
		}
	}
}
