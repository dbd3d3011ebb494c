/*
 * Talks to the HTTP API by building GET query strings from the configured address, a method name
 * and parameters, then deserializing the JSON reply into ApiResponse. Authentication hashes the
 * password, and HashedAuthentication adds the MAC, system GUID and a fixed scope before calling
 * the array overload of Send. Every Send overload catches any exception, traces and logs it, and
 * returns a fresh ApiResponse, so callers see Success false and RespCode 0 instead of an
 * exception. GetContent fetches raw text asynchronously and gives an empty string on failure.
 */
using System;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Api;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;
using Newtonsoft.Json;
using Launcher.External;
using System.Threading.Tasks;
using System.Text;
using System.Diagnostics;

namespace Launcher.Internal.Model.Api
{
    public class Api
    {
        /// <summary>
        /// Read from application settings on each access, so a changed setting applies to the next
        /// request.
        /// </summary>
        private static string HttpApiAddress => Properties.Settings.Default.ApiAddress;

        #region ApiMethodEnum
        /// <summary>
        /// Member names are sent verbatim as the method query value through EnumName, so renaming a
        /// member changes the request. For example, auth produces ?method=auth.
        /// </summary>
        public enum ApiMethod
        {
            getStationsOnline,
            getTokenStatus,
            getTrainsOnline,
            getUserGroupsList,
            auth,
            getLauncherBackgrounds,
            getLauncherReleases,
            getSimulatorReleases
        }
        #endregion

        /// <summary>
        /// Authenticates the user with a password hashed on the client side
        /// </summary>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        internal static ApiResponse Authentication(string login, string password)
        {
            // The hash input is the login, lowercased and trimmed, followed by the untrimmed
            // password. For login " Bob" and password "x", SHA1 runs over "bobx" and its result
            // then passes through Rot13.
            return HashedAuthentication(login, Utility.Rot13(Utility.SHA1HashStringForUTF8String(login.ToLower().Trim() + password)));
        }

        internal static ApiResponse HashedAuthentication(string login, string hashedPassword)
        {
            // These names pair by index with the values array below, so both arrays must keep the
            // same order and length.
            var parameters = new[]
            {
                "username", "password", "mac", "uuid", "scope"
            };

            var values = new[]
            {
                login, hashedPassword, Utility.GetMac(), Utility.GetSystemGuid(), "td2"
            };

            return Send(ApiMethod.auth, parameters, values);
        }


        /// <summary>
        ///     Sends GET request to method target
        /// </summary>
        /// <param name="apiMethod"></param>
        /// <returns></returns>
        internal static ApiResponse Send(ApiMethod apiMethod)
        {
            // Stays the default instance, with Success false, RespCode 0 and Message null,
            // whenever the request or deserialization throws.
            var toReturn = new ApiResponse();
            try
            {
                using (var webClient = new XWebClient {Encoding = Encoding.UTF8})
                {
                    toReturn = JsonConvert.DeserializeObject<ApiResponse>(
                        webClient.DownloadString(
                            HttpApiAddress + "?method=" + apiMethod.EnumName()));
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(string.Format("{0}", e.Data));

                ProgramController.Log(e.ToString(), LogType.Exception);
            }

            return toReturn;
        }

        /// <summary>
        ///     Sends GET request to method target with given parameter
        /// </summary>
        /// <param name="apiMethod"></param>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static ApiResponse Send(ApiMethod apiMethod, string parameter, string value)
        {
            var toReturn = new ApiResponse();
            try
            {
                using (var webClient = new XWebClient {Encoding = Encoding.UTF8})
                {
                    // Unlike the array overload, parameter and value are appended without
                    // escaping, so callers must pass text that is already valid in a query string.
                    string link = HttpApiAddress + "?method=" + apiMethod.EnumName() + "&" + parameter + "=" + value;
                    
                    toReturn = JsonConvert.DeserializeObject<ApiResponse>(
                        webClient.DownloadString(
                            link
                            ));
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(string.Format("{0}", e.Data));

                ProgramController.Log(e.ToString(), LogType.Exception);
            }

            return toReturn;
        }

        /// <summary>
        ///     Sends GET request to method with given parameters in pack
        /// </summary>
        /// <param name="apiMethod"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        internal static ApiResponse Send(ApiMethod apiMethod, string[] parameters, string[] values)
        {
            // Variable with response
            var toReturn = new ApiResponse();
            try
            {
                var postData = string.Empty;
                // Each pair becomes &name=value. For parameters {a, b} and values {1, null}, the
                // suffix is &a=1&b=. A values array shorter than parameters throws inside the try
                // and yields the default response.
                for (var i = 0; i < parameters.Length; i++)
                {
                    postData += "&" + parameters[i] + "=" + Uri.EscapeDataString(values[i] ?? string.Empty);
                }
                using (var webClient = new XWebClient {Encoding = Encoding.UTF8})
                {
                    toReturn = JsonConvert.DeserializeObject<ApiResponse>(
                        webClient.DownloadString(
                            HttpApiAddress + "?method=" + apiMethod.EnumName() + postData
                            ));
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(string.Format("{0}", e.Data));

                ProgramController.Log(e.ToString(), LogType.Exception);
            }

            return toReturn;
        }
        /// <summary>
        /// Returns the downloaded text, or an empty string if the URL is malformed or the download
        /// fails, since both throw inside the try.
        /// </summary>
        internal static async Task<string> GetContent(string url)
        {
            var response = string.Empty;
            
            try
            {
                using (var webClient = new XWebClient())
                {
                    response = await webClient.DownloadStringTaskAsync(new Uri(url));

                    return response;
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(String.Format("{0}",e.Data));

                ProgramController.Log(e.ToString(), LogType.Exception);
            }


            return response;
        }
    }
}
