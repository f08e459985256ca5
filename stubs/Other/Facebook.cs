// Stand-in for the Xamarin.Facebook login binding: the login button waits on the device for the
// account the device user picks with `result <e-mail> [name]`; the access token names it for the
// Firebase Auth stand-in.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using StandIn;

namespace Xamarin.Facebook
{
    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    internal class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        public const int LoginRequestCode = 64206;
        public const string ExtraAccount = "facebookAccount";
        public IFacebookCallback Callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginRequestCode || Callback == null) return false;
            // Any non-OK result is reported as a cancel, so OnError is never called here, unlike
            // the Facebook SDK.
            if (resultCode != (int)Result.Ok || data == null || !data.Extras.ContainsKey(ExtraAccount)) Callback.OnCancel();
            else Callback.OnSuccess(new Login.LoginResult(new AccessToken((string)data.Extras[ExtraAccount])));
            return true;
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token) { Token = token; }
        public string Token { get; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken token) { AccessToken = token; }
        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        /// <summary>
        /// Only logs; the Facebook SDK also clears the current access token.
        /// </summary>
        public void LogOut() => Device.Current?.Log("I/Facebook: logged out");

        /// <summary>Opens the Facebook login, answered on the device with an account.</summary>
        internal static void LogIn(Activity activity)
        {
            Device.Current.Await("a Facebook account (result <e-mail> [name] or result cancel)", text =>
            {
                Intent data = null;
                if (text != "cancel")
                {
                    var parts = text.Split(' ', 2);
                    var name = parts.Length > 1 ? parts[1] : parts[0].Split('@')[0];
                    var id = "fb" + Math.Abs(parts[0].ToLowerInvariant().GetHashCode());
                    data = new Intent().PutExtra(CallbackManager.ExtraAccount, Firebase.Auth.ProviderToken.Make(id, parts[0], name));
                }
                activity.OnActivityResult(CallbackManager.LoginRequestCode, data == null ? Result.Canceled : Result.Ok, data);
            });
        }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    [Register("com/facebook/login/widget/LoginButton")]
    public class LoginButton : Android.Widget.Button
    {
        public LoginButton(Context context) : base(context)
        {
            Text = "Continue with Facebook";
            Click += (s, e) => LoginManager.LogIn((Activity)Context);
        }

        /// <summary>
        /// Permissions are ignored, while the Facebook SDK asks for them at login.
        /// </summary>
        public void SetPermissions(IList<string> permissions) { }
        public void RegisterCallback(ICallbackManager manager, IFacebookCallback callback) => ((CallbackManager)manager).Callback = callback;
    }
}
