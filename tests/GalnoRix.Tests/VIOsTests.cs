/*
 * Checks that typed values written through several stream kinds read back unchanged, that a range
 * view exposes only its slice of a host stream, that a short write through BinaryWriter raises
 * EStreamError, that shell-folder placeholders round-trip, and that the storage factory matches
 * identifiers regardless of case. Each test instance gets its own temporary directory, created in
 * the constructor and deleted in Dispose. WriteValues and AssertValues must stay in step, since
 * values are read back in the order they were written.
 */
using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class VIOsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits) gives each test instance its own folder, so tests
        /// running side by side never share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));

        public VIOsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive delete also removes the files the stream tests leave behind.
            Directory.Delete(dir, true);
        }

        private static void WriteValues(TCCHVIOs vios)
        {
            vios.WriteInteger(-7);
            vios.WriteDouble(1.25);
            vios.WriteDecimal(12.34m);
            vios.WriteBoolean(true);
            // 'é' lies outside ASCII, so an encoding limited to seven bits would fail this value.
            vios.WriteChar('é');
            vios.WriteString("text");
            vios.WriteShortString("short");
            vios.WriteLine("line");
        }

        private static void AssertValues(TCCHVIOs vios)
        {
            // Writing leaves the position at the end, so it is reset before reading.
            vios.Position = 0;
            Assert.Equal(-7, vios.ReadInteger());
            Assert.Equal(1.25, vios.ReadDouble());
            Assert.Equal(12.34m, vios.ReadDecimal());
            Assert.True(vios.ReadBoolean());
            Assert.Equal('é', vios.ReadChar());
            Assert.Equal("text", vios.ReadString());
            Assert.Equal("short", vios.ReadShortString());
            // Only the text is checked; the out value is discarded.
            Assert.Equal("line", vios.ReadLine(out string _));
            // EOF confirms that nothing was written after the last value.
            Assert.True(vios.EOF);
        }

        [Fact]
        public void TypedValuesRoundTripThroughEveryKindOfStream()
        {
            var memory = new TCCHMemoryStream();
            WriteValues(memory);
            AssertValues(memory);

            string file = Path.Combine(dir, "values.bin");
            // The using blocks close each file before it is reopened for reading.
            using (var stream = new TCCHFileStream(file, TFileMode.fmCreate))
                WriteValues(stream);
            using (var stream = new TCCHFileStream(file, TFileMode.fmOpenRead))
                AssertValues(stream);

            string basic = Path.Combine(dir, "basic.bin");
            using (var stream = new TCCHBasicFileStream(basic, TFileMode.fmCreate, true))
                WriteValues(stream);
            using (var stream = new TCCHBasicFileStream(basic, TFileMode.fmOpenRead, true))
                AssertValues(stream);

            // Not wrapped in using, so it is disposed explicitly after the checks.
            var temp = Compound.GetTemporaryVIOs();
            WriteValues(temp);
            AssertValues(temp);
            ((IDisposable)temp).Dispose();
        }

        [Fact]
        public void ARangeViewSeesOnlyItsPartOfTheHost()
        {
            var host = new TCCHMemoryStream(System.Text.Encoding.ASCII.GetBytes("0123456789"));
            // Offset 3 and length 4 over "0123456789" select the bytes "3456".
            var range = new TCCHRangeVIOs(host, 3, 4);

            var buffer = new byte[10];
            range.Position = 0;
            // Asking for 10 bytes returns only 4, because reads stop at the end of the range.
            Assert.Equal(4, range.Read(buffer, 0, 10));
            Assert.Equal("3456", System.Text.Encoding.ASCII.GetString(buffer, 0, 4));
            Assert.Equal(4, range.Size);
        }

        [Fact]
        public void AShortWriteThroughTheStreamApiRaisesAnError()
        {
            var host = new TCCHMemoryStream(System.Text.Encoding.ASCII.GetBytes("0123456789"));
            var used = new TCCHSegmentStack();
            // The single segment is smaller than the 10-byte write below, so the write cannot fit.
            used.Push(TCCHSegmentStack.MakeSegment(2, 6));
            var fixedSize = new TCCHSegmentedVIOs(host, used, null, TCCHVIOsCapabilities.vioCanWrite);

            var writer = new BinaryWriter(fixedSize);
            Assert.Throws<ShineOn.Rtl.EStreamError>(() => writer.Write(new byte[10]));
        }

        [Fact]
        public void ShellPathsCollapseToPlaceholdersAndExpandBack()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string path = Path.Combine(appData, "ns", "System.Software.dat");

            string collapsed = TCCHVIOs.CollapseShellPath(path);

            Assert.StartsWith(TCCHVIOs.SH_APPDATA, collapsed);
            Assert.Equal(path, TCCHVIOs.ExpandShellPath(collapsed));
            // Paths with no placeholder, or with an unknown one, come back unchanged.
            Assert.Equal("relative/file", TCCHVIOs.ExpandShellPath("relative/file"));
            Assert.Equal("$SH_NOSUCHFOLDER/file.txt", TCCHVIOs.ExpandShellPath("$SH_NOSUCHFOLDER/file.txt"));

            // A folder whose name merely starts with the AppData path is not inside it, yet it
            // must still round-trip to the same path.
            string sibling = Path.Combine(appData + "Old", "a.txt");
            Assert.Equal(sibling, TCCHVIOs.ExpandShellPath(TCCHVIOs.CollapseShellPath(sibling)));

            string temp = Path.Combine(Path.GetTempPath(), "t.tmp");
            Assert.Equal(temp, TCCHVIOs.ExpandShellPath(TCCHVIOs.CollapseShellPath(temp)));
        }

        private sealed class Storage : ICCHStorage { }

        /// <summary>
        /// Always returns a new Storage, which is enough for a lookup to report a non-null result.
        /// </summary>
        private sealed class Creator : TCCHStorageCreator
        {
            public override void GetStorage(ICCHStorageQuery aStorageQuery, out ICCHStorage aStorage)
            {
                aStorage = new Storage();
            }
        }

        [Fact]
        public void TheStorageFactoryFindsCreatorsByIdentifierIgnoringCase()
        {
            var factory = new TCCHStorageFactory();
            factory.AddCreator(new TCCHStorageQuery { Identifier = TCCHStorageUtils.GetCMFilterIdentifier() }, new Creator());

            // The lookup uses the upper-cased identifier yet still finds the creator, while
            // "Unknown" yields null.
            factory.GetStorage(new TCCHStorageQuery { Identifier = TCCHStorageUtils.GetCMFilterIdentifier().ToUpper() }, out ICCHStorage found);
            factory.GetStorage(new TCCHStorageQuery { Identifier = "Unknown" }, out ICCHStorage missing);

            Assert.NotNull(found);
            Assert.Null(missing);
            // Removing by the original identifier leaves the factory empty.
            factory.RemoveCreator(new TCCHStorageQuery { Identifier = TCCHStorageUtils.GetCMFilterIdentifier() });
            Assert.Equal(0, factory.Count);
        }
    }
}
