/*
 * Writes a compressed stream into a compound file, reopens that file read-only and prints the
 * stored text. It then saves a value in an encrypted settings file through one security object and
 * reads it back through a second one. Both files go under a folder in the temporary directory,
 * which is created if it is missing.
 */
using System;
using System.IO;
using GalnoRix;

// A compound file and an encrypted settings file, written and read back.
class Program
{
    static void Main()
    {
        string dir = Path.Combine(Path.GetTempPath(), "galnorix-example");
        Directory.CreateDirectory(dir);

        // A compound file: a stream in a storage, compressed.
        string compoundFile = Path.Combine(dir, "example.cmp");
        using (var compound = new TCompound(compoundFile, TFileMode.fmCreate))
        {
            var text = new TCCHMemoryStream();
            text.WriteString("Hello from a compound file");
            compound.setCompressedVIOs(@"Documents\Greeting", text);
        }
        // The first using block has already disposed the writing compound before this read-only
        // open of the same file.
        using (var compound = new TCompound(compoundFile, TFileMode.fmOpenRead))
        {
            TCCHVIOs greeting = compound.Vios[@"Documents\Greeting"];
            Console.WriteLine(greeting.ReadString());
            ((IDisposable)greeting).Dispose();
        }

        // An encrypted settings file: [Application.UnlockKey] Value=... Enable=1
        string settingsFile = Path.Combine(dir, "System.Installer.dat");
        ICCHOrganizedSecurity settings = new TCCHSystemSecurity();
        settings.Initialize(settingsFile);
        settings.SetData("Application", "UnlockKey", "EXAMPLE-KEY");
        settings.Save();

        ICCHOrganizedSecurity reloaded = new TCCHSystemSecurity();
        reloaded.Initialize(settingsFile);
        reloaded.Load();
        // GetData takes the value by ref, so the variable must be assigned before the call.
        string value = "";
        reloaded.GetData("Application", "UnlockKey", ref value);
        Console.WriteLine("UnlockKey = " + value);
    }
}
