using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class CompoundTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));
        private string FileName => Path.Combine(dir, "test.cmp");

        public CompoundTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static TCCHVIOs Text(string s)
        {
            var vios = new TCCHMemoryStream();
            vios.WriteString(s);
            return vios;
        }

        private static string ReadText(TCompound compound, string path)
        {
            TCCHVIOs vios = compound.Vios[path];
            try { return vios.ReadString(); }
            finally { ((IDisposable)vios).Dispose(); }
        }

        [Fact]
        public void AStreamInANestedStorageIsReadBackAfterReopening()
        {
            using (var compound = new TCompound(FileName, TFileMode.fmCreate))
            {
                compound.Vios[@"Data\Sub\Value"] = Text("hello");
                compound.Vios["Top"] = Text("top");
            }

            using (var compound = new TCompound(FileName, TFileMode.fmOpenRead))
            {
                Assert.True(compound[@"Data\Sub\"].IsCompoundStorage());
                Assert.Equal("hello", ReadText(compound, @"Data\Sub\Value"));
                Assert.Equal("top", ReadText(compound, "Top"));
            }
        }
    }
}
