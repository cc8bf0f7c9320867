// Stand-in for the game's crash-log server, AuthPublicConstants.LogServerHost + "/logapi.php", on
// 127.0.0.1. Request: LogApiVersion, "save_logs", then the zip of the logs as a sub-stream (an
// unsigned VLQ byte count, then the bytes). Reply: LogApiVersion, then "result.ok" once the zip is
// stored in the server's folder, or an error code of LogApiErrors: a zip that does not open gets
// "error.save.invalidarchive", one that can't be stored "error.save.failed".
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Dornenor.Services
{
    public sealed class LogServer : HttpStandIn
    {
        public const string ApiVersion = "Dornenor.Log.Api.1";

        private readonly string _folder;

        public LogServer(int port, string folder) : base(port, "/logapi.php", ApiVersion, "crash-log stand-in")
        {
            _folder = folder;
        }

        public override void Start()
        {
            Directory.CreateDirectory(_folder);
            base.Start();
        }

        protected override string AnswerRequest(Stream request)
        {
            return Answer(request, _folder);
        }

        /// <summary>The result code for one request; a readable zip is stored in folder first.</summary>
        public static string Answer(Stream request, string folder)
        {
            byte[] zip;
            try
            {
                if (Wire.ReadString(request) != ApiVersion || Wire.ReadString(request) != "save_logs")
                    return "error.generic";
                var length = Wire.ReadVlqu(request);
                if (length > (ulong)(request.Length - request.Position))
                    return "error.save.invalidarchive";
                zip = new byte[length];
                request.Read(zip, 0, zip.Length);
            }
            catch (Exception)
            {
                return "error.generic";
            }
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                        using (var data = entry.Open())
                            data.CopyTo(Stream.Null);
                }
            }
            catch (Exception)
            {
                return "error.save.invalidarchive";
            }
            try
            {
                var name = "crashlogs_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".zip";
                File.WriteAllBytes(Path.Combine(folder, name), zip);
            }
            catch (Exception)
            {
                return "error.save.failed";
            }
            return "result.ok";
        }
    }
}
