/*
 * Keeps a JSON record in the client directory of each file's size, last-write time in ticks and
 * SHA-256 hash, plus the verified version and any pending version. Every path passed to Find,
 * Record or Forget goes through PathUtils.Normalize, and the dictionary uses
 * PathUtils.PathComparer, so different spellings of a path resolve to one entry. Load never throws
 * and falls back to an empty index. Save replaces the file through a temporary copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace CLCore.Updater
{
    // One row of the per-file index. Modified time is stored as ticks.
    public class IndexedFile
    {
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("modifiedUtc")]
        public long ModifiedUtcTicks { get; set; }

        [JsonProperty("sha256")]
        public string Sha256 { get; set; }
    }

    // The launcher's own record of what it has verified.
    public class ClientIndex
    {
        private const string FileName = "QuaroRia.update.json";

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("verifiedUtc")]
        public DateTime? VerifiedUtc { get; set; }

        [JsonProperty("pendingVersion")]
        public string PendingVersion { get; set; }

        [JsonProperty("files")]
        public Dictionary<string, IndexedFile> Files { get; set; }

        public ClientIndex()
        {
            // Lookups depend on this comparer, which is why Load rebuilds a deserialized Files
            // dictionary with it.
            Files = new Dictionary<string, IndexedFile>(PathUtils.PathComparer);
        }

        // The whole client is current only when the recorded version matches and no pack is still pending.
        public bool IsComplete(string remoteVersion)
        {
            // With Version "1.2", no PendingVersion and remote "1.2", the result is true. If
            // PendingVersion is set, it is false even when the versions match. An empty Version is
            // false even if remoteVersion is also empty.
            return !string.IsNullOrWhiteSpace(Version)
                   && string.IsNullOrWhiteSpace(PendingVersion)
                   && string.Equals(Version, remoteVersion, StringComparison.OrdinalIgnoreCase);
        }

        public IndexedFile Find(string relativePath)
        {
            IndexedFile file;
            // Returns null when the normalized path has no entry.
            return Files.TryGetValue(PathUtils.Normalize(relativePath), out file) ? file : null;
        }

        public void Record(string relativePath, FileInfo file, string sha256)
        {
            // Overwrites any earlier entry for the same normalized path. Size and ticks are read
            // from the FileInfo as passed, so they reflect that object's state, not a fresh look
            // at the disk.
            Files[PathUtils.Normalize(relativePath)] = new IndexedFile
            {
                Size = file.Length,
                ModifiedUtcTicks = file.LastWriteTimeUtc.Ticks,
                Sha256 = sha256
            };
        }

        public void Forget(string relativePath)
        {
            Files.Remove(PathUtils.Normalize(relativePath));
        }

        public static string GetPath(string clientDirectory)
        {
            return Path.Combine(clientDirectory, FileName);
        }

        public static ClientIndex Load(string clientDirectory)
        {
            string path = GetPath(clientDirectory);
            try
            {
                if (File.Exists(path))
                {
                    // Content of literal JSON null yields a null index, which falls through to a
                    // new empty index below.
                    ClientIndex index = JsonConvert.DeserializeObject<ClientIndex>(File.ReadAllText(path));
                    if (index != null)
                    {
                        // Copying into a dictionary with the path comparer throws if two stored
                        // keys become equal under it; the catch below then turns that into an
                        // empty index.
                        if (index.Files == null)
                            index.Files = new Dictionary<string, IndexedFile>(PathUtils.PathComparer);
                        else
                            index.Files = new Dictionary<string, IndexedFile>(index.Files, PathUtils.PathComparer);
                        return index;
                    }
                }
            }
            catch (Exception)
            {
                // A missing or corrupt index is not an error: it only moves the next update towards a full
                // scan, which is the expensive case.
            }

            return new ClientIndex();
        }

        public void Save(string clientDirectory)
        {
            string path = GetPath(clientDirectory);
            string temporaryPath = path + ".tmp";

            // Writing to the .tmp file first means a failed write leaves the existing index file
            // unchanged. Exceptions from Save are not caught.
            File.WriteAllText(temporaryPath, JsonConvert.SerializeObject(this, Formatting.None));

            // The two-argument File.Move throws if the destination exists, hence the delete. If
            // the process stops between the delete and the move, Load finds no index and starts
            // empty.
            if (File.Exists(path))
                File.Delete(path);

            File.Move(temporaryPath, path);
        }
    }
}
