// Stand-in for Firebase Authentication: working in-memory accounts, fresh for each device. E-mail and
// password accounts with Firebase's checks, credentials from phone codes and from the Google and
// Facebook stand-ins; mails and SMS codes are written to the device log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Gms.Tasks;
using StandIn;

namespace Firebase.Auth
{
    public class FirebaseAuthException : FirebaseException
    {
        public FirebaseAuthException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    public class FirebaseAuthInvalidUserException : FirebaseAuthException
    {
        public FirebaseAuthInvalidUserException(string errorCode, string message) : base(errorCode, message) { }
    }

    public class FirebaseAuthInvalidCredentialsException : FirebaseAuthException
    {
        public FirebaseAuthInvalidCredentialsException(string errorCode, string message) : base(errorCode, message) { }
    }

    public class FirebaseAuthUserCollisionException : FirebaseAuthException
    {
        public FirebaseAuthUserCollisionException(string errorCode, string message) : base(errorCode, message) { }
    }

    public class FirebaseAuthWeakPasswordException : FirebaseAuthInvalidCredentialsException
    {
        public FirebaseAuthWeakPasswordException(string errorCode, string message) : base(errorCode, message) { }
    }

    public abstract class AuthCredential : Java.Lang.Object
    {
        public abstract string Provider { get; }
    }

    internal class EmailCredential : AuthCredential
    {
        public string Email, Password;
        public override string Provider => "password";
    }

    /// <summary>A Google or Facebook credential: the stand-ins' tokens name the account.</summary>
    internal class ProviderCredential : AuthCredential
    {
        public string ProviderName, Token;
        public override string Provider => ProviderName;
    }

    public class PhoneAuthCredential : AuthCredential
    {
        internal string VerificationId, Code;
        public override string Provider => "phone";
        public string SmsCode => Code;
    }

    public static class EmailAuthProvider
    {
        public static AuthCredential GetCredential(string email, string password) => new EmailCredential { Email = email, Password = password };
    }

    public static class GoogleAuthProvider
    {
        /// <summary>
        /// The access token is ignored and only the ID token is kept. Firebase accepts a credential
        /// built from either token.
        /// </summary>
        public static AuthCredential GetCredential(string idToken, string accessToken) => new ProviderCredential { ProviderName = "google.com", Token = idToken };
    }

    public static class FacebookAuthProvider
    {
        public static AuthCredential GetCredential(string accessToken) => new ProviderCredential { ProviderName = "facebook.com", Token = accessToken };
    }

    public interface IAuthResult : Android.Runtime.IJavaObject
    {
        FirebaseUser User { get; }
    }

    internal class AuthResult : Java.Lang.Object, IAuthResult
    {
        public FirebaseUser User { get; set; }
    }

    public class FirebaseUser : Java.Lang.Object
    {
        internal readonly AuthServer.Account Account;
        private bool emailVerified;
        internal FirebaseUser(AuthServer.Account account) { Account = account; emailVerified = account.EmailVerified; }

        public string Uid => Account.Uid;
        public string Email => Account.Email;
        public string DisplayName => Account.DisplayName;
        public string PhoneNumber => Account.Phone;
        /// <summary>As fetched at sign-in or by the last finished Reload, as on a device.</summary>
        public bool IsEmailVerified => emailVerified;
        public IList<string> Providers => Account.Providers.ToList();

        private static AuthServer Server => Device.Current.Service<AuthServer>();

        /// <summary>
        /// Only IsEmailVerified waits for Reload here. The other properties read the shared account
        /// directly, so changes made elsewhere show at once, where Firebase shows them on the user
        /// object only after a reload.
        /// </summary>
        public Task Reload()
        {
            var task = new Task();
            Device.Current.Post(() => { emailVerified = Account.EmailVerified; task.SetResult(null); });
            return task;
        }

        public System.Threading.Tasks.Task ReloadAsync() => Reload().AsAsync();

        public Task SendEmailVerification()
        {
            Server.Mail(Email, "verify your e-mail address: " + Server.Link("verifyEmail", Email));
            return Task.FromResult(null);
        }

        public Task Reauthenticate(AuthCredential credential)
        {
            try
            {
                var account = Server.Resolve(credential, create: false);
                if (account != Account) throw new FirebaseAuthInvalidUserException("ERROR_USER_MISMATCH", "The supplied credentials do not correspond to the previously signed in user.");
                return Task.FromResult(null);
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public Task UpdateEmail(string email)
        {
            try
            {
                Server.CheckEmail(email);
                if (Server.FindByEmail(email) is AuthServer.Account other && other != Account)
                    throw new FirebaseAuthUserCollisionException("ERROR_EMAIL_ALREADY_IN_USE", "The email address is already in use by another account.");
                Account.Email = email;
                Account.EmailVerified = emailVerified = false;
                return Task.FromResult(null);
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        /// <summary>
        /// As with UpdateEmail, no recent login is required here, unlike Firebase.
        /// </summary>
        public Task UpdatePassword(string password)
        {
            try
            {
                AuthServer.CheckPassword(password);
                Account.Password = password;
                if (!Account.Providers.Contains("password")) Account.Providers.Add("password");
                return Task.FromResult(null);
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public Task UpdatePhoneNumber(PhoneAuthCredential credential)
        {
            try
            {
                var phone = Server.CheckCode(credential);
                if (Server.Accounts.Any(a => a != Account && a.Phone == phone))
                    throw new FirebaseAuthUserCollisionException("ERROR_CREDENTIAL_ALREADY_IN_USE", "This credential is already associated with a different user account.");
                Account.Phone = phone;
                return Task.FromResult(null);
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public System.Threading.Tasks.Task UpdatePhoneNumberAsync(PhoneAuthCredential credential) => UpdatePhoneNumber(credential).AsAsync();

        public override bool Equals(object obj) => obj is FirebaseUser user && user.Account == Account;
        public override int GetHashCode() => Account.GetHashCode();
    }

    public class FirebaseAuth : Java.Lang.Object
    {
        /// <summary>
        /// Each read makes a new object here, while Firebase's getInstance returns the same
        /// instance for an app. State is still shared, because every instance goes through the
        /// device's AuthServer.
        /// </summary>
        public static FirebaseAuth Instance => new FirebaseAuth();
        /// <summary>
        /// The app argument is ignored.
        /// </summary>
        public static FirebaseAuth GetInstance(Firebase.FirebaseApp app) => Instance;

        private static AuthServer Server => Device.Current.Service<AuthServer>();

        public FirebaseUser CurrentUser => Server.User;
        public string Uid => Server.Current?.Uid;

        public Task SignInWithEmailAndPassword(string email, string password) => SignInWithCredential(EmailAuthProvider.GetCredential(email, password));

        public Task CreateUserWithEmailAndPassword(string email, string password)
        {
            try
            {
                var account = Server.Create(email, password);
                Server.Current = account;
                return Task.FromResult(new AuthResult { User = new FirebaseUser(account) });
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public Task SignInWithCredential(AuthCredential credential)
        {
            try
            {
                var account = Server.Resolve(credential, create: true);
                Server.Current = account;
                return Task.FromResult(new AuthResult { User = new FirebaseUser(account) });
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public Task SendPasswordResetEmail(string email)
        {
            try
            {
                Server.CheckEmail(email);
                if (Server.FindByEmail(email) == null)
                    throw new FirebaseAuthInvalidUserException("ERROR_USER_NOT_FOUND", "There is no user record corresponding to this identifier. The user may have been deleted.");
                Server.Mail(email, "reset your password: " + Server.Link("resetPassword", email));
                return Task.FromResult(null);
            }
            catch (Java.Lang.Exception ex) { return Task.FromException(ex); }
        }

        public void SignOut() => Server.Current = null;
    }

    public class PhoneAuthProvider : Java.Lang.Object
    {
        public static PhoneAuthProvider Instance => new PhoneAuthProvider();

        public class ForceResendingToken : Java.Lang.Object { }

        public abstract class OnVerificationStateChangedCallbacks : Java.Lang.Object
        {
            public abstract void OnVerificationCompleted(PhoneAuthCredential credential);
            public abstract void OnVerificationFailed(FirebaseException exception);
            public virtual void OnCodeSent(string verificationId, ForceResendingToken forceResendingToken) { }
        }

        /// <summary>
        /// The timeout, unit, activity and resend token are ignored. OnVerificationCompleted is
        /// never called, while Firebase can finish verification by itself through instant
        /// verification or SMS auto-retrieval.
        /// </summary>
        public void VerifyPhoneNumber(string phoneNumber, long timeout, Java.Util.Concurrent.TimeUnit unit, Android.App.Activity activity,
            OnVerificationStateChangedCallbacks callbacks, ForceResendingToken token = null)
        {
            var server = Device.Current.Service<AuthServer>();
            if (phoneNumber == null || !Regex.IsMatch(phoneNumber, @"^\+[1-9][0-9]{6,14}$"))
            {
                var error = new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_PHONE_NUMBER",
                    "The format of the phone number provided is incorrect. Please enter the phone number in a format that can be parsed into E.164 format.");
                Device.Current.Post(() => callbacks.OnVerificationFailed(error));
                return;
            }
            var verificationId = server.SendCode(phoneNumber);
            Device.Current.Post(() => callbacks.OnCodeSent(verificationId, new ForceResendingToken()));
        }

        public static PhoneAuthCredential GetCredential(string verificationId, string code) =>
            new PhoneAuthCredential { VerificationId = verificationId, Code = code };
    }

    /// <summary>The accounts, kept by the device, and the console's <c>auth</c> commands.</summary>
    public class AuthServer
    {
        public class Account
        {
            public string Uid, Email, Password, DisplayName, Phone;
            public bool EmailVerified;
            public readonly HashSet<string> Providers = new HashSet<string>();
            public readonly Dictionary<string, string> ProviderIds = new Dictionary<string, string>();
        }

        private readonly Random random = new Random();
        private readonly Dictionary<string, (string Phone, string Code)> codes = new Dictionary<string, (string, string)>();
        public List<Account> Accounts { get; } = new List<Account>();
        private Account current;
        /// <summary>The signed-in account; signing in fetches its user afresh.</summary>
        public Account Current { get => current; set { current = value; User = value == null ? null : new FirebaseUser(value); } }
        /// <summary>The signed-in user as the app holds it, the same object until the next sign-in.</summary>
        public FirebaseUser User { get; private set; }

        public Account FindByEmail(string email) =>
            Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        private string NewUid()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, 28).Select(_ => chars[random.Next(chars.Length)]).ToArray());
        }

        public void CheckEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                throw new Java.Lang.IllegalArgumentException("Given String is empty or null");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_EMAIL", "The email address is badly formatted.");
        }

        public static void CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                throw new Java.Lang.IllegalArgumentException("Given String is empty or null");
            if (password.Length < 6)
                throw new FirebaseAuthWeakPasswordException("ERROR_WEAK_PASSWORD", "The given password is invalid. [ Password should be at least 6 characters ]");
        }

        public Account Create(string email, string password, string uid = null)
        {
            CheckEmail(email);
            CheckPassword(password);
            if (FindByEmail(email) != null)
                throw new FirebaseAuthUserCollisionException("ERROR_EMAIL_ALREADY_IN_USE", "The email address is already in use by another account.");
            var account = new Account { Uid = uid ?? NewUid(), Email = email, Password = password };
            account.Providers.Add("password");
            Accounts.Add(account);
            return account;
        }

        /// <summary>The account a credential names; Google, Facebook and phone sign-ins make one the first time.</summary>
        public Account Resolve(AuthCredential credential, bool create)
        {
            switch (credential)
            {
                case EmailCredential email:
                    CheckEmail(email.Email);
                    if (string.IsNullOrEmpty(email.Password)) throw new Java.Lang.IllegalArgumentException("Given String is empty or null");
                    var account = FindByEmail(email.Email)
                        ?? throw new FirebaseAuthInvalidUserException("ERROR_USER_NOT_FOUND", "There is no user record corresponding to this identifier. The user may have been deleted.");
                    if (account.Password != email.Password)
                        throw new FirebaseAuthInvalidCredentialsException("ERROR_WRONG_PASSWORD", "The password is invalid or the user does not have a password.");
                    return account;
                case ProviderCredential provider:
                    var (id, mail, name) = ProviderToken.Read(provider.Token)
                        ?? throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_CREDENTIAL", "The supplied auth credential is malformed or has expired.");
                    var linked = Accounts.FirstOrDefault(a => a.ProviderIds.TryGetValue(provider.ProviderName, out var pid) && pid == id);
                    if (linked != null) return linked;
                    var byMail = FindByEmail(mail);
                    if (byMail != null && provider.ProviderName != "google.com")
                        throw new FirebaseAuthUserCollisionException("ERROR_ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL",
                            "An account already exists with the same email address but different sign-in credentials.");
                    if (!create) throw new FirebaseAuthInvalidUserException("ERROR_USER_NOT_FOUND", "There is no user record corresponding to this identifier.");
                    var made = byMail ?? new Account { Uid = NewUid(), Email = mail, DisplayName = name, EmailVerified = true };
                    made.Providers.Add(provider.ProviderName);
                    made.ProviderIds[provider.ProviderName] = id;
                    made.EmailVerified = true;
                    if (byMail == null) Accounts.Add(made);
                    return made;
                case PhoneAuthCredential phone:
                    var number = CheckCode(phone);
                    var owner = Accounts.FirstOrDefault(a => a.Phone == number);
                    if (owner != null) return owner;
                    if (!create) throw new FirebaseAuthInvalidUserException("ERROR_USER_NOT_FOUND", "There is no user record corresponding to this identifier.");
                    var user = new Account { Uid = NewUid(), Phone = number };
                    user.Providers.Add("phone");
                    Accounts.Add(user);
                    return user;
                default:
                    throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_CREDENTIAL", "The supplied auth credential is malformed or has expired.");
            }
        }

        public string SendCode(string phone)
        {
            var verificationId = Guid.NewGuid().ToString("N");
            var code = random.Next(0, 1000000).ToString("000000");
            codes[verificationId] = (phone, code);
            Device.Current.Log("I/SMS: to " + phone + ": your verification code is " + code);
            return verificationId;
        }

        /// <summary>
        /// Sent codes never expire here. Firebase fails an expired verification session with
        /// ERROR_SESSION_EXPIRED.
        /// </summary>
        public string CheckCode(PhoneAuthCredential credential)
        {
            if (credential.VerificationId == null || !codes.TryGetValue(credential.VerificationId, out var sent))
                throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_VERIFICATION_ID",
                    "The verification ID used to create the phone auth credential is invalid.");
            if (sent.Code != credential.Code)
                throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_VERIFICATION_CODE",
                    "The sms verification code used to create the phone auth credential is invalid. Please resend the verification code sms and be sure use the verification code provided by the user.");
            return sent.Phone;
        }

        public string Link(string mode, string email) => "https://localhost/__/auth/action?mode=" + mode + "&email=" + Uri.EscapeDataString(email ?? "");

        public void Mail(string to, string text) => Device.Current.Log("I/Mail: to " + to + ": " + text);

        /// <summary>The console: <c>add &lt;email&gt; &lt;password&gt; [uid]</c> and <c>verify &lt;email&gt;</c>.</summary>
        public static string Command(string text)
        {
            var server = Device.Current.Service<AuthServer>();
            var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "add":
                    return "uid " + server.Create(parts[1], parts[2], parts.Length > 3 ? parts[3] : null).Uid;
                case "verify":
                    (server.FindByEmail(parts[1]) ?? throw new StandIn.CommandException("no user " + parts[1])).EmailVerified = true;
                    return null;
                default:
                    throw new StandIn.CommandException("auth add <email> <password> [uid] or auth verify <email>");
            }
        }
    }

    /// <summary>The ID and access tokens the Google and Facebook stand-ins hand out: they name the account.</summary>
    public static class ProviderToken
    {
        public static string Make(string id, string email, string name) =>
            "standin." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(id + "\n" + email + "\n" + name));

        public static (string Id, string Email, string Name)? Read(string token)
        {
            if (token == null || !token.StartsWith("standin.")) return null;
            var parts = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(token.Substring(8))).Split('\n');
            return (parts[0], parts[1], parts[2]);
        }
    }
}
