using System.IO;
using Lansatia.Base;
using Xunit;

namespace Dornenor.Tests
{
    public class BlobTests
    {
        private static Blob FromJson(string json)
        {
            var blob = BlobAllocator.Blob(true);
            blob.ReadJson(json);
            return blob;
        }

        private static Blob ReadBinary(MemoryStream stream)
        {
            var blob = BlobAllocator.Blob(false);
            stream.Position = 0;
            blob.Read(stream);
            return blob;
        }

        [Fact]
        public void JsonBlobChangedWrittenInBinaryReadsBackEqual()
        {
            var blob = FromJson("{'name': 'mod', 'count': 3, 'scale': 1.5, 'on': true, " +
                                "'inner': {'deep': {'v': -7}}, 'tags': ['a', 'b']}");
            blob.SetLong("count", 4);
            blob.FetchBlob("inner").SetString("added", "x");
            blob.SetDouble("big", 123456789.125);

            var stream = new MemoryStream();
            blob.WriteFull(stream);
            var copy = ReadBinary(stream);

            Assert.True(copy.BlobEquals(blob));
            Assert.Equal(4, copy.GetLong("count"));
            Assert.Equal(-7, copy.GetBlob("inner").GetBlob("deep").GetLong("v"));
            Assert.Equal(new[] { "a", "b" }, copy.GetStringList("tags"));
            Assert.Equal(blob.ToString(), copy.ToString());

            // The JSON write reads back equal too, and Master refuses a binary update.
            var json = new MemoryStream();
            blob.SaveJsonStream(json);
            json.Position = 0;
            var fromJson = BlobAllocator.Blob(true);
            fromJson.LoadJsonStream(json);
            Assert.True(fromJson.BlobEquals(blob));
            Assert.Throws<System.Exception>(() => fromJson.Read(new MemoryStream(stream.ToArray())));

            // A whole number read from JSON takes a fraction; a bool still refuses one.
            blob.SetDouble("count", 2.5);
            Assert.Equal(BlobEntryKind.Float, blob.GetEntryKind("count"));
            Assert.Equal(2.5, blob.GetDouble("count"));
            Assert.Throws<System.Exception>(() => blob.SetDouble("on", 1));
        }

        [Fact]
        public void DeltaWriteCarriesOnlyChangesAndUpdatesAReplica()
        {
            var master = FromJson("{'a': 1, 'b': 'text', 'gone': false, 'inner': {'x': 1, 'y': 2}}");
            var full = new MemoryStream();
            master.WriteFull(full);
            var replica = ReadBinary(full);
            master.ResetUpdated();
            Assert.False(master.HasChanges());

            master.FetchBlob("inner").SetLong("y", 5);
            master.SetLong("a", 1); // same value: no change
            master.Delete("gone");
            Assert.True(master.HasChanges());

            var delta = new MemoryStream();
            master.Write(delta);
            var onlyDelta = ReadBinary(delta);
            Assert.False(onlyDelta.Contains("a"));
            Assert.False(onlyDelta.Contains("b"));
            Assert.False(onlyDelta.GetBlob("inner").Contains("x"));
            Assert.Equal(5, onlyDelta.GetBlob("inner").GetLong("y"));
            Assert.Equal(BlobEntryKind.Invalid, onlyDelta.GetEntryKind("gone"));

            delta.Position = 0;
            replica.Read(delta);
            Assert.True(replica.BlobEquals(master));
            Assert.False(replica.Contains("gone"));

            // A blob holding a list gives a second delta, and a change inside the list reaches it.
            master.ResetUpdated();
            var items = FromJson("{'inner': {'l': [{'v': 1}]}}");
            master.MergeFrom(items);
            delta = new MemoryStream();
            master.Write(delta);
            master.ResetUpdated();
            master.GetBlob("inner").GetList("l")[0].Blob().SetLong("v", 2);
            var second = new MemoryStream();
            master.Write(second);
            master.ResetUpdated();
            delta.Position = 0;
            replica.Read(delta);
            second.Position = 0;
            replica.Read(second);
            Assert.True(replica.BlobEquals(master));
            Assert.Equal(2, replica.GetBlob("inner").GetList("l")[0].Blob().GetLong("v"));
        }

        [Fact]
        public void MergeAssignAndClone()
        {
            var target = FromJson("{'x': 1, 'n': {'p': 1, 'q': 2}, 'l': [1]}");
            var source = FromJson("{'y': 2, 'n': {'q': 3}, 'l': [2]}");

            var combined = target.Clone();
            combined.MergeFrom(source, true);
            Assert.Equal(2, combined.GetList("l").Count);

            target.MergeFrom(source);
            Assert.True(target.BlobEquals(FromJson("{'x': 1, 'y': 2, 'n': {'p': 1, 'q': 3}, 'l': [2]}")));

            var clone = target.Clone();
            Assert.True(clone.BlobEquals(target));
            clone.GetBlob("n").SetLong("p", 9);
            Assert.Equal(1, target.GetBlob("n").GetLong("p"));
            Assert.False(clone.BlobEquals(target));

            // Assign drops the keys the source lacks; a nested blob still merges.
            target.AssignFrom(source);
            Assert.False(target.Contains("x"));
            Assert.Equal(2, target.GetLong("y"));
            Assert.True(target.GetBlob("n").BlobEquals(FromJson("{'p': 1, 'q': 3}")));
            Assert.Empty(target.GetStringList("missing"));
        }

        [Fact]
        public void BlobBindingKeepsValuesAcrossReopen()
        {
            var file = Path.Combine(TestPaths.NewTempDir(), "state.blob");
            var storage = new BlobStorage();

            var binding = new BlobBinding(file, storage);
            binding.Load();
            binding.Get().SetLong("count", 1);
            binding.Get().SetString("name", "first");
            binding.Get().FetchBlob("inner").SetBool("flag", true);
            var item = BlobAllocator.ListEntry();
            item.SetLong(3);
            binding.Get().FetchBlob("inner").FetchList("l").Add(item);
            binding.Flush();
            binding.Dispose();

            binding = new BlobBinding(file, storage);
            binding.Load();
            Assert.Equal(1, binding.Get().GetLong("count"));
            Assert.True(binding.Get().GetBlob("inner").GetBool("flag"));
            binding.Get().SetLong("count", 2);
            binding.Get().Delete("name");
            binding.Dispose();

            binding = new BlobBinding(file, storage);
            binding.Load();
            Assert.Equal(2, binding.Get().GetLong("count"));
            Assert.False(binding.Get().Contains("name"));
            Assert.True(binding.Get().GetBlob("inner").GetBool("flag"));
            Assert.Equal(3, binding.Get().GetBlob("inner").GetList("l")[0].GetLong());
            binding.Dispose();
        }
    }
}
