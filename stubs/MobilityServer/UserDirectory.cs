// Stand-in for the hospital's Mobility server: its users file (users.json): the settings it sends (password
// required, time-out) and its users with plain passwords, one of which may have to change the password at log-in.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace MobilityServer
{
    public sealed class UserDirectory
    {
        private const int MinimumPasswordLength = 6;
        private static readonly string PasswordRule = $"At least {MinimumPasswordLength} characters";

        private readonly object _lock = new object();

        /// <summary> Setting 1: the app authenticates with a password, else identifies with the user name. </summary>
        public bool PasswordRequired { get; set; } = true;

        /// <summary> Setting 3, in seconds. </summary>
        public int TimeoutSeconds { get; set; } = 600;

        public List<UserData> Users { get; set; } = new List<UserData>();

        public static UserDirectory Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            return JsonSerializer.Deserialize<UserDirectory>(File.ReadAllText(path), options);
        }

        /// <summary> The log-in by name alone, when no password is required. </summary>
        public MobileResult Identify(string username, out UserData user)
        {
            user = Find(username);
            if (user == null || PasswordRequired)
            {
                return new MobileResult(username, MobileResultCodes.InvalidCredentials, PasswordRequired ? "A password is required" : "Unknown user");
            }

            return new MobileResult(username, MobileResultCodes.Success, string.Empty);
        }

        public MobileResult Authenticate(string username, string password, out UserData user)
        {
            lock (_lock)
            {
                user = Find(username);
                if (user == null || !StringHelper.IsExactlyEqual(user.Password, password))
                {
                    user = null;
                    return new MobileResult(username, MobileResultCodes.InvalidCredentials, "Wrong user name or password");
                }

                // The password rule goes in the subject: the app shows it on the change-password screen.
                return user.PasswordChangeRequired
                    ? new MobileResult(PasswordRule, MobileResultCodes.PasswordChangeRequired, "The password must be changed")
                    : new MobileResult(username, MobileResultCodes.Success, string.Empty);
            }
        }

        public MobileChangePasswordResponse ChangePassword(MobileChangePasswordRequest request)
        {
            var response = new MobileChangePasswordResponse { RequestId = request.RequestId, ResultCode = MobilePasswordChangeResultCode.Success };
            lock (_lock)
            {
                var user = Find(request.UserName);
                if (user == null || !StringHelper.IsExactlyEqual(user.Password, request.OldPassword))
                {
                    response.ResultCode = MobilePasswordChangeResultCode.OldPasswordIncorrect;
                }
                else if ((request.NewPassword ?? string.Empty).Length < MinimumPasswordLength || request.NewPassword == user.Password)
                {
                    response.ResultCode = MobilePasswordChangeResultCode.NewPasswordInvalid;
                    response.ResultText = PasswordRule;
                }
                else
                {
                    user.Password = request.NewPassword;
                    user.PasswordChangeRequired = false;
                }
            }

            return response;
        }

        private UserData Find(string username) => Users.FirstOrDefault(x => StringHelper.IsEqual(x.Username, username));
    }

    public sealed class UserData
    {
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public bool PasswordChangeRequired { get; set; }
    }
}
