// Replacement for the Firebase Realtime Database (Firebase.Database): one JSON tree kept in a file,
// $FIREBASE_DATABASE_FILE, by default database.json beside the PlayerPrefs file. It holds only what
// the game wrote.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiniJSON;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        internal static readonly object Lock = new object();

        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }

        public DatabaseReference GetReference(string path)
        {
            return RootReference.Child(path);
        }

        private static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("FIREBASE_DATABASE_FILE")
                    ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.FilePath)), "database.json");
            }
        }

        internal static Dictionary<string, object> Load()
        {
            return File.Exists(FilePath) ? (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
        }

        internal static void Save(Dictionary<string, object> tree)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, Json.Serialize(tree));
        }
    }

    public class DatabaseReference
    {
        private readonly string[] path;

        internal DatabaseReference(string[] path)
        {
            this.path = path;
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path.Concat(pathString.Split('/')).ToArray());
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            lock (FirebaseDatabase.Lock)
            {
                return Task.FromResult(new DataSnapshot(path.LastOrDefault(), Find(FirebaseDatabase.Load())));
            }
        }

        /// <summary>
        /// Reads the value, lets the handler change it and writes it back; an aborted transaction
        /// leaves the stored value as it was.
        /// </summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            lock (FirebaseDatabase.Lock)
            {
                var tree = FirebaseDatabase.Load();
                var data = new MutableData { Value = Find(tree) };
                // The handler runs exactly once, on the stored value; Firebase may run it several
                // times, first with a cached or null value.
                if (transaction(data).Succeeded)
                {
                    var node = tree;
                    foreach (var key in path.Take(path.Length - 1))
                    {
                        if (!(node.TryGetValue(key, out var next) && next is Dictionary<string, object> child))
                        {
                            node[key] = child = new Dictionary<string, object>();
                        }
                        node = child;
                    }
                    // A null value stays as a key holding null, so Children still lists it;
                    // Firebase removes a node that is set to null.
                    node[path.Last()] = data.Value;
                    FirebaseDatabase.Save(tree);
                }
                return Task.FromResult(new DataSnapshot(path.LastOrDefault(), Find(tree)));
            }
        }

        private object Find(object node)
        {
            foreach (var key in path)
            {
                node = node is Dictionary<string, object> children && children.TryGetValue(key, out var child) ? child : null;
            }
            return node;
        }
    }

    public class DataSnapshot
    {
        internal DataSnapshot(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public object Value { get; }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                return Value is Dictionary<string, object> children
                    ? children.Select(p => new DataSnapshot(p.Key, p.Value)).ToList()
                    : new List<DataSnapshot>();
            }
        }

        public DataSnapshot Child(string path)
        {
            return new DataSnapshot(path, Value is Dictionary<string, object> children && children.TryGetValue(path, out var child) ? child : null);
        }
    }

    public class MutableData
    {
        public object Value { get; set; }
    }

    public class TransactionResult
    {
        internal bool Succeeded;

        public static TransactionResult Success(MutableData data)
        {
            return new TransactionResult { Succeeded = true };
        }

        public static TransactionResult Abort()
        {
            return new TransactionResult();
        }
    }
}
