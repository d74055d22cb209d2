/*
 * Checks small support helpers of GalnoRix: file version info, version string parsing, running
 * commands, installer property lists, control geometry, Delphi-style sets and a class factory.
 * Each test builds its own inputs and deletes any file it makes. The process test runs /bin/sh and
 * /bin/true, so it expects a Unix-like system.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class WindowsHelperTests
    {
        [Fact]
        public void TheVersionInfoOfABuiltAssemblyIsRead()
        {
            string dll = typeof(TCompound).Assembly.Location;
            var info = new TCCHVersionInfo(dll, false);

            Assert.True(info.FileFound);
            Assert.True(info.InfoFound);
            Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(dll).FileVersion, info.FileVersion);

            string text = Path.GetTempFileName();
            try
            {
                // A temporary file exists but has no version resource, so it is found without
                // info; once deleted, it is no longer found.
                var plain = new TCCHVersionInfo(text, false);
                Assert.True(plain.FileFound);
                Assert.False(plain.InfoFound);
            }
            finally { File.Delete(text); }
            Assert.False(new TCCHVersionInfo(text, false).FileFound);
        }

        [Fact]
        public void FileVersionsSplitIntoTheirFourParts()
        {
            // Each dotted part fills one field in order, and the patch and build fields hold
            // values as large as 65535.
            TCCHDLLVersionInfo version = VersionInformation.FileVersionToVersionInfo("1.2.40000.65535");
            Assert.Equal(1, version.Major);
            Assert.Equal(2, version.Minor);
            Assert.Equal(40000, version.Patch);
            Assert.Equal(65535, version.Build);

            // With fewer than four parts, the four fields add up to zero.
            TCCHDLLVersionInfo malformed = VersionInformation.FileVersionToVersionInfo("1.2");
            Assert.Equal(0, malformed.Major + malformed.Minor + malformed.Patch + malformed.Build);
        }

        [Fact]
        public void CommandsRunWithTheirArgumentsAndGiveTheirExitCode()
        {
            int exitCode = 0;
            // The command line is split into the program and its arguments, here -c and the quoted
            // exit 3. The child's exit code comes back through the ref parameter.
            Assert.True(ProcessUtils.MELRILIXRunWithExitCode("/bin/sh -c \"exit 3\"", true, ref exitCode));
            Assert.Equal(3, exitCode);
            Assert.True(ProcessUtils.MELRILIXRun("/bin/sh -c true", true));

            // A program that does not exist throws Win32Exception rather than returning false.
            Assert.Throws<Win32Exception>(() => ProcessUtils.MELRILIXRun("/no/such/program.exe /x", true));

            // The folder name contains a space, so the copied program's path, passed without
            // quotes, must still run whole and exit with 0.
            string dir = Path.Combine(Path.GetTempPath(), "galnorix " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string spaced = Path.Combine(dir, "true.exe");
                File.Copy("/bin/true", spaced);
                Assert.True(ProcessUtils.MELRILIXRunWithExitCode(spaced, true, ref exitCode));
                Assert.Equal(0, exitCode);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void ARemovedInstallerPropertyLeavesTheOthers()
        {
            string file = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N") + ".dat");
            ICCHOrganizedSecurity security = new TCCHSystemSecurity();
            security.Initialize(file);
            // The constructor reads the Windows version, which fails off Windows.
            var support = (IWindowsInstallerSupport)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TWindowsInstallerSupport));
            // Each property is added to one string in the security data as a space, the name, an
            // equals sign and the value between ampersands.
            support.AddMSIExtendedProperty(security, "INSTALLDIR", "C:\\Acme", TCCHMSIPropertyType.ptString);
            support.AddMSIExtendedProperty(security, "OLDPROP", "x", TCCHMSIPropertyType.ptString);

            support.RemoveMSIExtendedProperty(security, "OLDPROP");

            Assert.Equal(" INSTALLDIR=&C:\\Acme&", support.GetMSIExtendedProperties(security));
        }

        [Fact]
        public void ControlsAreMovedInflatedAndFindTheirForm()
        {
            using (var form = new Form())
            {
                var panel = new Panel();
                var button = new Button { Left = 10, Top = 20, Width = 30, Height = 40 };
                panel.Controls.Add(button);
                form.Controls.Add(panel);

                // Moving adds the offsets to the position: 10+5 gives Left 15 and 20-5 gives Top
                // 15. Inflating changes only the size: 30+10 gives Width 40 and 40-10 gives Height
                // 30.
                ControlUtils.MoveControl(button, 5, -5);
                ControlUtils.InflateControl(button, 10, -10);

                Assert.Equal(15, button.Left);
                Assert.Equal(15, button.Top);
                Assert.Equal(40, button.Width);
                Assert.Equal(30, button.Height);
                // The form is found through the panel between button and form; a control with no
                // parent gives null.
                Assert.Same(form, ControlUtils.GetParentForm(button));
                Assert.Null(ControlUtils.GetParentForm(new Panel()));
            }
        }

        [Fact]
        public void SetsCombineLikeDelphiSets()
        {
            var a = new SetOf<int>(1, 2, 3);
            var b = new SetOf<int>(3, 4);

            // + is union, - is difference and * is intersection. In holds when every member of the
            // left set is in the right one, and == ignores the order members were given in.
            Assert.Equal(new[] { 1, 2, 3, 4 }, (a + b).Values);
            Assert.Equal(new[] { 1, 2 }, (a - b).Values);
            Assert.Equal(new[] { 3 }, (a * b).Values);
            Assert.True(new SetOf<int>(2, 3).In(a));
            Assert.False(b.In(a));
            Assert.True(new SetOf<int>(3, 2, 1) == a);
        }

        public class Registered { }

        [Fact]
        public void TheFactoryCreatesOnlyRegisteredClassesByName()
        {
            var factory = new TCCHAbstractFactory();
            factory.RegisterClass(typeof(Registered));

            // A registered class is created by its short name or its type. An unknown name or an
            // unregistered type gives null, as does a type once unregistered; registering by
            // assembly-qualified name works again.
            Assert.IsType<Registered>(factory.CreateInstance("Registered"));
            Assert.IsType<Registered>(factory.CreateInstance(typeof(Registered)));
            Assert.Null(factory.CreateInstance("Unknown"));
            Assert.Null(factory.CreateInstance(typeof(WindowsHelperTests)));

            factory.UnregisterClass(typeof(Registered));
            Assert.Null(factory.CreateInstance(typeof(Registered)));

            factory.RegisterClass(typeof(Registered).AssemblyQualifiedName);
            Assert.IsType<Registered>(factory.CreateInstance(typeof(Registered)));
        }
    }
}
