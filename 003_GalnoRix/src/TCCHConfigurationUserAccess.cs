using GalnoRix.Classes;
using ShineOn.Rtl;

namespace GalnoRix
{
	/// <summary>
	/// Switches a configuration to user level until Dispose.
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
		/// Restores the level the configuration had before; the finalizer does it when Dispose was
		/// not called.
		/// </summary>
		public void Dispose()
		{
			FConfiguration.SetLevelType(FOldLevel);
			System.GC.SuppressFinalize(this);
		}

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
