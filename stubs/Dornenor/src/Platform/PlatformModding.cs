// Stand-in for the game's platform modding service (the Steam Workshop behind
// Dornenor.Platform.IPlatformModding). There is no Steam here: the workshop is a folder.
//   <folder>/items/<id>/         an uploaded item: content/ (the uploaded folder), preview.<ext>, item.json
//   <folder>/downloads/<id>/     the local copy of a subscribed item, made by ForceDownloadAllModdingItems
//   <folder>/unsubscribed.txt    ids no longer subscribed (every other item counts as subscribed)
// An item.json with "banned": true stands for an item the workshop has taken down.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Dornenor.Platform
{
    public interface IPlatformModding : IDisposable
    {
        bool Available { get; }
        bool TryGetUserId(out ulong userId);
        void GetSubscribedItemReadyPaths(List<string> result, List<string> needToUninstall);
        void SetupItemUpdateCallResult();
        bool CheckIfWorkshopItemExists(long fileId);
        void UploadWorkshopItem(long fileId, string title, string description, string metadata,
            string contentFolder, string previewImage, string[] tags, Action<int, object> report,
            string visibility);
        void CreateWorkshopItem(out long fileId, out bool userNeedsToAcceptWorkshopLegalAgreement);
        void UnsubscribeFromAllModdingItems();
        void UnsubscribeFromProblemModdingItems();
        void ForceDownloadAllModdingItems(Action<int, string> report);
    }

    public static partial class PlatformManager
    {
        /// <summary>
        /// The workshop folder: appSettings "WorkshopFolder" of the running program (relative to
        /// its folder), else "Workshop" beside it.
        /// </summary>
        public static string WorkshopFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["WorkshopFolder"] ?? "Workshop");

        /// <summary>The signed-in user: appSettings "WorkshopUserId", else 1. 0 means nobody is signed in.</summary>
        public static ulong WorkshopUserId = ulong.TryParse(ConfigurationManager.AppSettings["WorkshopUserId"], out ulong id) ? id : 1;

        public static IPlatformModding CreateModding()
        {
            return new FolderWorkshop(WorkshopFolder, WorkshopUserId);
        }
    }

    [DataContract]
    internal class WorkshopItemInfo
    {
        [DataMember(Name = "title")] public string Title;
        [DataMember(Name = "description")] public string Description;
        [DataMember(Name = "metadata")] public string Metadata;
        [DataMember(Name = "tags")] public string[] Tags;
        [DataMember(Name = "visibility")] public string Visibility;
        [DataMember(Name = "owner")] public ulong Owner;
        [DataMember(Name = "banned")] public bool Banned;
    }

    internal sealed class FolderWorkshop : IPlatformModding
    {
        private readonly string _folder;
        private readonly ulong _userId;

        public FolderWorkshop(string folder, ulong userId)
        {
            _folder = folder;
            _userId = userId;
        }

        private string ItemsFolder => Path.Combine(_folder, "items");
        private string DownloadsFolder => Path.Combine(_folder, "downloads");
        private string UnsubscribedFile => Path.Combine(_folder, "unsubscribed.txt");
        private string ItemFolder(long id) => Path.Combine(ItemsFolder, id.ToString());
        private string DownloadFolder(long id) => Path.Combine(DownloadsFolder, id.ToString());

        public bool Available => true;

        public void Dispose() { }

        public void SetupItemUpdateCallResult() { }

        public bool TryGetUserId(out ulong userId)
        {
            userId = _userId;
            return userId != 0;
        }

        private IEnumerable<long> ItemIds()
        {
            if (!Directory.Exists(ItemsFolder))
                return new long[0];
            return Directory.GetDirectories(ItemsFolder)
                .Select(dir => long.TryParse(Path.GetFileName(dir), out long id) ? id : 0)
                .Where(id => id > 0).OrderBy(id => id).ToList();
        }

        private HashSet<long> Unsubscribed()
        {
            if (!File.Exists(UnsubscribedFile))
                return new HashSet<long>();
            return new HashSet<long>(File.ReadAllLines(UnsubscribedFile).Where(line => line.Trim().Length > 0).Select(long.Parse));
        }

        private void Unsubscribe(IEnumerable<long> ids)
        {
            HashSet<long> unsubscribed = Unsubscribed();
            foreach (long id in ids)
            {
                unsubscribed.Add(id);
                if (Directory.Exists(DownloadFolder(id)))
                    Directory.Delete(DownloadFolder(id), true);
            }
            Directory.CreateDirectory(_folder);
            File.WriteAllLines(UnsubscribedFile, unsubscribed.Select(id => id.ToString()).ToArray());
        }

        private IEnumerable<long> SubscribedIds()
        {
            HashSet<long> unsubscribed = Unsubscribed();
            return ItemIds().Where(id => !unsubscribed.Contains(id)).ToList();
        }

        private WorkshopItemInfo ReadInfo(long id)
        {
            string path = Path.Combine(ItemFolder(id), "item.json");
            if (!File.Exists(path))
                return new WorkshopItemInfo();
            using (var stream = File.OpenRead(path))
                return (WorkshopItemInfo)new DataContractJsonSerializer(typeof(WorkshopItemInfo)).ReadObject(stream);
        }

        private void WriteInfo(long id, WorkshopItemInfo info)
        {
            using (var stream = File.Create(Path.Combine(ItemFolder(id), "item.json")))
                new DataContractJsonSerializer(typeof(WorkshopItemInfo)).WriteObject(stream, info);
        }

        /// <summary>Downloaded subscribed items go to result, downloaded banned ones to needToUninstall.</summary>
        public void GetSubscribedItemReadyPaths(List<string> result, List<string> needToUninstall)
        {
            foreach (long id in SubscribedIds())
            {
                if (!Directory.Exists(DownloadFolder(id)))
                    continue;
                if (ReadInfo(id).Banned)
                    needToUninstall.Add(DownloadFolder(id));
                else
                    result.Add(DownloadFolder(id));
            }
        }

        public bool CheckIfWorkshopItemExists(long fileId)
        {
            return Directory.Exists(ItemFolder(fileId));
        }

        /// <summary>Hands out the next free id and creates the empty item.</summary>
        public void CreateWorkshopItem(out long fileId, out bool userNeedsToAcceptWorkshopLegalAgreement)
        {
            fileId = ItemIds().DefaultIfEmpty(0).Max() + 1;
            Directory.CreateDirectory(ItemFolder(fileId));
            WriteInfo(fileId, new WorkshopItemInfo { Owner = _userId, Tags = new string[0] });
            userNeedsToAcceptWorkshopLegalAgreement = false;
        }

        /// <summary>Replaces the item's content with a copy of the folder, and its preview and details.</summary>
        public void UploadWorkshopItem(long fileId, string title, string description, string metadata,
            string contentFolder, string previewImage, string[] tags, Action<int, object> report,
            string visibility)
        {
            string itemFolder = ItemFolder(fileId);
            if (!Directory.Exists(itemFolder))
                throw new Exception("Workshop item " + fileId + " does not exist.");

            report(10, "Uploading content.");
            string content = Path.Combine(itemFolder, "content");
            if (Directory.Exists(content))
                Directory.Delete(content, true);
            CopyFolder(contentFolder, content);

            report(60, "Uploading preview image.");
            foreach (string oldPreview in Directory.GetFiles(itemFolder, "preview.*"))
                File.Delete(oldPreview);
            File.Copy(previewImage, Path.Combine(itemFolder, "preview" + Path.GetExtension(previewImage)));

            report(90, "Updating item details.");
            WorkshopItemInfo info = ReadInfo(fileId);
            info.Title = title;
            info.Description = description;
            info.Metadata = metadata;
            info.Tags = tags ?? new string[0];
            info.Visibility = visibility;
            if (info.Owner == 0)
                info.Owner = _userId;
            WriteInfo(fileId, info);
        }

        /// <summary>Copies the content of every subscribed item that is not banned into its download folder.</summary>
        public void ForceDownloadAllModdingItems(Action<int, string> report)
        {
            List<long> ids = SubscribedIds().Where(id => !ReadInfo(id).Banned).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                report(i * 100 / ids.Count, "Downloading workshop item " + ids[i] + ".");
                string download = DownloadFolder(ids[i]);
                if (Directory.Exists(download))
                    Directory.Delete(download, true);
                CopyFolder(Path.Combine(ItemFolder(ids[i]), "content"), download);
            }
            report(100, "Downloaded " + ids.Count + " workshop items.");
        }

        public void UnsubscribeFromAllModdingItems()
        {
            Unsubscribe(ItemIds());
        }

        public void UnsubscribeFromProblemModdingItems()
        {
            Unsubscribe(ItemIds().Where(id => ReadInfo(id).Banned).ToList());
        }

        private static void CopyFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            if (!Directory.Exists(source))
                return;
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(source))
                CopyFolder(dir, Path.Combine(destination, Path.GetFileName(dir)));
        }
    }
}
