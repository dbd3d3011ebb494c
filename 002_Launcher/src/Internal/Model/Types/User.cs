/*
 * Holds the launcher user's credentials, preferences and session state, and moves them between
 * Settings.Default, the server API and WPF resources. Authentication signs in through Api.Api,
 * stores the returned token and status, then fetches the user's group ids. LoadUserSettings and
 * SaveUserSettings copy fields to and from the settings store, and SetLanguage validates its value
 * against the Language enum. LoadUserLanguage relies on Language having been set first, since it
 * builds a resource path from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Api;
using Launcher.Internal.Model.Program;
using Launcher.Properties;
using Newtonsoft.Json;
using Launcher.External;

namespace Launcher.Internal.Model.Types;

public class User
{
    /// <summary>
    ///     String User Login.
    /// </summary>
    [JsonProperty] public string Login { get; private set; }

    /// <summary>
    ///     String user password.
    /// </summary>
    [JsonProperty] public string Password { get; private set; }

    /// <summary>
    ///     String installation path.
    /// </summary>
    [JsonProperty] public string InstallPath { get; private set; }

    /// <summary>
    ///     Is save user data.
    /// </summary>
    [JsonProperty] public bool SaveUserData { get; private set; }

    /// <summary>
    ///     Language.
    /// </summary>
    [JsonProperty] public string Language { get; private set; }

    /// <summary>
    ///     Private session password.
    /// </summary>
    public string PrivateSessionPassword { get; private set; }

    /// <summary>
    ///     Show intro.
    /// </summary>
    [JsonProperty] public bool ShowIntro { get; private set; }

    /// <summary>
    ///     Simulation version which user installed.
    /// </summary>
    [JsonProperty] public string InstalledVersions { get; set; } = string.Empty;

    /// <summary>
    ///     Is user logged properly.
    /// </summary>
    public bool Logged { get; set; }

    /// <summary>
    ///     Mac address from user PC.
    /// </summary>
    public string Mac { get; set; }

    public string Guid { get; set; }

    /// <summary>
    ///     Token for users.
    /// </summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>
    ///     User status.
    /// </summary>
    /// <remarks>
    ///     The status is always updated at start.
    /// </remarks>
    public UserStatus Status { get; set; }

    /// <summary>
    ///     Access Groups fro user.
    /// </summary>
    public List<int> Groups = new() { 0 };

    /// <summary>
    /// Json.NET deserializes through this constructor. Because each value goes through its Set*
    /// method, a blank or unknown language is replaced by the first Language value.
    /// </summary>
    [JsonConstructor]
    public User(string login, string password, bool saveUserData, string language, bool showIntro, string installPath)
    {
        this.SetLogin(login);
        this.SetPassword(password);
        this.SetSaveUserData(saveUserData);
        this.SetLanguage(language);
        this.SetShowIntro(showIntro);
        this.SetInstallPath(installPath);
    }

    public User()
    {
        // Starts with an empty login and password, while Language and InstallPath stay null until
        // they are set.
        this.Password = this.Login = string.Empty;
    }

    public void Authentication()
    {
        // Status stays StartUp if the server reports Success with a code other than
        // QuerySuccessful, because neither branch below changes it in that case.
        this.Status = UserStatus.StartUp;

        ApiResponse apiResponse = Api.Api.Authentication(this.Login, this.Password);

        if (apiResponse.RespCode == (short)ApiResponseCode.QuerySuccessful && apiResponse.Success)
        {
            this.Token = apiResponse.Message.ToString();
            this.Status = UserStatus.Logged;
            // Logged is set, and the group request's token is read, on ProgramController.User
            // rather than on this instance. So the token just stored is used only when this
            // instance is that shared user.
            ProgramController.User.Logged = true;

            // user groups
            var apiGroupsListParams = new[] { "token", "extended" };
            var apiGroupsListValue = new[] { ProgramController.User.Token, "1" };

            ApiResponse apiGroupsList =
                Api.Api.Send(Api.Api.ApiMethod.getUserGroupsList, apiGroupsListParams, apiGroupsListValue);

            // Groups is replaced only when the group call succeeds with QuerySuccessful. Otherwise
            // the default { 0 } or an earlier list stays in place.
            if (apiGroupsList.Success)
            {
                if (apiGroupsList.RespCode == (short)ApiResponseCode.QuerySuccessful)
                {
                    // The message text is parsed as a JSON array of ints, so "[0,3]" becomes a
                    // list holding 0 and 3.
                    this.Groups = JsonConvert.DeserializeObject<List<int>>(apiGroupsList.Message.ToString());
                }
            }
        }
        else
        {
            if (!apiResponse.Success)
            {
                // Any failure code not listed below yields ServerError.
                switch (apiResponse.RespCode)
                {
                    case (short)ApiResponseCode.AuthorizationError:
                        this.Status = UserStatus.BadPasswordOrInactive;
                        break;

                    case (short)ApiResponseCode.InputDataError:
                        this.Status = UserStatus.BadUsername;
                        break;

                    case (short)ApiResponseCode.TooManyFailedLoginAttempts:
                        this.Status = UserStatus.ApiFlood;
                        break;

                    case 19:
                        this.Status = UserStatus.Banned;
                        break;

                    default:
                        this.Status = UserStatus.ServerError;
                        break;
                }
            }
        }
    }

    /// <summary>
    ///     Load user languages.
    /// </summary>
    public void LoadUserLanguage()
    {
        // The relative path is built from Language, so Language must match a dictionary file name
        // under Resource/Dictionary.
        ResourceDictionary dictionary = new() { Source = new Uri($"Resource/Dictionary/{this.Language}.xaml", UriKind.Relative) };
        // Each call appends another dictionary. Since a later merged dictionary wins for duplicate
        // keys, the most recently loaded language takes effect.
        Application.Current.Resources.MergedDictionaries.Add(dictionary);
    }

    /// <summary>
    /// Load user setting from configuration file.
    /// </summary>
    public void LoadUserSettings()
    {
        this.SetSaveUserData(Settings.Default.SaveUserData);
        this.SetLanguage(Settings.Default.Language);
        this.SetInstallPath(Settings.Default.InstallPath);
        // The stored login and password pass through Utility.Rot13, the same call SaveUserSettings
        // applies when writing them.
        this.SetLogin(Utility.Rot13(Settings.Default.Login));
        this.SetPassword(Utility.Rot13(Settings.Default.Password));
        this.SetShowIntro(Settings.Default.ShowIntro);
    }

    /// <summary>
    /// Save user setting into configuration file.
    /// </summary>
    public void SaveUserSettings()
    {
        Settings.Default["SaveUserData"] = this.SaveUserData;
        Settings.Default["Language"] = this.Language;
        Settings.Default["InstallPath"] = this.InstallPath;
            
        // Credentials are written only when SaveUserData is true. Otherwise both stored values are
        // set to empty strings, which removes previously saved ones.
        if (this.SaveUserData)
        {
            Settings.Default["Login"] = Utility.Rot13(this.Login);
            Settings.Default["Password"] = Utility.Rot13(this.Password);
        }
        else
        {
            Settings.Default["Login"] = string.Empty;
            Settings.Default["Password"] = string.Empty;
        }

        Settings.Default["ShowIntro"] = this.ShowIntro;
            
        // Only simulators whose file still exists are kept. Because Release is JsonIgnore, each
        // entry stores version, default flag, path and patch.
        Settings.Default["InstalledVersions"] = JsonConvert.SerializeObject(
            ProgramController.Simulators.Where(x => x.Exist()));
            
        // Nothing is persisted until Save runs, so every assignment above must come before it.
        Settings.Default.Save();
    }

    public void SetLanguage(string language)
    {
        // Null, empty or whitespace input (via Empty) falls back to the first Language enum value.
        if (language.Empty())
        {
            this.Language = EnumUtil.GetValues<Language>().First().ToString();

            return;
        }

        // SameAs compares object references, so only the identical string instance returns here.
        // An equal copy goes on to validation and is then stored.
        if (this.Language.SameAs(language))
        {
            return;
        }

        // Each enum value's ToString is matched with case-sensitive Equals, so a name differing
        // only in case is rejected and replaced by the first enum value.
        if (!EnumUtil.GetValues<Language>().Any(languageToCompare => languageToCompare.ToString().Equals(language)))
        {
            this.Language = EnumUtil.GetValues<Language>().First().ToString();

            return;
        }

        this.Language = language;
    }

    public void SetInstallPath(string installPath)
    {
        if (this.InstallPath.SameAs(installPath))
        {
            return;
        }

        this.InstallPath = installPath;
    }

    public void SetLogin(string login)
    {
        if (this.Login.SameAs(login))
        {
            return;
        }

        this.Login = login;
    }

    public void SetPassword(string password)
    {
        if (this.Password.SameAs(password))
        {
            return;
        }

        this.Password = password;
    }

    public void SetPrivateSessionPassword(string password)
    {
        if (this.PrivateSessionPassword.SameAs(password))
        {
            return;
        }

        this.PrivateSessionPassword = password;
    }

    public void SetSaveUserData(bool saveUserData)
    {
        if (this.SaveUserData.SameAs(saveUserData))
        {
            return;
        }

        this.SaveUserData = saveUserData;
    }

    public void SetShowIntro(bool showIntro)
    {
        if (this.ShowIntro.SameAs(showIntro))
        {
            return;
        }

        this.ShowIntro = showIntro;
    }
}
