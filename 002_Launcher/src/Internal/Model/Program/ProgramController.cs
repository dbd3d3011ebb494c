/*
 * Holds the launcher's static shared state and the operations on it: the known simulator versions,
 * background images, running simulator processes, the current user and launcher release data.
 * Folder paths are built under the user's Documents folder, named by the executable's company
 * name, and logs are appended there as daily text files. Server data arrives through Api.Api.Send
 * as JSON and is merged into the static lists. Installed versions should be loaded from settings
 * before remote releases are merged, because loading replaces the list. LaunchSimulator builds the
 * command line from the user state, checks the token with the server, and keeps SimulatorProcesses
 * in step with process start and exit.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using Launcher.External;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Api;
using Launcher.Internal.Model.Types;
using Image = Launcher.Internal.Model.Types.Image;

namespace Launcher.Internal.Model.Program
{
    /// <summary>
    /// Launcher business logic, core, run simulator engine
    /// </summary>
    public class ProgramController
    {
        /// <summary>
        /// Releases country code list
        /// </summary>
        public static readonly string[] RegionShortcutNames = { "eu", "cae", "usw", "us", "ru" };
        /// <summary>
        /// Simulator EXE name
        /// </summary>
        public static readonly string SimulatorExeName = "TrainDriver2.exe";
        /// <summary>
        /// List of simulator versions
        /// </summary>
        public static List<Simulator> Simulators = new List<Simulator>();
        /// <summary>
        /// List of downloaded background images;
        /// </summary>
        public static List<Image> ImageList = new List<Image>();
        /// <summary>
        /// Selected background image
        /// </summary>
        public static Image SelectedImage;
        /// <summary>
        /// List of running simulator processes
        /// </summary>
        public static List<SimProcess> SimulatorProcesses = new List<SimProcess>();
        /// <summary>
        /// Core object
        /// </summary>
        public static Types.Launcher LauncherRelease = new Types.Launcher();
        /// <summary>
        /// User object
        /// </summary>
        public static User User = new User();
        /// <summary>
        /// Launcher executing assembly
        /// </summary>
        public static Assembly LauncherExecutingAssembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Launcher entry assembly
        /// </summary>
        public static Assembly LauncherEntryAssembly = Assembly.GetEntryAssembly();
        /// <summary>
        /// Launcher assembly name
        /// </summary>
        public static AssemblyName LauncherAssemblyName = LauncherExecutingAssembly.GetName();
        /// <summary>
        /// Launcher version
        /// </summary>
        public static readonly Version LauncherVersion = LauncherAssemblyName.Version;
        /// <summary>
        /// Path to Launcher directory
        /// </summary>
        public static readonly string LauncherDirectoryPath = Path.GetDirectoryName(LauncherExecutingAssembly.Location);
        
        /// <summary>
        /// CompanyName from this file's version resource names the root data folder used by every
        /// path helper below.
        /// </summary>
        public static readonly FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(LauncherExecutingAssembly.Location);
        /// <summary>
        /// Boolean type variable to check administration privilege
        /// </summary>
        public static bool IsElevated;

        /// <summary>
        /// Path to program data directory in user documents
        /// </summary> 
        public static string ProgramDataDirectory()
        {
            // Resolves to Documents\<CompanyName>. Nothing here creates the folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), VersionInfo.CompanyName);
        }
        
        public static string ProgramDataDirectory(string folderName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), VersionInfo.CompanyName , folderName);
        }
        
        
        /// <summary>
        /// Path to images directory
        /// </summary> 
        public static string ImagesDirectory()
        {
            // Resolves to Documents\<CompanyName>\Launcher\Images.
            return Path.Combine(ProgramDataDirectory("Launcher"), "Images");
        }
        
        /// <summary>
        /// Path to log directory
        /// </summary> 
        public static string LogsDirectory()
        {
            return Path.Combine(ProgramDataDirectory("Launcher"), "Logs");
        }
        
        /// <summary>
        /// Path to Simulator userfiles directory
        /// </summary> 
        public static string SimulatorUserFiles()
        {
            // This folder is also the base directory for "gamepack" files in
            // DownloadController.CheckFilesIntegration.
            return ProgramDataDirectory("TrainDriver2");
        }

        /// <summary>
        /// Simple method to append records to the daily log file
        /// </summary> 
        public static void Log(string log)
        {
            Log(log, LogType.None, null);
        }
        
        /// <summary>
        /// Simple method to append records to the daily log file
        /// </summary>
        public static void Log(string log, LogType logType)
        {
            Log(log, logType, null);
        }
        
        /// <summary>
        /// Simple method to append records to the daily log file
        /// </summary>
        public static void Log(string log, object data)
        {
            Log(log, LogType.None, data);
        }

        /// <summary>
        /// Simple method to append records to the daily log file
        /// </summary>
        /// <param name="log">log content</param>
        /// <param name="logType">log type</param>
        /// <param name="data">serialization to json object</param>
        public static void Log(string log, LogType logType, object data)
        {
            // A record looks like "[timestamp] [Exception] message {json}". The data part is a
            // JSON serialization of the object, or empty when data is null. Each record ends with
            // a newline.
            string record = $"[{DateTime.Now}] [{logType}] {log} {(data != null ? JsonConvert.SerializeObject(data) : string.Empty)}{Environment.NewLine}";
            Directory.CreateDirectory(LogsDirectory());
            // The file name uses the local date at write time, so records after midnight go into a
            // new Log_yyyy-MM-dd.txt. The directory is created on every call, which does nothing
            // when it already exists.
            File.AppendAllText(Path.Combine(LogsDirectory(), $"Log_{DateTime.Now:yyyy-MM-dd}.txt"), record);
        }

        /// <summary>
        /// Check if launcher has an internet connection
        /// </summary>
        public static bool IsConnectionAvailable { get; set; }

        /// <summary>
        /// Check if launcher is elevated
        /// </summary>
        public static bool IsAdministrator()
        {
            var id = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(id);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// Running simulator process
        /// </summary>
        public void LaunchSimulator()
        {
            // Launching needs exactly one usable default. Without any simulator flagged as
            // default, the user is told no version is downloaded.
            if (!Simulators.Any(x => x.IsDefault.Equals(true)))
            {
                CustomMessageBox.Show(Application.Current.FindResource("NoDownloadVersions")?.ToString());
                return;
            }

            // A second instance starts only if the user answers Yes to the confirmation dialog.
            if (SimulatorProcesses.Count > 0)
                if (ShowDialog("MoreThenOneSimulatorInstance", "Information", MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                    return;

            Simulator defaultSimulator = Simulators.First(x => x.IsDefault.Equals(true));
            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = defaultSimulator.Path,
                WorkingDirectory = Directory.GetParent(defaultSimulator.Path).ToString(),
                ErrorDialog = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                Verb = "runas"
            };

            var args = new Dictionary<string, string>();
            // Online arguments require all three conditions: a logged-in user, a token the server
            // reports as Active (this check makes a network request), and an active release. In
            // every other case the simulator starts with -offlineMode.
            if (User.Logged && IsValidAccessToken() == TokenStatus.Active && defaultSimulator.Release.Active)
            {
                args.Add("-token", User.Token);
                args.Add("-username", User.Login);
                if(User.PrivateSessionPassword.NotEmpty()) args.Add("-privateSession", User.PrivateSessionPassword ?? string.Empty);
            }
            else
            {
                args.Add("-offlineMode", string.Empty);
            }

            if (!User.ShowIntro)
                args.Add("-noIntro", string.Empty);

            args.Add("-language", User.Language);

            // Flags with an empty value are written bare, and the others as key plus quoted value,
            // each with a leading space. Example: " -token abc -username name -language en".
            string arguments = string.Empty;
            foreach (KeyValuePair<string, string> arg in args)
            {
                if (string.IsNullOrEmpty(arg.Value)) arguments += $" {arg.Key}";
                else arguments += $" {arg.Key} {QuoteArgument(arg.Value)}";
            }
            processInfo.Arguments = arguments;
            var simulatorProcess = new Process
            {
                StartInfo = processInfo,
                EnableRaisingEvents = true
            };
            // EnableRaisingEvents is required for Exited to fire. The handler finds this process's
            // entry with Single and removes it, so each Process must appear in the list exactly
            // once.
            simulatorProcess.Exited += delegate(object s, EventArgs e)
            {
                SimProcess simProcess = SimulatorProcesses.Single(x => x.Process.Equals(simulatorProcess));
                SimulatorProcesses.Remove(simProcess);
            };

            try
            {
                // The entry is added before Start so that both the Exited handler and the catch
                // block can find it.
                SimulatorProcesses.Add(new SimProcess(simulatorProcess, User.Token));
                simulatorProcess.Start();
                simulatorProcess.BeginErrorReadLine();
                simulatorProcess.BeginOutputReadLine();
            }
            catch (System.Exception ex)
            {
                CustomMessageBox.Show(ex.Message, Application.Current.FindResource("SomethingWrong")?.ToString());
                Trace.WriteLine($@"{ex.Data}");
                Log(ex.ToString(), LogType.Exception);

                SimProcess simProcess = SimulatorProcesses.Single(x => x.Process.Equals(simulatorProcess));
                SimulatorProcesses.Remove(simProcess);
            }
            finally
            {
                // Runs after both success and failure, so a logged-in user is authenticated again
                // on every launch attempt.
                if (User.Logged) User.Authentication();
            }
        }

        /// <summary>
        /// Quote a command line argument value when it holds whitespace or quotes
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Values with no space, tab or double quote are returned unchanged. Otherwise the
            // value is wrapped in quotes using the Windows command-line escaping rules.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return value;

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are held back until the next character is known. Before a quote they
                // are doubled and one more is added to escape the quote itself. Before any other
                // character they are written as they are. Example: a "b" becomes "a \"b\"".
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote. Example:
            // dir x\ becomes "dir x\\".
            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }
        
        
        /// <summary>
        /// Get Launcher background image from server
        /// </summary>
        public async void GetBackgroundImages()
        {
            // This is async void, so callers cannot await it or catch its exceptions. It returns
            // to them at the first await, which is the download.
            Directory.CreateDirectory(ImagesDirectory());
            var imagesResponse = Api.Api.Send(Api.Api.ApiMethod.getLauncherBackgrounds);
            if (!imagesResponse.Success) return;
            var downloadInfo = new Dictionary<string, string>();
            
            // The list is cleared only after a successful response. SelectedImage ends up as the
            // last image in that response.
            ImageList.Clear();
            
            foreach (var image in JArray.Parse(imagesResponse.Message.ToString()))
            {
                var model = JsonConvert.DeserializeObject<Image>(image.ToString());
                ImageList.Add(model);
                SelectedImage = model;
                // Files are named by their position in the response: the first image is
                // background0.jpg, the second background1.jpg, and so on. A file that exists and
                // matches the image's CrcHash is not downloaded again.
                var destinationPath = Path.Combine(ImagesDirectory(), $@"background{ImageList.Count-1}.jpg");
                if (File.Exists(destinationPath) && Md5Utils.FileMatched(destinationPath, model.CrcHash)) continue;
                downloadInfo.Add(model.Url, Path.Combine(ImagesDirectory(), $@"background{ImageList.Count-1}.jpg"));
            }
            
            await DownloadController.DownloadFilesAsync(downloadInfo, delegate { },  delegate {  });
        }


        /// <summary>
        /// Get server info
        /// </summary>
        public void GetServerInformation(out int trains, out int stations, int regionIndex = 0)
        {
            // Both counts start at 0. If the stations request fails, both stay 0. If only the
            // trains request fails, the station count is kept and trains stays 0.
            trains = 0;
            stations = 0;
            var stationsResponse = Api.Api.Send(Api.Api.ApiMethod.getStationsOnline);
            if (!stationsResponse.Success) return;
            foreach (var available in JArray.Parse(stationsResponse.Message.ToString()))
            {
                // An entry counts only when isOnline parses to 1 and its region equals the code at
                // regionIndex (index 0 is "eu"). A non-numeric isOnline makes int.Parse throw.
                if (int.Parse(available["isOnline"].ToString()) == 1 &&
                    available["region"].ToString().Equals(RegionShortcutNames[regionIndex]))
                {
                    ++stations;
                }
            }

            var trainResponse = Api.Api.Send(Api.Api.ApiMethod.getTrainsOnline);
            if (!trainResponse.Success) return;
            foreach (var available in JArray.Parse(trainResponse.Message.ToString()))
            {
                if (int.Parse(available["isOnline"].ToString()) == 1 &&
                    available["region"].ToString().Equals(RegionShortcutNames[regionIndex]))
                {
                    ++trains;
                }
            }
        }

        /// <summary>
        /// Get launcher release from server
        /// </summary>
        public void GetLauncherRelease()
        {
            var launcherReleasesResponse = Api.Api.Send(Api.Api.ApiMethod.getLauncherReleases);
            // On failure the previous LauncherRelease is kept unchanged.
            if (launcherReleasesResponse.Success) LauncherRelease = JsonConvert.DeserializeObject<Types.Launcher>(launcherReleasesResponse.Message.ToString());
        }


        /// <summary>
        /// Get simulator releases details from server
        /// </summary>
        public void GetSimulatorRemoteVersions()
        {
            var modelsResponse = Api.Api.Send(Api.Api.ApiMethod.getSimulatorReleases);
            if (!modelsResponse.Success) return;
            foreach (var model in JArray.Parse(modelsResponse.Message.ToString()))
            {
                // Each release is wrapped in a placeholder Simulator with empty path fields, so
                // only its Release and Version are meaningful.
                var simulator =
                    new Simulator(string.Empty, false, string.Empty, string.Empty)
                    {
                        Release = JsonConvert.DeserializeObject<Release>(model.ToString())
                    };

                // Mirrors are sorted by descending BalanceValue, so the heavier mirrors are tried
                // first in DownloadController.GetMirrorAddress's running sum.
                simulator.Release.Mirrors = simulator.Release.Mirrors.OrderByDescending(x => x.BalanceValue).ToList();

                // If a simulator with the same version is already known, such as an installed one,
                // only its Release is replaced and its local fields are kept. Otherwise the
                // placeholder is added with Version copied from the release.
                if (Simulators.Any(x => x.Version.Equals(simulator.Release.Version)))
                    Simulators.First(x => x.Version.Equals(simulator.Release.Version)).Release = simulator.Release;
                else
                {
                    simulator.Version = simulator.Release.Version;
                    Simulators.Add(simulator);
                }
            }
        }

        /// <summary>
        /// Loads the installed versions saved as JSON in settings and keeps only those whose
        /// Exist() is true. The list is cleared only when that setting is non-empty.
        /// </summary>
        public void GetSimulatorInstalledVersions()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.InstalledVersions))
            {
                Simulators.Clear();
                foreach (var jToken in JArray.Parse(Properties.Settings.Default.InstalledVersions))
                {   
                    var simulator = JsonConvert.DeserializeObject<Simulator>(jToken.ToString());
                    if (simulator.Exist()) Simulators.Add(simulator);
                }
            }
            // Distinct relies on Simulator's own equality. Assigning a new list means any code
            // holding the old Simulators reference no longer sees updates.
            Simulators = Simulators?.Distinct().ToList();
        }

        /// <summary>
        /// Check status of access token
        /// </summary>
        public TokenStatus IsValidAccessToken()
        {
            // An empty token returns Empty without a server call. A failed request returns Error.
            // A successful request returns Active only when RespCode is QuerySuccessful, and
            // Inactive for any other code.
            if (string.IsNullOrEmpty(User.Token)) return TokenStatus.Empty;
            
            ApiResponse authResponse = Api.Api.Send(Api.Api.ApiMethod.getTokenStatus, "token", User.Token);
            if (!authResponse.Success)
                return TokenStatus.Error;
            return authResponse.RespCode == (short)ApiResponseCode.QuerySuccessful ? TokenStatus.Active : TokenStatus.Inactive;
        }

        /// <summary>
        /// These are the results of IsValidAccessToken. LaunchSimulator passes credentials only for
        /// Active.
        /// </summary>
        public enum TokenStatus
        {
            Empty,
            Active,
            Inactive,
            Error,
        }
        
        /// <summary>
        /// Launcher message box dialog
        /// </summary>
        /// <param name="question">question</param>
        /// <param name="header">header</param>
        /// <param name="messageBoxButton">buttons</param>
        public static MessageBoxResult ShowDialog(string question, string header = "Information", MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            // question and header are resource keys, not display text. Both are looked up in
            // application resources before the dialog is shown.
            return CustomMessageBox.Show(Application.Current.FindResource(question)?.ToString(), Application.Current.FindResource(header)?.ToString(), messageBoxButton);
        }
    }
}
