// Stand-in for the Parse SDK (the game's account and data server): sign-up, log-in by username and
// password, the current user and its session, saving fields and querying users, done for real against
// one JSON file of users (setting PARSE_USERS_FILE, default parse-users.json in the persistent data
// folder), read on each operation, so a second start logs the same device in. Answers arrive from
// the next frame of the host loop like a server's, never inside the call; a refused request is a faulted task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse {
    /// <summary>
    /// Holds the two IDs, but this stub does nothing with them, unlike Parse's Unity behaviour,
    /// which initializes the client with them when it wakes.
    /// </summary>
    public class ParseInitializeBehaviour : MonoBehaviour {
        public string applicationID;
        public string dotnetKey;
    }

    public class ParseUser {
        internal string objectId;
        internal DateTime? createdAt;
        string password;
        readonly Dictionary<string, JsonElement> fields = new Dictionary<string, JsonElement>();
        readonly HashSet<string> changed = new HashSet<string>();

        public string Username {
            get { return ContainsKey("username") ? Get<string>("username") : null; }
            set { this["username"] = value; }
        }

        public string Password {
            set { lock (ParseServer.Sync) { password = value; } }
        }

        public string Email {
            get { return ContainsKey("email") ? Get<string>("email") : null; }
            set { this["email"] = value; }
        }

        public DateTime? CreatedAt {
            get { lock (ParseServer.Sync) { return createdAt; } }
        }

        public object this[string key] {
            // The indexer in this stub can only set a field; Parse's ParseObject indexer also
            // reads a field back.
            set {
                JsonElement json = JsonSerializer.SerializeToElement<object>(value);
                lock (ParseServer.Sync) {
                    fields[key] = json;
                    changed.Add(key);
                }
            }
        }

        public bool ContainsKey(string key) {
            lock (ParseServer.Sync) { return fields.ContainsKey(key); }
        }

        public T Get<T>(string key) {
            JsonElement json;
            lock (ParseServer.Sync) {
                if (!fields.TryGetValue(key, out json)) {
                    throw new KeyNotFoundException("Key " + key + " not found in the user.");
                }
            }
            return ParseServer.Convert<T>(json);
        }

        public Task SignUpAsync() {
            string name = Username;
            string secret;
            Dictionary<string, JsonElement> sent;
            lock (ParseServer.Sync) {
                secret = password;
                sent = new Dictionary<string, JsonElement>(fields);
                changed.Clear();
            }
            return ParseServer.Answer(() => ParseServer.SignUp(this, name, secret, sent));
        }

        public Task SaveAsync() {
            Dictionary<string, JsonElement> sent = new Dictionary<string, JsonElement>();
            lock (ParseServer.Sync) {
                foreach (string key in changed) sent[key] = fields[key];
                changed.Clear();
            }
            return ParseServer.Answer(() => ParseServer.Save(this, sent));
        }

        public static Task<ParseUser> LogInAsync(string username, string password) {
            return ParseServer.Answer(() => ParseServer.LogIn(username, password));
        }

        public static Task LogOutAsync() {
            return ParseServer.Answer(() => ParseServer.LogOut());
        }

        /// <summary>
        /// In this stub the current user lives only in a static field, so after a restart it is
        /// null until a log-in or sign-up; Parse restores the last user from local storage.
        /// </summary>
        public static ParseUser CurrentUser {
            get { return ParseServer.CurrentUser(); }
        }

        internal void Fill(StoredUser stored) {
            objectId = stored.ObjectId;
            createdAt = stored.CreatedAt;
            if (stored.Fields == null) return;
            foreach (KeyValuePair<string, JsonElement> field in stored.Fields) {
                fields[field.Key] = field.Value;
            }
        }
    }

    public class ParseSession {
        internal ParseSession(DateTime createdAt) {
            CreatedAt = createdAt;
        }

        public DateTime? CreatedAt { get; private set; }

        public static Task<ParseSession> GetCurrentSessionAsync() {
            return ParseServer.Answer(() => ParseServer.CurrentSession());
        }
    }

    public class ParseQuery<T> where T : ParseUser {
        /// <summary>
        /// Returns every user in the file, with no constraints and no result limit, and casts each
        /// to T; Parse queries apply their constraints and a default limit.
        /// </summary>
        public Task<IEnumerable<T>> FindAsync() {
            return ParseServer.Answer(() => {
                List<T> found = new List<T>();
                foreach (ParseUser user in ParseServer.AllUsers()) found.Add((T)user);
                return (IEnumerable<T>)found;
            });
        }
    }

    // One user as the file keeps it.
    internal sealed class StoredUser {
        public string ObjectId { get; set; }
        public string PasswordHash { get; set; }
        public DateTime CreatedAt { get; set; }
        public Dictionary<string, JsonElement> Fields { get; set; }
    }

    // The server's side: the users file, the logged-in user and its session.
    internal static class ParseServer {
        internal static readonly object Sync = new object();

        // The server answers at the start of the host loop's next frame, as one across the network would.
        internal static Task<T> Answer<T>(Func<T> work) {
            var answer = new TaskCompletionSource<T>();
            EngineHost.Post(() => {
                try {
                    answer.SetResult(work());
                } catch (Exception e) {
                    answer.SetException(e);
                }
            });
            return answer.Task;
        }

        internal static Task Answer(Action work) {
            return Answer<bool>(() => {
                work();
                return true;
            });
        }
        static ParseUser current;
        static ParseSession session;

        static string FilePath {
            get {
                string path = Environment.GetEnvironmentVariable("PARSE_USERS_FILE");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Application.persistentDataPath, "parse-users.json");
                return path;
            }
        }

        /// <summary>
        /// Here a refused request faults the task with InvalidOperationException and no error code,
        /// where Parse uses a ParseException carrying a code, such as for a username that is taken.
        /// </summary>
        internal static void SignUp(ParseUser user, string username, string password, Dictionary<string, JsonElement> fields) {
            if (string.IsNullOrEmpty(username)) throw new InvalidOperationException("Cannot sign up a user with an empty name.");
            if (string.IsNullOrEmpty(password)) throw new InvalidOperationException("Cannot sign up a user with an empty password.");
            lock (Sync) {
                if (user.objectId != null) throw new InvalidOperationException("This user is already signed up.");
                List<StoredUser> users = Load();
                if (FindByName(users, username) != null) throw new InvalidOperationException("Account already exists for this username.");
                StoredUser stored = new StoredUser();
                stored.ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10);
                stored.PasswordHash = Hash(stored.ObjectId, password);
                stored.CreatedAt = DateTime.UtcNow;
                stored.Fields = fields;
                users.Add(stored);
                Store(users);
                user.objectId = stored.ObjectId;
                user.createdAt = stored.CreatedAt;
                current = user;
                session = new ParseSession(DateTime.UtcNow);
            }
        }

        internal static ParseUser LogIn(string username, string password) {
            lock (Sync) {
                StoredUser stored = FindByName(Load(), username);
                if (stored == null || stored.PasswordHash != Hash(stored.ObjectId, password ?? "")) {
                    throw new InvalidOperationException("Invalid username/password.");
                }
                ParseUser user = new ParseUser();
                user.Fill(stored);
                current = user;
                session = new ParseSession(DateTime.UtcNow);
                return user;
            }
        }

        internal static void LogOut() {
            lock (Sync) {
                current = null;
                session = null;
            }
        }

        internal static ParseUser CurrentUser() {
            lock (Sync) { return current; }
        }

        internal static ParseSession CurrentSession() {
            lock (Sync) {
                if (session == null) throw new InvalidOperationException("No user is logged in.");
                return session;
            }
        }

        internal static void Save(ParseUser user, Dictionary<string, JsonElement> changes) {
            lock (Sync) {
                if (user.objectId == null) throw new InvalidOperationException("A user must be signed up before it is saved.");
                if (current == null || current.objectId != user.objectId) throw new InvalidOperationException("A user can only be saved while it is logged in.");
                List<StoredUser> users = Load();
                StoredUser stored = null;
                foreach (StoredUser u in users) {
                    if (u.ObjectId == user.objectId) stored = u;
                }
                if (stored == null) throw new InvalidOperationException("Object not found.");
                JsonElement name;
                if (changes.TryGetValue("username", out name)) {
                    StoredUser other = name.ValueKind == JsonValueKind.String ? FindByName(users, name.GetString()) : null;
                    if (other != null && other != stored) throw new InvalidOperationException("Account already exists for this username.");
                }
                if (stored.Fields == null) stored.Fields = new Dictionary<string, JsonElement>();
                foreach (KeyValuePair<string, JsonElement> change in changes) {
                    stored.Fields[change.Key] = change.Value;
                }
                Store(users);
            }
        }

        internal static List<ParseUser> AllUsers() {
            lock (Sync) {
                List<ParseUser> found = new List<ParseUser>();
                foreach (StoredUser stored in Load()) {
                    ParseUser user = new ParseUser();
                    user.Fill(stored);
                    found.Add(user);
                }
                return found;
            }
        }

        // A stored value as T: numbers, text and truth values convert to each other as far as they can.
        internal static T Convert<T>(JsonElement json) {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object plain;
            switch (json.ValueKind) {
                case JsonValueKind.String: plain = json.GetString(); break;
                case JsonValueKind.True: plain = true; break;
                case JsonValueKind.False: plain = false; break;
                case JsonValueKind.Null: plain = null; break;
                case JsonValueKind.Number:
                    long whole;
                    if (json.TryGetInt64(out whole)) plain = whole;
                    else plain = json.GetDouble();
                    break;
                default: plain = json; break;
            }
            if (plain == null) return default(T);
            if (type.IsInstanceOfType(plain)) return (T)plain;
            if (type.IsEnum) return (T)Enum.ToObject(type, plain);
            if (plain is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) {
                return (T)System.Convert.ChangeType(plain, type, CultureInfo.InvariantCulture);
            }
            return json.Deserialize<T>();
        }

        static StoredUser FindByName(List<StoredUser> users, string username) {
            foreach (StoredUser u in users) {
                JsonElement name;
                if (u.Fields != null && u.Fields.TryGetValue("username", out name)
                    && name.ValueKind == JsonValueKind.String && name.GetString() == username) {
                    return u;
                }
            }
            return null;
        }

        static string Hash(string salt, string password) {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password));
            return System.Convert.ToHexString(hash);
        }

        static List<StoredUser> Load() {
            string path = FilePath;
            if (!File.Exists(path)) return new List<StoredUser>();
            List<StoredUser> users = JsonSerializer.Deserialize<List<StoredUser>>(File.ReadAllText(path));
            return users ?? new List<StoredUser>();
        }

        static void Store(List<StoredUser> users) {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            JsonSerializerOptions options = new JsonSerializerOptions();
            options.WriteIndented = true;
            File.WriteAllText(path, JsonSerializer.Serialize(users, options));
        }
    }
}
