// Stand-in for the simulator's servers (web API, download mirrors, news feed), which are not rebuilt:
// it answers the launcher's requests from its data folder, on HttpListener. URLs come from the prefix
// it listens on, hashes from the files it serves. Start: ApiServer.exe [prefix] [data folder].
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// The simulator's web API, file mirrors and news feed, answered from a data folder
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private const int MaximumFailedAttempts = 5;

        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly string dataFolder;
        private readonly JObject data;
        private readonly byte[] simulator;
        private readonly Dictionary<string, byte[]> archives = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();
        private readonly Dictionary<string, int> failedAttempts = new Dictionary<string, int>();

        public ApiServer(string prefix, string dataFolder)
        {
            this.prefix = prefix;
            this.dataFolder = dataFolder;
            this.data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "api.json")));
            this.simulator = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrainDriver2.exe"));
            foreach (var release in this.data["Releases"])
            {
                using (var stream = new MemoryStream())
                {
                    using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                    using (var entry = zip.CreateEntry("TrainDriver2.exe").Open())
                        entry.Write(this.simulator, 0, this.simulator.Length);
                    this.archives[$"{release["Version"]}.zip"] = stream.ToArray();
                }
            }
            this.listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            var dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (var server = new ApiServer(prefix, dataFolder))
            {
                server.Start();
                Console.WriteLine($"ApiServer listening on {prefix}, data from {dataFolder}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            this.listener.Start();
            Task.Run(async () =>
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await this.listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => this.Answer(context));
                }
            });
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(new Uri(this.prefix).AbsolutePath.Length));
                var body = path.Length == 0
                    ? Encoding.UTF8.GetBytes(this.Call(context.Request.QueryString))
                    : this.ServedFile(path);
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// files/NAME.exe: the simulator stand-in (also the launcher's installer); files/VERSION.zip: the release
        /// archive; files/NAME and download/VERSION/PATH: the data folder; feed/: the news feed
        /// </summary>
        private byte[] ServedFile(string path)
        {
            if (path.TrimEnd('/') == "feed") return File.ReadAllBytes(Path.Combine(this.dataFolder, "feed.xml"));
            if (path.StartsWith("files/") && path.EndsWith(".exe")) return this.simulator;
            if (path.StartsWith("files/") && this.archives.TryGetValue(path.Substring(6), out var archive)) return archive;
            var file = this.DataFile(path);
            return (path.StartsWith("files/") || path.StartsWith("download/")) && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private string DataFile(string path)
        {
            return Path.Combine(this.dataFolder, path);
        }

        private string Call(NameValueCollection query)
        {
            switch (query["method"])
            {
                case "auth":
                    return this.Authentication(query["username"] ?? string.Empty, query["password"] ?? string.Empty);
                case "getTokenStatus":
                    return Response(true, this.Account(query["token"]) != null ? 10 : 14, null);
                case "getUserGroupsList":
                    var account = this.Account(query["token"]);
                    return account != null ? Response(true, 10, account["Groups"]) : Response(false, 13, null);
                case "getStationsOnline":
                    return Response(true, 10, this.data["Stations"]);
                case "getTrainsOnline":
                    return Response(true, 10, this.data["Trains"]);
                case "getLauncherReleases":
                    var launcher = (JObject)this.data["Launcher"].DeepClone();
                    foreach (var mirror in launcher["Mirrors"])
                        mirror["Url"] = $"{this.prefix}files/{mirror["File"]}";
                    return Response(true, 10, launcher);
                case "getSimulatorReleases":
                    return Response(true, 10, new JArray(this.data["Releases"].Select(this.Release)));
                case "getLauncherBackgrounds":
                    var backgrounds = (JArray)this.data["Backgrounds"].DeepClone();
                    foreach (var background in backgrounds)
                    {
                        background["Url"] = $"{this.prefix}files/{background["File"]}";
                        background["CrcHash"] = Md5(this.DataFile($"files/{background["File"]}"));
                    }
                    return Response(true, 10, backgrounds);
                default:
                    return Response(false, 11, null);
            }
        }

        private JToken Release(JToken data)
        {
            var release = data.DeepClone();
            var version = (string)release["Version"];
            var crc32 = System.IO.Hashing.Crc32.Hash(this.archives[$"{version}.zip"]);
            Array.Reverse(crc32);
            release["CrcHash"] = string.Concat(crc32.Select(b => b.ToString("x2")));
            foreach (var mirror in release["Mirrors"])
                mirror["Url"] = $"{this.prefix}files/{version}.zip?mirror={mirror["Name"]}";
            foreach (var file in release["Files"])
                file["FileCrc32Hash"] = Md5(this.DataFile($"download/{version}/{file["FilePath"]}"));
            return release;
        }

        /// <summary>
        /// The password arrives as Rot13(SHA-1 hex(lower(trim(login)) + password))
        /// </summary>
        private string Authentication(string login, string password)
        {
            var key = login.ToLower().Trim();
            lock (this.failedAttempts)
            {
                this.failedAttempts.TryGetValue(key, out var failures);
                if (failures >= MaximumFailedAttempts) return Response(false, 17, null);

                var account = this.data["Accounts"].FirstOrDefault(a => ((string)a["Login"]).ToLower() == key);
                if (account == null) return Response(false, 15, null);
                if ((bool)account["Banned"]) return Response(false, 19, null);

                using (var sha1 = SHA1.Create())
                {
                    var hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(key + account["Password"])).Select(b => b.ToString("x2")));
                    if (Rot13(hash) != password)
                    {
                        this.failedAttempts[key] = failures + 1;
                        return Response(false, 14, null);
                    }
                }

                var token = Guid.NewGuid().ToString("N");
                lock (this.tokens) this.tokens[token] = (JObject)account;
                return Response(true, 10, token);
            }
        }

        private JObject Account(string token)
        {
            lock (this.tokens) return token != null && this.tokens.TryGetValue(token, out var account) ? account : null;
        }

        private static string Rot13(string value)
        {
            return new string(value.Select(c => char.IsLetter(c) ? (char)((char.IsUpper(c) ? 'A' : 'a') + (char.ToLower(c) - 'a' + 13) % 26) : c).ToArray());
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
        }

        private static string Response(bool success, int code, object message)
        {
            return JsonConvert.SerializeObject(new { Success = success, RespCode = code, Message = message });
        }
    }
}
