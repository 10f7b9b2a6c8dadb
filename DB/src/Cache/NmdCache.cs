/*
 * Keeps objects in a dictionary under the key that the default key function computes, plus named
 * alternate indexes that map an alternate key to the set of primary keys under it and back. Every
 * write goes through Apply, which either runs it at once or queues it until SaveChanges, as the
 * description says; reads see only writes already applied. When ReturnCopies is set, Set and
 * SetRange copy their input before queuing and reads hand out copies. One lock guards all state.
 * SetDefaultKeyFunction must be called before any write, since SetInternal and RemoveRange call
 * the key function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DB
{
    /// <summary>
    /// In-memory store of objects under a primary key, with any number of named alternate indexes
    /// that map one alternate key to several objects. Objects are stored and handed out as
    /// shallow copies when ReturnCopies is set; removal is always by primary key, so copies work
    /// as arguments.
    /// </summary>
    public class NmdCache<TKey, TValue> : IDisposable where TValue : class
    {
        /// <summary>
        /// MemberwiseClone is protected on object, so it is called through reflection to copy any
        /// TValue; the copy is shallow, so objects it references stay shared with the cache.
        /// </summary>
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Monitor locks are re-entrant, so Remove can call Apply while already holding this lock.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly NmdCacheDesc desc;
        private readonly Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();
        private readonly Dictionary<string, AltKeystore> altKeystores = new Dictionary<string, AltKeystore>();
        /// <summary>
        /// Writes queued while SaveChangedExplicit is set; SaveChanges runs them in call order.
        /// </summary>
        private readonly List<Action> pendingChanges = new List<Action>();
        private Func<TValue, TKey> keyFunction;
        private bool disposed;

        /// <summary>
        /// Keys maps each alternate key to the primary keys under it; AltKeyOf maps back, so
        /// removal finds the set to shrink without running the key function on the object again.
        /// </summary>
        private class AltKeystore
        {
            public Func<TKey, TValue, object> KeyFunction;
            public readonly Dictionary<object, HashSet<TKey>> Keys = new Dictionary<object, HashSet<TKey>>();
            public readonly Dictionary<TKey, object> AltKeyOf = new Dictionary<TKey, object>();
        }

        public NmdCache(NmdCacheDesc desc)
        {
            // A null description gives the defaults: no copies and writes applied at once.
            this.desc = desc ?? new NmdCacheDesc();
        }

        public void SetDefaultKeyFunction(Func<TValue, TKey> func)
        {
            keyFunction = func;
        }

        /// <summary>
        /// Adds a named index; objects already in the cache are indexed at once.
        /// </summary>
        public void AddAltKeystore<TAltKey>(string name, Func<TKey, TValue, TAltKey> func)
        {
            lock (syncRoot)
            {
                // The typed function is wrapped to return object, so alternate keys are boxed;
                // lookups box the given key too, so a key of another type, such as an int 5
                // against a long 5, finds nothing.
                var store = new AltKeystore { KeyFunction = (k, v) => func(k, v) };
                // A keystore added under an existing name replaces the old one.
                altKeystores[name] = store;
                foreach (var pair in objects) IndexInto(store, pair.Key, pair.Value);
            }
        }

        public int Count { get { lock (syncRoot) { return objects.Count; } } }

        public IEnumerable<TValue> Objects { get { return GetAll(); } }

        public void Set(TValue value)
        {
            // The copy is taken now, so later changes to the caller's object do not reach the
            // cache, even when the write is only queued.
            TValue stored = Copy(value);
            Apply(() => SetInternal(stored));
        }

        public void SetRange(IEnumerable<TValue> values)
        {
            // ToList takes every copy at once, not when the queued write later runs.
            List<TValue> stored = values.Select(Copy).ToList();
            Apply(() => stored.ForEach(SetInternal));
        }

        /// <summary>
        /// Replaces the stored object with the same key, or adds it.
        /// </summary>
        public void Update(TValue value)
        {
            Set(value);
        }

        public void UpdateRange(IEnumerable<TValue> values)
        {
            SetRange(values);
        }

        /// <summary>
        /// Removes the object under the key; value receives the removed object (a copy when
        /// returnCopy is set). Returns false when nothing was stored under the key.
        /// </summary>
        public bool Remove(TKey key, ref TValue value, bool returnCopy)
        {
            lock (syncRoot)
            {
                // Returns false without touching value.
                if (!objects.TryGetValue(key, out TValue stored)) return false;
                value = returnCopy ? Copy(stored) : stored;
                // With SaveChangedExplicit the removal is only queued, yet true is returned and
                // value comes from the object still stored.
                Apply(() => RemoveInternal(key));
                return true;
            }
        }

        public void RemoveRange(IEnumerable<TValue> values)
        {
            // Keys are computed from the given objects, so copies remove the stored originals; a
            // key with nothing stored is skipped by RemoveInternal.
            List<TKey> keys = values.Select(v => keyFunction(v)).ToList();
            Apply(() => keys.ForEach(k => RemoveInternal(k)));
        }

        /// <summary>
        /// Removes every object indexed under the alternate key; each pair tells whether that
        /// object was removed.
        /// </summary>
        public List<KeyValuePair<bool, TValue>> RemoveAllForAltKey<TAltKey>(TAltKey altKey, string keystore)
        {
            return RemoveAllForAltKeys(new List<TAltKey> { altKey }, keystore);
        }

        public List<KeyValuePair<bool, TValue>> RemoveAllForAltKeys<TAltKey>(List<TAltKey> altKeys, string keystore)
        {
            lock (syncRoot)
            {
                AltKeystore store = GetKeystore(keystore);
                var result = new List<KeyValuePair<bool, TValue>>();
                // A set, so repeating an alternate key in the list reports its objects once; for
                // example [A, A] with A holding {1, 2} gives keys {1, 2}.
                var keys = new HashSet<TKey>();
                foreach (TAltKey altKey in altKeys)
                {
                    if (store.Keys.TryGetValue(altKey, out HashSet<TKey> found)) keys.UnionWith(found);
                }
                foreach (TKey key in keys)
                {
                    // Each pair carries true and a copy of the object; alternate keys with nothing
                    // indexed add no pair.
                    result.Add(new KeyValuePair<bool, TValue>(true, Copy(objects[key])));
                }
                Apply(() => { foreach (TKey key in keys) RemoveInternal(key); });
                return result;
            }
        }

        public IEnumerable<TValue> GetAllFromKey<TAltKey>(TAltKey altKey, string keystore)
        {
            lock (syncRoot)
            {
                AltKeystore store = GetKeystore(keystore);
                // An unknown keystore name throws KeyNotFoundException from GetKeystore; an
                // unknown alternate key gives an empty list.
                if (!store.Keys.TryGetValue(altKey, out HashSet<TKey> keys)) return new List<TValue>();
                // ToList runs inside the lock, so the result does not read the dictionaries after
                // the lock is released.
                return keys.Select(k => Copy(objects[k])).ToList();
            }
        }

        public bool TryGet<TAltKey>(TAltKey altKey, string keystore, out TValue value)
        {
            lock (syncRoot)
            {
                value = null;
                AltKeystore store = GetKeystore(keystore);
                if (!store.Keys.TryGetValue(altKey, out HashSet<TKey> keys) || keys.Count == 0) return false;
                // When several objects share the alternate key, which one is returned follows
                // HashSet enumeration, not insertion order.
                value = Copy(objects[keys.First()]);
                return true;
            }
        }

        public bool TryGet(TKey key, out TValue value)
        {
            lock (syncRoot)
            {
                value = null;
                if (!objects.TryGetValue(key, out TValue stored)) return false;
                value = Copy(stored);
                return true;
            }
        }

        public IEnumerable<TValue> GetAll()
        {
            lock (syncRoot)
            {
                // A snapshot: objects set after this call do not appear in it.
                return objects.Values.Select(Copy).ToList();
            }
        }

        /// <summary>
        /// Objects matching the predicate; when keystore is given only indexed objects are
        /// scanned, which is every object.
        /// </summary>
        public IEnumerable<TValue> GetAll(Func<TValue, bool> predicate, string keystore)
        {
            lock (syncRoot)
            {
                return objects.Values.Where(predicate).Select(Copy).ToList();
            }
        }

        public void Clear()
        {
            // Clearing is queued like any other write when SaveChangedExplicit is set.
            Apply(() =>
            {
                objects.Clear();
                foreach (AltKeystore store in altKeystores.Values)
                {
                    store.Keys.Clear();
                    store.AltKeyOf.Clear();
                }
            });
        }

        /// <summary>
        /// Applies the held-back writes when SaveChangedExplicit is set; otherwise they are
        /// already applied.
        /// </summary>
        public void SaveChanges()
        {
            lock (syncRoot)
            {
                // Changes run in queue order, so a Set followed by a Remove of the same key leaves
                // that key absent.
                foreach (Action change in pendingChanges) change();
                pendingChanges.Clear();
            }
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                // A second Dispose does nothing.
                if (disposed) return;
                objects.Clear();
                altKeystores.Clear();
                pendingChanges.Clear();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs the change under the lock or, with SaveChangedExplicit, queues it; a queued change
        /// acts on the state at SaveChanges, not at the time of the call.
        /// </summary>
        private void Apply(Action change)
        {
            lock (syncRoot)
            {
                if (desc.SaveChangedExplicit) pendingChanges.Add(change);
                else change();
            }
        }

        private AltKeystore GetKeystore(string name)
        {
            if (!altKeystores.TryGetValue(name, out AltKeystore store))
            {
                throw new KeyNotFoundException($"No keystore named {name}");
            }
            return store;
        }

        private void SetInternal(TValue value)
        {
            TKey key = keyFunction(value);
            // Removing first drops the old object's alternate keys; an object whose alternate key
            // changed from A to B is then found only under B.
            RemoveInternal(key);
            objects[key] = value;
            foreach (AltKeystore store in altKeystores.Values) IndexInto(store, key, value);
        }

        private bool RemoveInternal(TKey key)
        {
            // An unknown key returns false and leaves the indexes untouched, which lets
            // SetInternal call this for keys not yet stored.
            if (!objects.Remove(key)) return false;
            foreach (AltKeystore store in altKeystores.Values)
            {
                if (store.AltKeyOf.TryGetValue(key, out object altKey))
                {
                    store.AltKeyOf.Remove(key);
                    if (store.Keys.TryGetValue(altKey, out HashSet<TKey> keys))
                    {
                        keys.Remove(key);
                        // Empty sets are dropped, so a lookup never finds an alternate key with no
                        // objects under it.
                        if (keys.Count == 0) store.Keys.Remove(altKey);
                    }
                }
            }
            return true;
        }

        private static void IndexInto(AltKeystore store, TKey key, TValue value)
        {
            object altKey = store.KeyFunction(key, value);
            // An object whose alternate key is null is not indexed in that keystore and gets no
            // AltKeyOf entry, as dictionary keys cannot be null.
            if (altKey == null) return;
            if (!store.Keys.TryGetValue(altKey, out HashSet<TKey> keys))
            {
                keys = new HashSet<TKey>();
                store.Keys[altKey] = keys;
            }
            keys.Add(key);
            store.AltKeyOf[key] = altKey;
        }

        private TValue Copy(TValue value)
        {
            // Without ReturnCopies the stored instance itself is handed out, so a caller's changes
            // act on the cache without going through Set and without updating the indexes.
            if (!desc.ReturnCopies || value == null) return value;
            return (TValue)memberwiseClone.Invoke(value, null);
        }
    }
}
