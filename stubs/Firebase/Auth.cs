// Stand-in for Firebase Authentication (a sign-in service; plain stand-in). The accounts are the ones
// in a JSON file the host names (FirebaseAuth.LoadAccounts) plus those created while running. A call
// is answered on the next frame of the engine's loop, as a server's answer would come: the state
// changes, the task completes, then StateChanged and IdTokenChanged are raised on the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Firebase.Auth
{
    public enum AuthError
    {
        None = 0,
        InvalidEmail = 1,
        WrongPassword = 2,
        UserNotFound = 3,
        EmailAlreadyInUse = 4,
        MissingEmail = 5,
        MissingPassword = 6,
        WeakPassword = 7
    }

    public class Credential
    {
        internal Credential(string email, string password) { Email = email; Password = password; }

        internal string Email { get; }
        internal string Password { get; }
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password) => new Credential(email, password);
    }

    public class UserMetadata
    {
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public ulong CreationTimestamp { get; internal set; }
        public ulong LastSignInTimestamp { get; internal set; }
    }

    public class AdditionalUserInfo
    {
        public string UserName { get; internal set; }
        public string ProviderId { get; internal set; }
    }

    public class SignInResult
    {
        public FirebaseUser User { get; internal set; }
        public UserMetadata Meta { get; internal set; }
        public AdditionalUserInfo Info { get; internal set; }
    }

    /// <summary>One signed-in session of an account (a new object on every sign-in).</summary>
    public class FirebaseUser
    {
        private readonly FirebaseAuth.Account _account;

        internal FirebaseUser(FirebaseAuth.Account account) { _account = account; }

        public string UserId => _account.Uid;
        public string Email => _account.Email;
        public string DisplayName => _account.DisplayName;
        public bool IsEmailVerified => _account.Verified;
        public bool IsAnonymous => _account.Anonymous;

        /// <summary>Only logs the mail; the account stays unverified.</summary>
        public Task SendEmailVerificationAsync()
        {
            Debug.Log("[Auth] verification mail sent to " + Email);
            return Task.CompletedTask;
        }

        public Task<string> TokenAsync(bool forceRefresh) => Task.FromResult("stand-in-token-" + UserId);
    }

    public sealed class FirebaseAuth
    {
        internal class Account
        {
            [JsonProperty("email")] public string Email;
            [JsonProperty("password")] public string Password;
            [JsonProperty("uid")] public string Uid;
            [JsonProperty("display_name")] public string DisplayName;
            [JsonProperty("verified")] public bool Verified;
            [JsonIgnore] public bool Anonymous;
            [JsonIgnore] public ulong Created = Now();

            public Account Clone() => (Account)MemberwiseClone();
        }

        private static readonly object Gate = new object();
        private static List<Account> _loaded = new List<Account>();
        private static List<Account> _accounts = new List<Account>();
        private static int _newIds;
        private static int _generation;

        private FirebaseAuth() { }

        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        /// <summary>There is only the default app, so this is always DefaultInstance.</summary>
        public static FirebaseAuth GetAuth(FirebaseApp app) => DefaultInstance;

        public FirebaseApp App => FirebaseApp.DefaultInstance;

        public FirebaseUser CurrentUser { get; private set; }

        public event EventHandler StateChanged;
        public event EventHandler IdTokenChanged;

        #region Host API (not Firebase's)
        /// <summary>
        /// Host API: replaces the accounts with those of a JSON file, an array of
        /// {"email", "password", "uid", "display_name", "verified"}.
        /// </summary>
        public static void LoadAccounts(string jsonPath)
        {
            var accounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(jsonPath)) ?? new List<Account>();
            lock (Gate)
            {
                _loaded = accounts;
                _accounts = accounts.Select(Copy).ToList();
            }
        }

        /// <summary>
        /// Host API for tests: signs out without raising events, drops all StateChanged/IdTokenChanged
        /// handlers and answers still pending, and puts the accounts back as last loaded (accounts created
        /// since are forgotten; the file is not read again).
        /// </summary>
        public static void Reset()
        {
            lock (Gate)
            {
                _generation++;
                _newIds = 0;
                _accounts = _loaded.Select(Copy).ToList();
            }
            DefaultInstance.StateChanged = null;
            DefaultInstance.IdTokenChanged = null;
            DefaultInstance.CurrentUser = null;
        }
        #endregion

        public Task<SignInResult> SignInAndRetrieveDataWithCredentialAsync(Credential credential) =>
            Answer(() =>
            {
                var account = Find(credential);
                var meta = new UserMetadata { CreationTimestamp = account.Created, LastSignInTimestamp = Now() };
                var info = new AdditionalUserInfo { UserName = account.DisplayName ?? "", ProviderId = "password" };
                return new SignInResult { User = new FirebaseUser(account), Meta = meta, Info = info };
            }, r => r.User);

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential) =>
            Answer(() => new FirebaseUser(Find(credential)), u => u);

        /// <summary>The new account is unverified and signed in.</summary>
        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password) =>
            Answer(() =>
            {
                Check(email, password);
                if (password.Length < 6) throw Fail(AuthError.WeakPassword, "The password must be at least 6 characters long.");
                var account = new Account { Email = email, Password = password };
                lock (Gate)
                {
                    if (_accounts.Any(a => Same(a.Email, email)))
                        throw Fail(AuthError.EmailAlreadyInUse, "The e-mail address is already used by another account.");
                    account.Uid = "uid-new-" + ++_newIds;
                    _accounts.Add(account);
                }
                Debug.Log("[Auth] account created for " + email + " (" + account.Uid + ")");
                return new FirebaseUser(account);
            }, u => u);

        /// <summary>A new anonymous user each time: no e-mail, no display name.</summary>
        public Task<FirebaseUser> SignInAnonymouslyAsync() =>
            Answer(() =>
            {
                lock (Gate) return new FirebaseUser(new Account { Uid = "uid-anon-" + ++_newIds, Anonymous = true });
            }, u => u);

        public void SignOut()
        {
            if (CurrentUser == null) return;
            CurrentUser = null;
            Debug.Log("[Auth] signed out");
            RaiseEvents();
        }

        /// <summary>
        /// On the next frame: work decides the outcome; on success the user becomes CurrentUser, then
        /// the task completes (its ContinueWithOnMainThread continuation is queued), then the events.
        /// </summary>
        private Task<T> Answer<T>(Func<T> work, Func<T, FirebaseUser> userOf)
        {
            var tcs = new TaskCompletionSource<T>();
            int generation;
            lock (Gate) generation = _generation;
            HeadlessHost.Post(() =>
            {
                lock (Gate) if (generation != _generation) { tcs.TrySetCanceled(); return; }
                T result;
                try { result = work(); }
                // A fresh (never thrown) exception: callers log it with ToString(), one line without a stack trace.
                catch (FirebaseException e) { tcs.SetException(new FirebaseException(e.ErrorCode, e.Message)); return; }
                CurrentUser = userOf(result);
                Debug.Log("[Auth] signed in " + CurrentUser.UserId);
                tcs.SetResult(result);
                RaiseEvents();
            });
            return tcs.Task;
        }

        private void RaiseEvents()
        {
            HeadlessHost.Post(() =>
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
                IdTokenChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        private static Account Find(Credential credential)
        {
            Check(credential?.Email, credential?.Password);
            lock (Gate)
            {
                var account = _accounts.FirstOrDefault(a => Same(a.Email, credential.Email));
                if (account == null) throw Fail(AuthError.UserNotFound, "No account has this e-mail address.");
                if (account.Password != credential.Password) throw Fail(AuthError.WrongPassword, "The password is wrong.");
                return account;
            }
        }

        private static void Check(string email, string password)
        {
            if (string.IsNullOrEmpty(email)) throw Fail(AuthError.MissingEmail, "An e-mail address is required.");
            int at = email.IndexOf('@');
            if (at < 1 || at != email.LastIndexOf('@') || at == email.Length - 1 || email.Contains(" "))
                throw Fail(AuthError.InvalidEmail, "The e-mail address is badly formatted.");
            if (string.IsNullOrEmpty(password)) throw Fail(AuthError.MissingPassword, "A password is required.");
        }

        private static FirebaseException Fail(AuthError error, string message) => new FirebaseException((int)error, message);

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static Account Copy(Account a) => a.Clone();

        private static ulong Now() => (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
