// Stand-in for Google sign-in of Google Play services (Android.Gms.Auth.Api, Android.Gms.Common.Apis):
// the sign-in intent waits on the device for the account the device user picks with
// `result <e-mail> [name]`; the account's ID token names it for the Firebase Auth stand-in.
using System;
using Android.Content;
using StandIn;

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        public void Connect() { }
        /// <summary>
        /// Reports connected even before Connect, which does nothing; in Play services a client is
        /// not connected until Connect succeeds.
        /// </summary>
        public bool IsConnected => true;

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public Builder AddApi(Api api, Java.Lang.Object options) => this;
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }

    public class Statuses : Java.Lang.Object
    {
        public bool IsSuccess { get; internal set; }
        public int StatusCode { get; internal set; }
        public string StatusMessage { get; internal set; }
        public override string ToString() => "Status{statusCode=" + StatusMessage + " (" + StatusCode + ")}";
    }

    public class PendingResult : Java.Lang.Object { }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options) { }
            /// <summary>
            /// The server client ID and the e-mail request are ignored and Build gives fresh
            /// default options; the account still carries an ID token whatever these say.
            /// </summary>
            public Builder RequestIdToken(string serverClientId) => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string email, string displayName)
        {
            Email = email;
            DisplayName = displayName;
            var names = displayName.Split(' ', 2);
            GivenName = names[0];
            FamilyName = names.Length > 1 ? names[1] : "";
            Id = "g" + Math.Abs(email.ToLowerInvariant().GetHashCode());
            IdToken = Firebase.Auth.ProviderToken.Make(Id, email, displayName);
        }
        public string Id { get; }
        public string Email { get; }
        public string DisplayName { get; }
        public string GivenName { get; }
        public string FamilyName { get; }
        public string IdToken { get; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }
        public GoogleSignInAccount SignInAccount { get; }
        public bool IsSuccess => SignInAccount != null;
        public Android.Gms.Common.Apis.Statuses Status => new Android.Gms.Common.Apis.Statuses
        {
            IsSuccess = IsSuccess, StatusCode = IsSuccess ? 0 : 12501, StatusMessage = IsSuccess ? "SUCCESS" : "SIGN_IN_CANCELLED"
        };
    }

    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(Android.Gms.Common.Apis.GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
        Android.Gms.Common.Apis.PendingResult SignOut(Android.Gms.Common.Apis.GoogleApiClient client);
    }
}

namespace Android.Gms.Auth.Api
{
    using Android.Gms.Auth.Api.SignIn;

    public static class Auth
    {
        public static readonly Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API = new Android.Gms.Common.Apis.Api();
        public static IGoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApiStandIn();

        private class GoogleSignInApiStandIn : IGoogleSignInApi
        {
            public const string Action = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
            public const string ExtraAccount = "googleSignInAccount";

            public Intent GetSignInIntent(Android.Gms.Common.Apis.GoogleApiClient client) => new Intent(Action);

            public GoogleSignInResult GetSignInResultFromIntent(Intent data) =>
                new GoogleSignInResult(data != null && data.Extras.TryGetValue(ExtraAccount, out var account) ? (GoogleSignInAccount)account : null);

            /// <summary>
            /// Signs nothing out and gives an empty pending result, whereas Play services clears
            /// the signed-in account.
            /// </summary>
            public Android.Gms.Common.Apis.PendingResult SignOut(Android.Gms.Common.Apis.GoogleApiClient client) => new Android.Gms.Common.Apis.PendingResult();
        }

        /// <summary>The account picker: the device user's answer is "&lt;e-mail&gt; [name]" or "cancel".</summary>
        internal static Intent PickAccount(string answer)
        {
            if (answer == "cancel") return null;
            var parts = answer.Split(' ', 2);
            var name = parts.Length > 1 ? parts[1] : parts[0].Split('@')[0];
            return new Intent().PutExtra(GoogleSignInApiStandIn.ExtraAccount, new GoogleSignInAccount(parts[0], name));
        }

        internal static bool IsSignInIntent(Intent intent) => intent.Action == GoogleSignInApiStandIn.Action;
    }
}
