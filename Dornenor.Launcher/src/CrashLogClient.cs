/*
 * Gathers the user's blob and a hardware description read from WMI, zips them as JSON together
 * with any .crash files found under the game folder, and uploads the archive to the log server.
 * SendCrashLogs builds the blob, then the zip, then a request made of the API version string, the
 * command "save_logs" and the zip as a sub-stream. ApiRequest posts those bytes and hands back the
 * reply as a stream. The reply must echo the same version and then "result.ok", and only then are
 * the collected crash files deleted. Every failure ends in false, with a message in error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using Lansatia.Base;
using Dornenor.Auth;

namespace Dornenor.Launcher
{
    class CrashLogClient
    {
        /// <summary>
        /// Returns true only when the server answered "result.ok" and every collected crash file
        /// was deleted; otherwise error holds a readable message and nothing further is done.
        /// </summary>
        public static bool SendCrashLogs(Blob userInfo, string gameStorageLocation, out string error)
        {
            // The out parameter must be assigned before any return, and on success it stays empty.
            error = "";

            try
            {
                var blob = BlobAllocator.Blob(true);
                // The caller's user data is copied under the "user" key, so it sits beside
                // "hardware" in the uploaded JSON.
                blob.FetchBlob("user").MergeFrom(userInfo);

                var hardware = blob.FetchBlob("hardware");

                // One ObjectQuery and one searcher serve all six WMI classes; each later section
                // replaces the query text and assigns the query back before enumerating again.
                var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                var searcher = new ManagementObjectSearcher(query);
                // Each hardware section gets its own list, and each WMI row becomes one entry in
                // it, so a machine with two GPUs yields two gpuInfo entries.
                var osList = hardware.FetchList("osInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var osEntry = BlobAllocator.ListEntry();
                    var osBlob = osEntry.Blob();

                    // Any property that WMI reports as null is stored as the literal text "null",
                    // so every entry carries the same keys and all values are strings built with
                    // ToString.
                    osBlob.SetString("name", item["Caption"] != null ? item["Caption"].ToString() : "null");
                    osBlob.SetString("version", item["Version"] != null ? item["Version"].ToString() : "null");
                    osBlob.SetString("edition", item["OperatingSystemSKU"] != null ? item["OperatingSystemSKU"].ToString() : "null");
                    osBlob.SetString("architecture", item["OSArchitecture"] != null ? item["OSArchitecture"].ToString() : "null");
                    osBlob.SetString("servicePackVersion", item["CSDVersion"] != null ? item["CSDVersion"].ToString() : "null");
                    osBlob.SetString("servicePackMajor", item["ServicePackMajorVersion"] != null ? item["ServicePackMajorVersion"].ToString() : "null");
                    osBlob.SetString("servicePackMinor", item["ServicePackMinorVersion"] != null ? item["ServicePackMinorVersion"].ToString() : "null");
                    osBlob.SetString("language", item["OSLanguage"] != null ? item["OSLanguage"].ToString() : "null");
                    osBlob.SetString("timeZone", item["CurrentTimeZone"] != null ? item["CurrentTimeZone"].ToString() : "null");
                    osBlob.SetString("drive", item["SystemDrive"] != null ? item["SystemDrive"].ToString() : "null");

                    osList.Add(osEntry);
                }


                // The query is assigned back to the searcher after its text changes, so the next
                // WmiRows call runs the new class.
                query.QueryString = "SELECT * FROM Win32_PhysicalMemory";
                searcher.Query = query;
                var memList = hardware.FetchList("memoryInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var memEntry = BlobAllocator.ListEntry();
                    var memBlob = memEntry.Blob();

                    memBlob.SetString("name", item["Name"] != null ? item["Name"].ToString() : "null");
                    memBlob.SetString("manufacturer", item["Manufacturer"] != null ? item["Manufacturer"].ToString() : "null");
                    // Capacity is reported per memory module, so total memory is the sum over the
                    // memoryInfo entries.
                    memBlob.SetString("totalCapacity", item["Capacity"] != null ? item["Capacity"].ToString() : "null");

                    memList.Add(memEntry);
                }

                query.QueryString = "SELECT * FROM Win32_Processor";
                searcher.Query = query;
                var cpuList = hardware.FetchList("cpuInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var cpuEntry = BlobAllocator.ListEntry();
                    var cpuBlob = cpuEntry.Blob();

                    cpuBlob.SetString("name", item["Name"] != null ? item["Name"].ToString() : "null");
                    cpuBlob.SetString("family", item["Family"] != null ? item["Family"].ToString() : "null");
                    cpuBlob.SetString("manufacturer", item["Manufacturer"] != null ? item["Manufacturer"].ToString() : "null");
                    cpuBlob.SetString("architecture", item["Architecture"] != null ? item["Architecture"].ToString() : "null");
                    cpuBlob.SetString("clockSpeed", item["CurrentClockSpeed"] != null ? item["CurrentClockSpeed"].ToString() : "null");
                    cpuBlob.SetString("coreCount", item["NumberOfCores"] != null ? item["NumberOfCores"].ToString() : "null");

                    cpuList.Add(cpuEntry);
                }

                query.QueryString = "SELECT * FROM Win32_DiskDrive";
                searcher.Query = query;
                var diskList = hardware.FetchList("diskInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var diskEntry = BlobAllocator.ListEntry();
                    var diskBlob = diskEntry.Blob();

                    diskBlob.SetString("name", item["Name"] != null ? item["Name"].ToString() : "null");
                    diskBlob.SetString("model", item["Model"] != null ? item["Model"].ToString() : "null");
                    diskBlob.SetString("manufacturer", item["Manufacturer"] != null ? item["Manufacturer"].ToString() : "null");
                    diskBlob.SetString("size", item["Size"] != null ? item["Size"].ToString() : "null");

                    diskList.Add(diskEntry);
                }

                query.QueryString = "SELECT * FROM Win32_SoundDevice";
                searcher.Query = query;
                var soundList = hardware.FetchList("soundInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var soundEntry = BlobAllocator.ListEntry();
                    var soundBlob = soundEntry.Blob();

                    soundBlob.SetString("name", item["Name"] != null ? item["Name"].ToString() : "null");
                    soundBlob.SetString("productName", item["ProductName"] != null ? item["ProductName"].ToString() : "null");
                    soundBlob.SetString("manufacturer", item["Manufacturer"] != null ? item["Manufacturer"].ToString() : "null");
                    soundBlob.SetString("errorCode", item["ConfigManagerErrorCode"] != null ? item["ConfigManagerErrorCode"].ToString() : "null");

                    soundList.Add(soundEntry);
                }

                query.QueryString = "SELECT * FROM Win32_VideoController";
                searcher.Query = query;
                var gpuList = hardware.FetchList("gpuInfo");

                foreach (var item in WmiRows(searcher))
                {
                    var gpuEntry = BlobAllocator.ListEntry();
                    var gpuBlob = gpuEntry.Blob();

                    gpuBlob.SetString("name", item["Name"] != null ? item["Name"].ToString() : "null");
                    gpuBlob.SetString("ram", item["AdapterRAM"] != null ? item["AdapterRAM"].ToString() : "null");
                    gpuBlob.SetString("errorCode", item["ConfigManagerErrorCode"] != null ? item["ConfigManagerErrorCode"].ToString() : "null");
                    gpuBlob.SetString("bitsPerPixel", item["CurrentBitsPerPixel"] != null ? item["CurrentBitsPerPixel"].ToString() : "null");
                    gpuBlob.SetString("horizontalResolution", item["CurrentHorizontalResolution"] != null ? item["CurrentHorizontalResolution"].ToString() : "null");
                    gpuBlob.SetString("verticalResolution", item["CurrentVerticalResolution"] != null ? item["CurrentVerticalResolution"].ToString() : "null");
                    gpuBlob.SetString("colorCount", item["CurrentNumberOfColors"] != null ? item["CurrentNumberOfColors"].ToString() : "null");
                    gpuBlob.SetString("refreshRate", item["CurrentRefreshRate"] != null ? item["CurrentRefreshRate"].ToString() : "null");
                    gpuBlob.SetString("driverVersion", item["DriverVersion"] != null ? item["DriverVersion"].ToString() : "null");
                    gpuBlob.SetString("displayDriver", item["InstalledDisplayDrivers"] != null ? item["InstalledDisplayDrivers"].ToString() : "null");
                    gpuBlob.SetString("videoArchitecture", item["VideoArchitecture"] != null ? item["VideoArchitecture"].ToString() : "null");
                    gpuBlob.SetString("videoMemoryType", item["VideoMemoryType"] != null ? item["VideoMemoryType"].ToString() : "null");
                    gpuBlob.SetString("videoMode", item["VideoModeDescription"] != null ? item["VideoModeDescription"].ToString() : "null");

                    gpuList.Add(gpuEntry);
                }

                // Declared outside the archive block so the same file list is still available for
                // deletion after the server has accepted the upload.
                var logs = new List<string>();

                using (var save = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the archive at the end of this block writes
                    // the zip's closing records into save without closing it; save is only
                    // complete and readable after that point.
                    using (var zip = new ZipArchive(save, ZipArchiveMode.Create, true))
                    {
                        // loginfo.txt holds the whole blob, user and hardware, as JSON.
                        var infoLog = zip.CreateEntry("loginfo.txt");
                        using (var str = infoLog.Open())
                        {
                            using (var ms = new MemoryStream())
                            {
                                // The JSON is written to a separate buffer and rewound before
                                // copying, because the copy reads from the current position.
                                blob.SaveJsonStream(ms);
                                ms.Seek(0, SeekOrigin.Begin);
                                ms.EfficientCopyTo(str);
                            }
                        }

                        // The folder is resolved relative to the game storage location; if it does
                        // not exist, the zip holds only loginfo.txt and nothing is deleted later.
                        var crashLogFolder = PathFacade.Combine(gameStorageLocation, "bin\\crashlogs");

                        if (PathFacade.DirectoryExists(crashLogFolder))
                        {
                            // The search includes subfolders, but entries are named by file name
                            // alone, so two files with the same name in different subfolders
                            // become two entries with the same name.
                            logs.AddRange(PathFacade.DirectoryGetFiles(crashLogFolder, "*.crash", SearchOption.AllDirectories));

                            foreach (var log in logs)
                            {
                                var name = PathFacade.GetFileName(log);
                                if (name == null) continue;

                                var fileName = PathFacade.Combine("logs", name);

                                using (var str = zip.CreateEntry(fileName).Open())
                                {
                                    // Opening a file that cannot be shared for reading throws; the
                                    // outer catch then returns false and no file is deleted.
                                    using (var file = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        file.EfficientCopyTo(str);
                                    }
                                }
                            }
                        }
                    }

                    // Request layout in order: the log API version, the command name, then the zip
                    // bytes as one sub-stream.
                    var req = new MemoryStream();
                    req.WriteString(AuthPublicConstants.LogApiVersion);
                    req.WriteString("save_logs");
                    // The archive left save positioned at its end, so it is rewound before being
                    // embedded.
                    save.Seek(0, SeekOrigin.Begin);
                    req.WriteSubStream(save);

                    req.Seek(0, SeekOrigin.Begin);

                    MemoryStream res;

                    try
                    {
                        // Any failure from the request, including the rewritten "Failed to
                        // contact" exception, becomes the error text here.
                        res = ApiRequest(req);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        return false;
                    }

                    // The first string of the reply must equal the version sent; a mismatch is
                    // reported as an outdated launcher.
                    if (res.ReadString() != AuthPublicConstants.LogApiVersion)
                    {
                        error = "Launcher version mismatch, please download the most recent version of the launcher.";
                        return false;
                    }

                    var result = res.ReadString();

                    if (result != "result.ok")
                    {
                        // Known result codes map to messages through LogApiErrors; an unmapped
                        // code such as "x" yields "Unknown error: x".
                        if (!AuthPublicConstants.LogApiErrors.TryGetValue(result, out error)) error = "Unknown error: " + result;
                        return false;
                    }
                }

                // Deletion runs only after the server accepted the upload; if one delete throws,
                // the outer catch returns false even though the upload succeeded, and the files
                // after it stay on disk.
                foreach (var file in logs) File.Delete(file);
            }
            catch (Exception ex)
            {
                // Catches everything else, including WMI, zip and file errors, so the caller only
                // sees false and a message.
                error = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The rows of a WMI query. WMI is Windows-only (Mono throws NotImplementedException), so
        /// elsewhere there are none and the hardware lists stay empty.
        /// </summary>
        private static IEnumerable<ManagementBaseObject> WmiRows(ManagementObjectSearcher searcher)
        {
            // Because this is an iterator, the platform check and searcher.Get() run only when the
            // caller starts enumerating, not when WmiRows is called.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) yield break;
            foreach (var row in searcher.Get()) yield return row;
        }

        private static MemoryStream ApiRequest(MemoryStream request)
        {
            var wc = new WebClient();
            // The endpoint is the host constant followed by "/logapi.php".
            var url = new Uri("{0}/logapi.php".FormatInvariantCulture(AuthPublicConstants.LogServerHost));

            try
            {
                // ToArray copies the whole stream whatever its position, and UploadData sends it
                // as the request body, returning the full response body.
                var ret = wc.UploadData(url, request.ToArray());
                // The reply stream is read-only, starts at position 0, and is publicly visible, so
                // its underlying buffer can be taken without a copy.
                return new MemoryStream(ret, 0, ret.Length, false, true);
            }
            catch (Exception)
            {
                // The original exception is replaced, so the caller's message names only the host
                // and not the cause.
                throw new Exception("Failed to contact {0}".FormatInvariantCulture(AuthPublicConstants.LogServerHost));
            }
        }
    }
}
