/*
 * Gathers a crash report and uploads it: user details and WMI hardware rows go into one blob,
 * which is written as JSON into an in-memory zip alongside crash logs and trace files from the
 * game's bin folder. The zip is framed with an API version and a command string and POSTed by
 * ApiRequest, whose reply must echo the same version and carry a result code. Only files that made
 * it into the zip are deleted, and only after a successful reply. HasCrashlogsToSend lets a caller
 * check first whether any .crash file is waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using Lansatia.Base;
using Dornenor.Auth;

namespace Dornenor.SteamLauncher {
	internal class CrashLogClient {
		
		/// <summary>
		/// Returns true only when the server replies "result.ok" and every sent file is then
		/// deleted; otherwise it returns false with a message in error, which stays empty on
		/// success. Exceptions never escape: the outer catch turns them into error text, so a
		/// delete that throws after a good upload still reports false.
		/// </summary>
		public static bool SendCrashLogs(Blob userInfo, string gameStorageLocation, out string error) {
			error = "";

			try {
				// The root holds two children, "user" copied from userInfo and "hardware" filled
				// below; the whole tree becomes loginfo.txt in the zip.
				var rootBlob = BlobAllocator.Blob(true);
				rootBlob.FetchBlob("user").MergeFrom(userInfo, false);

				var hardwareBlob = rootBlob.FetchBlob("hardware");
				// One query object and one searcher are reused for all six WMI classes; each later
				// section changes QueryString and assigns the query back to searcher.Query before
				// iterating.
				var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
				var searcher = new ManagementObjectSearcher(query);
				
				var osInfo = hardwareBlob.FetchList("osInfo");
				// Each WMI row becomes one list entry with its fields stored as strings; an absent
				// property is written as the literal text "null", so every entry in a section
				// carries the same keys.
				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Caption"] != null ? current["Caption"].ToString() : "null");
					blob.SetString("version", current["Version"] != null ? current["Version"].ToString() : "null");
					blob.SetString("edition", current["OperatingSystemSKU"] != null ? current["OperatingSystemSKU"].ToString() : "null");
					blob.SetString("architecture", current["OSArchitecture"] != null ? current["OSArchitecture"].ToString() : "null");
					blob.SetString("servicePackVersion", current["CSDVersion"] != null ? current["CSDVersion"].ToString() : "null");
					blob.SetString("servicePackMajor", current["ServicePackMajorVersion"] != null ? current["ServicePackMajorVersion"].ToString() : "null");
					blob.SetString("servicePackMinor", current["ServicePackMinorVersion"] != null ? current["ServicePackMinorVersion"].ToString() : "null");
					blob.SetString("language", current["OSLanguage"] != null ? current["OSLanguage"].ToString() : "null");
					blob.SetString("timeZone", current["CurrentTimeZone"] != null ? current["CurrentTimeZone"].ToString() : "null");
					blob.SetString("drive", current["SystemDrive"] != null ? current["SystemDrive"].ToString() : "null");
					
					osInfo.Add(listEntry);
				}
				
				// On platforms other than Windows NT, WmiRows yields no rows, so this and every
				// other hardware list is left empty.
				query.QueryString = "SELECT * FROM Win32_PhysicalMemory";
				searcher.Query = query;
				var memoryInfo = hardwareBlob.FetchList("memoryInfo");

				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Name"] != null ? current["Name"].ToString() : "null");
					blob.SetString("manufacturer", current["Manufacturer"] != null ? current["Manufacturer"].ToString() : "null");
					blob.SetString("totalCapacity", current["Capacity"] != null ? current["Capacity"].ToString() : "null");
					
					memoryInfo.Add(listEntry);
				}
				
				query.QueryString = "SELECT * FROM Win32_Processor";
				searcher.Query = query;
				var cpuInfo = hardwareBlob.FetchList("cpuInfo");

				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Name"] != null ? current["Name"].ToString() : "null");
					blob.SetString("family", current["Family"] != null ? current["Family"].ToString() : "null");
					blob.SetString("manufacturer", current["Manufacturer"] != null ? current["Manufacturer"].ToString() : "null");
					blob.SetString("architecture", current["Architecture"] != null ? current["Architecture"].ToString() : "null");
					blob.SetString("clockSpeed", current["CurrentClockSpeed"] != null ? current["CurrentClockSpeed"].ToString() : "null");
					blob.SetString("coreCount", current["NumberOfCores"] != null ? current["NumberOfCores"].ToString() : "null");
					
					cpuInfo.Add(listEntry);
				}
				
				query.QueryString = "SELECT * FROM Win32_DiskDrive";
				searcher.Query = query;
				var diskInfo = hardwareBlob.FetchList("diskInfo");

				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Name"] != null ? current["Name"].ToString() : "null");
					blob.SetString("model", current["Model"] != null ? current["Model"].ToString() : "null");
					blob.SetString("manufacturer", current["Manufacturer"] != null ? current["Manufacturer"].ToString() : "null");
					blob.SetString("size", current["Size"] != null ? current["Size"].ToString() : "null");
					
					diskInfo.Add(listEntry);
				}

				query.QueryString = "SELECT * FROM Win32_SoundDevice";
				searcher.Query = query;
				var soundInfo = hardwareBlob.FetchList("soundInfo");

				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Name"] != null ? current["Name"].ToString() : "null");
					blob.SetString("productName", current["ProductName"] != null ? current["ProductName"].ToString() : "null");
					blob.SetString("manufacturer", current["Manufacturer"] != null ? current["Manufacturer"].ToString() : "null");
					blob.SetString("errorCode", current["ConfigManagerErrorCode"] != null ? current["ConfigManagerErrorCode"].ToString() : "null");

					soundInfo.Add(listEntry);
				}

				query.QueryString = "SELECT * FROM Win32_VideoController";
				searcher.Query = query;
				var gpuInfo = hardwareBlob.FetchList("gpuInfo");

				foreach (ManagementObject current in WmiRows(searcher)) {
					var listEntry = BlobAllocator.ListEntry();
					var blob = listEntry.Blob();
					blob.SetString("name", current["Name"] != null ? current["Name"].ToString() : "null");
					blob.SetString("ram", current["AdapterRAM"] != null ? current["AdapterRAM"].ToString() : "null");
					blob.SetString("errorCode", current["ConfigManagerErrorCode"] != null ? current["ConfigManagerErrorCode"].ToString() : "null");
					blob.SetString("bitsPerPixel", current["CurrentBitsPerPixel"] != null ? current["CurrentBitsPerPixel"].ToString() : "null");
					blob.SetString("horizontalResolution", current["CurrentHorizontalResolution"] != null ? current["CurrentHorizontalResolution"].ToString() : "null");
					blob.SetString("verticalResolution", current["CurrentVerticalResolution"] != null ? current["CurrentVerticalResolution"].ToString() : "null");
					blob.SetString("colorCount", current["CurrentNumberOfColors"] != null ? current["CurrentNumberOfColors"].ToString() : "null");
					blob.SetString("refreshRate", current["CurrentRefreshRate"] != null ? current["CurrentRefreshRate"].ToString() : "null");
					blob.SetString("driverVersion", current["DriverVersion"] != null ? current["DriverVersion"].ToString() : "null");
					blob.SetString("displayDriver", current["InstalledDisplayDrivers"] != null ? current["InstalledDisplayDrivers"].ToString() : "null");
					blob.SetString("videoArchitecture", current["VideoArchitecture"] != null ? current["VideoArchitecture"].ToString() : "null");
					blob.SetString("videoMemoryType", current["VideoMemoryType"] != null ? current["VideoMemoryType"].ToString() : "null");
					blob.SetString("videoMode", current["VideoModeDescription"] != null ? current["VideoModeDescription"].ToString() : "null");

					gpuInfo.Add(listEntry);
				}

				// files holds every candidate path, while sent holds only those actually copied
				// into the zip; only the paths in sent are deleted later.
				var files = new List<string>();
				var sent = new List<string>();
				using (var memoryStream = new MemoryStream()) {
					// leaveOpen is true so memoryStream survives disposing the archive; that
					// disposal completes the zip, and only after it is memoryStream read back for
					// the request.
					using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true)) {
						// Make loginfo entry in zipfile
						{
							var loginfo = zipArchive.CreateEntry("loginfo.txt");

							using (var entryStream = loginfo.Open())
							using (var loginInfoStream = new MemoryStream()) {
								// The JSON is written to a separate stream and rewound to position
								// 0, otherwise the copy would start at its end and write nothing.
								rootBlob.SaveJsonStream(loginInfoStream);
								loginInfoStream.Seek(0, SeekOrigin.Begin);
								
								loginInfoStream.EfficientCopyTo(entryStream);
							}
						}

						// Everything under bin\crashlogs is collected, with any extension and from
						// all subfolders; a missing or unreadable folder leaves the list
						// unchanged.
						var crashLogFolder = PathFacade.Combine(gameStorageLocation, @"bin\crashlogs");
						// Make crash logs entries in zip file
						{
							try {
								if (PathFacade.DirectoryExists(crashLogFolder)) {
									files.AddRange(PathFacade.DirectoryGetFiles(crashLogFolder, "*.*", SearchOption.AllDirectories));
								}
							} catch { }
						}

						var logFolder = PathFacade.Combine(gameStorageLocation, "bin");
						try {
							if (PathFacade.DirectoryExists(logFolder)) {
								// Only top-level *.staxeltrace files are taken from bin itself, so
								// subfolders such as crashlogs are not searched a second time.
								files.AddRange(PathFacade.DirectoryGetFiles(logFolder, "*.staxeltrace", SearchOption.TopDirectoryOnly));
							}
						} catch { }

						// Iterates a copy because oversized files are removed from files inside
						// the loop. A file that cannot be named, opened or read is skipped
						// silently, is never added to sent and so stays on disk.
						foreach (var file in files.ToArray()) {
							try {
								var fileName = PathFacade.GetFileName(file);
								if (fileName == null) {
									continue;
								}

								// Logs larger than 1MB are only added while the zip file is still below 1MB
								if (new FileInfo(file).Length > 1000000) {
									if (memoryStream.Length > 1000000) {
										files.Remove(file);
										continue;
									}
								}
								
								
								// Entries are named from "logs" and the bare file name, so the
								// source subfolder is not kept in the zip.
								var entryName = PathFacade.Combine("logs", fileName);
								using (var entryStream = zipArchive.CreateEntry(entryName).Open())
								using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
									fileStream.EfficientCopyTo(entryStream);
								}

								sent.Add(file);
							} catch {
								// ignore
							}
						}
					}

					// Request layout: the API version string, the command "save_logs", then the
					// finished zip; the zip is rewound first so all of it is written, and the
					// request is rewound before sending.
					var request = new MemoryStream();
					request.WriteString(AuthPublicConstants.LogApiVersion);
					request.WriteString("save_logs");

					memoryStream.Seek(0, SeekOrigin.Begin);
					request.WriteSubStream(memoryStream);

					request.Seek(0, SeekOrigin.Begin);

					MemoryStream response;
					try {
						// A transport failure returns false with ApiRequest's message and deletes
						// nothing, so the logs remain for a later attempt.
						response = ApiRequest(request);
					} catch (Exception e) {
						error = e.Message;
						return false;
					}

					// The reply must begin with the same LogApiVersion before its result string is
					// read; any other value is reported as an outdated launcher.
					if (response.ReadString() != AuthPublicConstants.LogApiVersion) {
						error = "Launcher version mismatch, please download the most recent version of the launcher.";
						return false;
					}

					var result = response.ReadString();
					if (result != "result.ok") {
						// Known result codes map to messages through LogApiErrors; an unmapped
						// code such as "x" yields "Unknown error: x".
						if (!AuthPublicConstants.LogApiErrors.TryGetValue(result, out error)) {
							error = "Unknown error: " + result;
						}

						return false;
					}
				}

				// Logs are deleted only after the server answered "result.ok", so a failed upload
				// keeps them for the next attempt.
				foreach (var file in sent) File.Delete(file);
			} catch (Exception e) {
				error = e.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The rows of a WMI query. WMI is Windows-only (Mono throws NotImplementedException), so
		/// elsewhere there are none and the hardware lists stay empty.
		/// </summary>
		private static IEnumerable<ManagementBaseObject> WmiRows(ManagementObjectSearcher searcher) {
			if (Environment.OSVersion.Platform != PlatformID.Win32NT) yield break;
			// Rows are yielded lazily, so the query currently set on the searcher runs only when
			// the caller's foreach starts.
			foreach (var row in searcher.Get()) yield return row;
		}

		/// <summary>
		/// POSTs the whole request buffer to logapi.php on the log server host and wraps the reply
		/// bytes in a read-only MemoryStream. Any failure, network or HTTP status, is rethrown as
		/// one "Failed to contact" exception naming the host, so the original message is not passed
		/// on.
		/// </summary>
		static MemoryStream ApiRequest(MemoryStream request) {
			var webClient = new WebClient();
			var uri = new Uri("{0}/logapi.php".FormatInvariantCulture(AuthPublicConstants.LogServerHost));
			try {
				var response = webClient.UploadData(uri, "POST", request.ToArray());
				return new MemoryStream(response, 0, response.Length, false, true);
			} catch (Exception) {
				throw new Exception("Failed to contact {0}".FormatInvariantCulture(AuthPublicConstants.LogServerHost));
			}
		}

		/// <summary>
		/// Returns true as soon as one *.crash file is found anywhere under bin\crashlogs; files
		/// with other extensions and the bin-level trace files that SendCrashLogs also uploads do
		/// not count. A missing folder gives false.
		/// </summary>
		public static bool HasCrashlogsToSend(string gameStorageLocation) {
			var crashLogFolder = PathFacade.Combine(gameStorageLocation, @"bin\crashlogs");
			if (PathFacade.DirectoryExists(crashLogFolder)) {
				foreach (var file in PathFacade.DirectoryGetFiles(crashLogFolder, "*.crash", SearchOption.AllDirectories)) {
					var fileName = PathFacade.GetFileName(file);
					if (fileName == null) {
						continue;
					}
					return true;
				}
			}
			return false;
		}
	}
}
