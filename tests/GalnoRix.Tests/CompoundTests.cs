/*
 * Exercises the compound file store end to end: each test writes entries through TCompound,
 * disposes it so the file is closed, then reopens the same path in another mode to check what was
 * kept. Every instance gets its own folder under the temp path, created in the constructor and
 * deleted with its contents in Dispose. Text and ReadText move string content into and out of
 * TCCHVIOs streams. The later tests cover the resource reader TCCHResManLite, the template header
 * and the free-block heap.
 */
using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class CompoundTests : IDisposable
    {
        /// <summary>
        /// A new GUID in N format (32 hex digits, no dashes) makes the folder name unique per
        /// instance, so repeated or parallel runs don't write into the same place.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));
        private string FileName => Path.Combine(dir, "test.cmp");

        public CompoundTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete removes the compound and any helper files a test left behind,
            // and runs after each test whether it passed or failed.
            Directory.Delete(dir, true);
        }

        private static TCCHVIOs Text(string s)
        {
            // Wraps a string in an in-memory stream so it can be assigned through the compound's
            // Vios indexer or handed to the compressed and encrypted setters.
            var vios = new TCCHMemoryStream();
            vios.WriteString(s);
            return vios;
        }

        private static string ReadText(TCompound compound, string path)
        {
            // The indexer returns a stream over the stored entry; disposing it in finally releases
            // it even when ReadString throws.
            TCCHVIOs vios = compound.Vios[path];
            try { return vios.ReadString(); }
            finally { ((IDisposable)vios).Dispose(); }
        }

        [Fact]
        public void AStreamInANestedStorageIsReadBackAfterReopening()
        {
            // fmCreate starts a new file, and the using block closes it before the file is
            // reopened for reading below.
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                // A backslash path creates the intermediate storages Data and Sub on the way to
                // the stream Value.
                compound.Vios[@"Data\Sub\Value"] = Text("hello");
                compound.Vios["Top"] = Text("top");
            }

            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
            {
                // A trailing backslash addresses the storage itself rather than a stream, and
                // IsCompoundStorage tells the two apart.
                Assert.True(compound[@"Data\Sub\"].IsCompoundStorage());
                Assert.Equal("hello", ReadText(compound, @"Data\Sub\Value"));
                Assert.Equal("top", ReadText(compound, "Top"));
            }
        }
    
        [Fact]
        public void CompressedAndEncryptedStreamsAreReadBackAfterReopening()
        {
            // 5000 repeated characters plus a marker: too long to fit the 4000-byte bound below
            // uncompressed, while the tail shows nothing was cut off on reading.
            string longText = new string('x', 5000) + "end";
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                // setCompressedVIOs and SetEncryptedVIOs store the stream with its flag set, which
                // GetIsCompressed and GetIsEncrypted report after reopening.
                compound.setCompressedVIOs("Packed", Text(longText));
                compound.SetEncryptedVIOs("Secret", Text("password"));
            }

            // The whole file must stay under 4000 bytes although Packed alone holds 5003
            // characters, which only works if compression took effect.
            Assert.True(new FileInfo(FileName).Length < 4000);
            // Reading the raw file as text shows the encrypted value is not stored in clear form.
            Assert.DoesNotContain("password", File.ReadAllText(FileName));
            using (var compound = new TCompound(FileName, TFileMode.fmOpenReadWrite))
            {
                Assert.True(compound["Packed"].GetIsCompressed());
                Assert.True(compound["Secret"].GetIsEncrypted());
                Assert.Equal(longText, ReadText(compound, "Packed"));
                Assert.Equal("password", ReadText(compound, "Secret"));
                // Encryption is switched on for a stream that is already compressed, in read-write
                // mode; the reopen below checks it still reads back intact.
                compound["Packed"].SetIsEncrypted(true);
            }
            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
                Assert.Equal(longText, ReadText(compound, "Packed"));
        }

        [Fact]
        public void ValuesWrittenByActionOnCompoundAreReadByTheResourceManager()
        {
            var lines = new ShineOn.Rtl.TStringList();
            lines.Add("first");
            lines.Add("second");
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                // Each write takes a kind constant, a five-character option array, a path and a
                // value, and returns true on success; the same path is then read back through the
                // resource reader.
                Assert.True(action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"Res\Short", "inline"));
                Assert.True(action.Write(TActionOnCompound.cstSTR, "CCBBU".ToCharArray(), @"Res\Long", new string('y', 100)));
                Assert.True(action.Write(TActionOnCompound.cstSTR, "UUBBE".ToCharArray(), @"Res\Hidden", "secret"));
                Assert.True(action.Write(TActionOnCompound.cstSTR, "UUBBU".ToCharArray(), @"Res\EndsInCr", new string('v', 50) + "\r"));
                Assert.True(action.Write(TActionOnCompound.cstINT, "UUSSU".ToCharArray(), @"Res\Int", 42));
                Assert.True(action.Write(TActionOnCompound.cstDEC, "UUBBU".ToCharArray(), @"Res\Dec", 2.5));
                Assert.True(action.Write(TActionOnCompound.cstBOOL, "UUSSU".ToCharArray(), @"Res\Bool", "TRUE"));
                Assert.True(action.Write(TActionOnCompound.cstBOOL, "UUSSU".ToCharArray(), @"Res\LowerBool", "true"));
                Assert.True(action.Write(TActionOnCompound.cstDEC, "UUSSU".ToCharArray(), @"Res\TextDec", 1234.5678));
                // 0.1 + 0.2 is not exactly 0.3 as a double, so the matching GetDec assert checks
                // that the full binary value round-trips, not a rounded text.
                Assert.True(action.Write(TActionOnCompound.cstDEC, "UUSSU".ToCharArray(), @"Res\FullDec", 0.1 + 0.2));
                Assert.True(action.Write(TActionOnCompound.cstLINE, "UUBBU".ToCharArray(), @"Res\Lines", lines));
                // A file that another program holds open for reading can still be stored.
                string source = Path.Combine(dir, "source.txt");
                // The source file is opened again with FileShare.Read while the write runs, so
                // storing it must get by with shared read access.
                File.WriteAllText(source, new string('f', 300));
                using (new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.True(action.Write(TActionOnCompound.cstFILE, "UUBBU".ToCharArray(), @"Res\File", source));
            }

            // TCCHResManLite opens the finished compound by file name, after the compound above
            // has been disposed.
            using (var resMan = new TCCHResManLite(FileName))
            {
                Assert.Equal("inline", resMan.GetString(@"Res\Short"));
                Assert.Equal(new string('y', 100), resMan.GetString(@"Res\Long"));
                Assert.Equal("secret", resMan.GetString(@"Res\Hidden"));
                Assert.Equal(new string('v', 50) + "\r", resMan.GetString(@"Res\EndsInCr"));
                Assert.Equal(42, resMan.GetInt(@"Res\Int"));
                Assert.Equal(2.5, resMan.GetDec(@"Res\Dec"));
                Assert.True(resMan.GetBool(@"Res\Bool"));
                Assert.True(resMan.GetBool(@"Res\LowerBool"));
                Assert.Equal(1234.5678, resMan.GetDec(@"Res\TextDec"));
                Assert.Equal(0.1 + 0.2, resMan.GetDec(@"Res\FullDec"));
                var read = new ShineOn.Rtl.TStringList();
                // GetLines fills the list passed in and returns the line count, 2 here, with the
                // lines kept in order.
                Assert.Equal(2, resMan.GetLines(@"Res\Lines", read));
                Assert.Equal("second", read[1]);
                // The 300 characters written to source.txt come back as a 300-byte stream.
                Assert.Equal(300, resMan.GetStream(@"Res\File").Size);
                Assert.False(resMan.PathExists(@"Res\Missing"));
                // A missing path reads as an empty string instead of throwing.
                Assert.Equal("", resMan.GetString(@"Res\Missing"));
            }
        }

        [Fact]
        public void ATemplateHeaderIsSavedAndValidatedAgainstCalcVersions()
        {
            var header = new TCCHTemplateCompoundHeader { Signature = "SIG", Version = "1.2", CalcVersion = "2023.1" };
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
                header.SaveToCompound(compound);

            var loaded = new TCCHTemplateCompoundHeader();
            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
                loaded.LoadFromCompound(compound);

            Assert.Equal("SIG", loaded.Signature);
            Assert.Equal("1.2", loaded.Version);
            // Against the saved 2023.1: 2023.4, which is higher, can open the template; 2022.9,
            // lower, is listed but refused; 2024.1, with a higher first part, is not even listed.
            Assert.True(loaded.CanOpenWithCalcInTemplateManager("2023.4"));
            Assert.True(loaded.IsVisibleWithCalcInTemplateManager("2022.9"));
            Assert.False(loaded.CanOpenWithCalcInTemplateManager("2022.9"));
            Assert.False(loaded.IsVisibleWithCalcInTemplateManager("2024.1"));
        }

        [Fact]
        public void MissingPathsAndFilesAreRefusedOrNull()
        {
            // No file exists yet, so opening for read fails with ECompoundError rather than
            // creating one.
            Assert.Throws<ECompoundError>(() => new TCompound(FileName, TFileMode.fmOpenRead));
            // A short plain-text file is not a valid compound and is refused the same way.
            File.WriteAllText(FileName, "not a compound file at all, too short?");
            Assert.Throws<ECompoundError>(() => new TCompound(FileName, TFileMode.fmOpenRead));
            // The resource reader reports a missing file with its own exception type.
            Assert.Throws<EResourcesManagerErrorClass>(() => new TCCHResManLite(Path.Combine(dir, "none.cmp")));

            // fmCreate succeeds over the invalid file written above.
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                // Lookups of absent entries return null through both indexers instead of throwing.
                Assert.Null(compound[@"No\Such"]);
                Assert.Null(compound.Vios["Nothing"]);
            }
        }

        [Fact]
        public void AReadOnlyCompoundRefusesWrites()
        {
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
                compound.Vios["Value"] = Text("v");

            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
            {
                var stream = (ICompoundStream)compound["Value"];
                // Opening a stream for writing is refused when the compound itself was opened
                // read-only.
                Assert.Throws<ECompoundError>(() => stream.Open(TFileMode.fmOpenReadWrite));
                // Pack rewrites the file, so it is refused on a read-only compound as well.
                Assert.Throws<ECompoundError>(() => compound.Pack());
            }
        }

        [Fact]
        public void RemovedAndRenamedEntriesStayThatWayAfterReopeningAndPacking()
        {
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                compound.Vios[@"S\Keep"] = Text(new string('k', 3000));
                compound.Vios[@"S\Drop"] = Text(new string('d', 3000));
                compound.Vios[@"S\Old"] = Text("renamed");
            }
            // Size before the removal, compared at the end to show Pack reclaimed the space of the
            // dropped 3000-byte stream.
            long before = new FileInfo(FileName).Length;

            using (var compound = new TCompound(FileName, TFileMode.fmOpenReadWrite))
            {
                // Remove and Rename are committed when this compound is disposed, and packing
                // happens in a separate session afterwards.
                Assert.True(compound[@"S\Drop"].Remove());
                // Rename takes only the new name; the entry stays in storage S, as the read of
                // S\New below shows.
                Assert.True(compound[@"S\Old"].Rename("New"));
            }
            using (var compound = new TCompound(FileName, TFileMode.fmOpenReadWrite))
                compound.Pack();

            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
            {
                Assert.Null(compound[@"S\Drop"]);
                Assert.Null(compound[@"S\Old"]);
                Assert.Equal("renamed", ReadText(compound, @"S\New"));
                Assert.Equal(new string('k', 3000), ReadText(compound, @"S\Keep"));
            }
            Assert.True(new FileInfo(FileName).Length < before);
        }

        [Fact]
        public void StreamsAddedAndCopiedIntoAReopenedCompoundAreKept()
        {
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                compound.Vios["a"] = Text("first");
                compound.Vios[@"S\v"] = Text("value");
            }

            using (var compound = new TCompound(FileName, TFileMode.fmOpenReadWrite))
            {
                compound.Vios["b"] = Text(new string('b', 20));
                // Assigning an existing entry to an Entries path copies it to that full path, so
                // the copy is named copy and not v.
                compound.Entries[@"Dst\copy"] = compound[@"S\v"];
                compound.Vios["c"] = Text(new string('c', 3000));
                // Shrinking c from 3000 to 10 bytes and reading from position 4 yields 10 - 4 = 6
                // bytes, though 100 were asked for.
                TCCHVIOs shrunk = ((ICompoundStream)compound["c"]).Open(TFileMode.fmOpenReadWrite);
                shrunk.Size = 10;
                shrunk.Position = 4;
                Assert.Equal(6, shrunk.Read(new byte[100], 0, 100));
                ((IDisposable)shrunk).Dispose();
            }

            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
            {
                Assert.Equal("first", ReadText(compound, "a"));
                Assert.Equal(new string('b', 20), ReadText(compound, "b"));
                Assert.Equal("value", ReadText(compound, @"Dst\copy"));
                Assert.Null(compound[@"Dst\v"]);
            }
        }

        [Fact]
        public void TheFreeBlockHeapMergesAdjacentRanges()
        {
            var heap = new TCCHSegmentHeap();
            heap.Push(TCCHSegmentStack.MakeSegment(100, 200));
            heap.Push(TCCHSegmentStack.MakeSegment(300, 400));
            heap.Push(TCCHSegmentStack.MakeSegment(200, 300));

            // Pushing 200-300 last joins it to both neighbours, because 100-200 ends where it
            // starts and 300-400 starts where it ends, leaving the single segment 100-400.
            Assert.Equal(1, heap.Count);
            Assert.Equal(100u, heap[0].Start);
            Assert.Equal(400u, heap[0].Stop);
            // TotalSize is the summed length of the segments, 400 - 100 = 300.
            Assert.Equal(300, heap.TotalSize);
        }
    }
}
