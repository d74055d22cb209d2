using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;

namespace GalnoRix
{
  /// <summary>
  /// Operating-system and privilege helpers; every version query goes through WMI or Environment
  /// and may throw for unsupported systems.
  /// </summary>
  public class SDKUtils
  {
    /// <summary>
    /// Basic ring 2 (user) check to indicate server OS (turn off popups/debugging etc.)
    /// Workstation/desktop OS are meant to be interactive in nature, so can enable full
    /// UI.
    /// </summary>
    private static bool IsWorkstationVersion()
    {
      bool result = false;

      using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
      {
        foreach (ManagementObject info in searcher.Get())
        {
          uint ProductType = (uint)info.GetPropertyValue("ProductType"); // Gets the ProductType from the OperatingSystem.

          // A match stops the scan; any non-matching instance leaves the result false, and no
          // instance at all also means false.
          result = (ProductType == 1);
          if (result)
          {
            break;
          }
        }
      }

      return result;
    }

    private static string GetOSOtherTypeDescription()
    {
      string result = "";

      using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
      {
        foreach (ManagementObject info in searcher.Get())
        {
          // Only the first instance is read; a null property value comes back as null, so the
          // later comparison with "R2" is then false.
          result = (string)info.GetPropertyValue("OtherTypeDescription");
          break;
        }
      }

      return result;
    }

    public static TWindowsVersion GetWindowsVersion()
    {

      // Stays wsUnknown when no case below assigns a value.
      TWindowsVersion result = TWindowsVersion.wsUnknown;

     OperatingSystem vOS = System.Environment.OSVersion;

      if (vOS.Platform == System.PlatformID.Win32NT)  // 32 or 64 bit platform. That is, not 9x or ME or 3.x or CE.
      {
        // Note that up until Vista, the default manifest hasn't allowed this function to work - it returns the OS release it
        // was first tested against, which means Win7 is correctly detected, but all later versions are assumed to be Win7.
        switch (vOS.Version.Major)
        {
          // Major 3 and 4 map to wsWinNT, which is neither unknown nor deprecated, so they pass
          // the check at the end.
          case 3:   // No support for 3.x versions
          case 4:   // No support for 4.x versions
            {
              result = TWindowsVersion.wsWinNT;  // 4.x or below
              break;
            }

          case 5: // 2K or WinXP or Windows 2003 Server
            {
              switch (vOS.Version.Minor)
              {
                case 0: // Win2K
                  {
                    result = TWindowsVersion.wsWin2K;
                    break;
                  }
                case 1: // XP
                  {
                    result = TWindowsVersion.wsWinXP;
                    break;
                  }
                case 2: // Server 2003
                  {
                    // Server or desktop
                    if (IsWorkstationVersion())
                    {
                      // A 32-bit workstation on 5.2 keeps wsUnknown and therefore throws below.
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsWinXP_64Bit;
                    }
                    else if (GetOSOtherTypeDescription() == "R2")
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2003R2_64Bit;
                      else
                        result = TWindowsVersion.wsServer2003R2;
                    }
                    else
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2003_64Bit;
                      else
                        result = TWindowsVersion.wsServer2003;
                    }
                    break;
                  }
              }

              break;
            }

          case 6: // Win Vista/Windows 2008/Server 2008R2/Windows 7/Server 2012
            {
              switch (vOS.Version.Minor)
              {
                case 0:   // Win Vista
                  {
                    if (IsWorkstationVersion())
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsVista_64Bit;
                      else
                        result = TWindowsVersion.wsVista;
                    }
                    else
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2008_64Bit;
                      else
                        result = TWindowsVersion.wsServer2008;
                    }
                    break;
                  }

                case 1: // Win 7, or Server 2008 R2
                  {
                    if (IsWorkstationVersion())
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsWindows7_64Bit;
                      else
                        result = TWindowsVersion.wsWindows7;
                    }
                    else
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2008R2_64Bit;
                      else
                        result = TWindowsVersion.wsServer2008R2;
                    }
                    break;
                  }

                case 2: // Server 2012 or Windows 8
                  {
                    if (IsWorkstationVersion())
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsWindows8_64Bit;
                      else
                        result = TWindowsVersion.wsWindows8;
                    }
                    else
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2012_64Bit;
                      else
                        result = TWindowsVersion.wsServer2012;
                    }
                    break;
                  }

                case 3: // Server 2012 R2 or Windows 8.1
                  {
                    if (IsWorkstationVersion())
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsWindows8_1_64Bit;
                      else
                        result = TWindowsVersion.wsWindows8_1;
                    }
                    else
                    {
                      if (System.Environment.Is64BitOperatingSystem)
                        result = TWindowsVersion.wsServer2012R2_64Bit;
                      else
                        result = TWindowsVersion.wsServer2012R2;
                    }
                    break;
                  }


              }
              break;
            }

          default: // Windows 10 and later
            {
              result = TWindowsVersion.wsHigher;
              break;
            }

        }

      }
      else
        result = TWindowsVersion.wsDeprecated; // Any not 32 or 64 bit, so no support.

      // An unmatched minor version of 5 or 6 leaves wsUnknown and ends up here, so callers must
      // expect an exception rather than a fallback value.
      if (result == TWindowsVersion.wsUnknown || result == TWindowsVersion.wsDeprecated)
      {
        throw new Exception("Invalid or deprecated operating system.");
      }

      TraceLog.Trace("GetWindowsVersion", "Windows version: " + result.ToString());
      return result;
    }


    public static bool CheckIfFullAdmin()
    {
      // Systems without account control count as full admin by default.
      bool result = true;

      TraceLog.Trace("CheckIfFullAdmin", "Begin");
      // Because this calls GetWindowsVersion, an unrecognised system throws here instead of
      // returning a result.
      if (IsOsWithUAC())
      {
        WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
        WindowsPrincipal wp = new WindowsPrincipal(currentIdentity);
        // Under account control a non-elevated token normally reports false here even for members
        // of the Administrators group, which is the point of this check.
        result = wp.IsInRole(WindowsBuiltInRole.Administrator);
        if (!result)
        {
          TraceLog.Trace("CheckIfFullAdmin", "IsUserAnAdmin return false");
        }
      }

      TraceLog.Trace("CheckIfFullAdmin", "Result={0}", result.ToString());

      return result;
    }

    // IsOsWithUAC returns whether this OS supports UAC - Vista and beyond do so
    public static bool IsOsWithUAC()
    {
      TWindowsVersion vWindowsVersion = SDKUtils.GetWindowsVersion();
      // Relies on the enum order placing every later edition, server ones included, after wsVista.
      bool result = vWindowsVersion >= TWindowsVersion.wsVista;
      return result;
    }

    public static bool IsOptimisationValueIsTrue(string aValue)
    {
      // The root's Name gives the full "HKEY_LOCAL_MACHINE" prefix that Registry.GetValue needs.
      string key = Microsoft.Win32.Registry.LocalMachine.Name + "\\SOFTWARE\\MELRILIX\\Optimization\\";
      bool res = false;
      try
      {
        // A missing value yields the default 0; a missing key makes GetValue return null and the
        // unboxing cast throws, as does a non-DWORD value, and both leave res false.
        int val = (int)Registry.GetValue(key, aValue, 0);
        res = val != 0;
      }
      catch
      {
        // If any exception is thrown, if means the value does not exist (or if the value type is not correct, which hould never happen)
      }
      // Logs e.g. "Foo : False" for an absent switch.
      TraceLog.Trace("SdkUtils.IsOptimisationValueIsTrue", string.Format("{0} : {1}", aValue, res));
      return res;
    }

  }

  /// <summary>
  /// The constructor argument is not passed to the base, so the message is the default one.
  /// </summary>
  public class ESecurityConfigurationNoProfile:Exception {
    public ESecurityConfigurationNoProfile(string message):base(){
    }
  }

}
