/*
 * Scans the executing assembly once at construction. It creates one instance of each class whose
 * SingletonSet attribute names this set, keyed by the attribute's key. Lookups afterwards read
 * only that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// holds one instance of every class marked [SingletonSet(setName, key)], under its key
public class SingletonSet<K, T> {

	private Dictionary<K, T> singletons = new Dictionary<K, T>();

	public SingletonSet (string setName) {
		Type[] types = Assembly.GetExecutingAssembly().GetTypes();
		foreach (Type type in types) {
			object[] attrs = type.GetCustomAttributes(typeof(SingletonSetAttribute), false);
			if (attrs.Length == 0) {
				continue;
			}
			SingletonSetAttribute attr = (SingletonSetAttribute)attrs[0];
			if (setName != attr.setName) {
				continue;
			}
			// A key that is not a K, or a type not assignable to T, is logged and skipped.
			if (attr.key is K == false || !typeof(T).IsAssignableFrom(type)) {
				Debug.LogError("ERROR: singleton " + type + " with key " + attr.key + " does not fit set " + setName + " of " + typeof(T));
				continue;
			}
			K key = (K)attr.key;
			// A repeated key is logged, and the class found first keeps it.
			if (singletons.ContainsKey(key)) {
				Debug.LogError("ERROR: singleton key " + key + " of " + type + " is already in set " + setName);
				continue;
			}
			// Activator.CreateInstance needs a public parameterless constructor; each instance is
			// made once here.
			singletons.Add(key, (T)Activator.CreateInstance(type));
		}
	}

	public bool HasSingleton (K key) {
		return singletons.ContainsKey(key);
	}

	public T this[K key] {
		get {
			T singleton;
			// A missing key returns default(T), null for reference types, rather than throwing.
			singletons.TryGetValue(key, out singleton);
			return singleton;
		}
	}
}
