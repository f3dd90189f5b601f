/*
 * Generic registry that maps keys to constructors for subclasses of T. The named constructor scans
 * the executing assembly for classes carrying a FactoryAttribute whose factory name matches and
 * registers each one under its key. Create then builds instances by key with the given arguments.
 * FactoryAttribute supplies the name and key pair.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class Factory<K, T> {
	
	public System.Type factoryType;
	
	public Dictionary<K, ObjectActivator<T>> activators = new Dictionary<K, ObjectActivator<T>>();
	
	public HashSet<System.Type> containedTypes = new HashSet<System.Type>();
	
	public Factory (string factoryName) {
		factoryType = typeof(T);
		
		Assembly assembly = Assembly.GetExecutingAssembly();
		Type[] types = assembly.GetTypes();
		foreach (System.Type type in types) {
			// find anything that implements our factory class
			object[] attrs = type.GetCustomAttributes(typeof(FactoryAttribute),true);
			if (attrs.Length > 0) {
				// it's sub class
				FactoryAttribute attr = (FactoryAttribute)attrs[0];
				
				if (factoryName != attr.factoryType) {
					continue;
				}
				
				// A key of the wrong type is logged and skipped instead of throwing.
				if (attr.key is K == false) {
					Debug.LogError("ERROR: attempt to add factory option: " + type + " using key: " + attr.key + " failed because it does not match expected key type: " + typeof(K));
					continue;
				} else {
					K key = (K)attr.key;
					RegisterClass(key,type);
				}
			}
		}
	}
	
	public Factory () {
		factoryType = typeof(T);
	}
	
	/// <summary>
	/// Runs the same scan as the constructor but only collects keys, registering nothing.
	/// </summary>
	public static K[] getFactoryKeys(string factoryName) {
		Assembly assembly = Assembly.GetExecutingAssembly();
		Type[] types = assembly.GetTypes();
		
		List<K> keys = new List<K>();
		
		foreach (System.Type type in types) {
			// find anything that implements our factory class
			object[] attrs = type.GetCustomAttributes(typeof(FactoryAttribute),true);
			if (attrs.Length > 0) {
				// it's sub class
				FactoryAttribute attr = (FactoryAttribute)attrs[0];
				
				if (factoryName != attr.factoryType) {
					continue;
				}
				
				if (attr.key is K == false) {
					Debug.LogError("ERROR: attempt to add factory option: " + type + " using key: " + attr.key + " failed because it does not match expected key type: " + typeof(K));
					continue;
				} else {
					K key = (K)attr.key;
					keys.Add(key);
				}
			}
		}
		return keys.ToArray();
	}
	
	/// <summary>
	/// Refuses a type not assignable to T, a type already registered, or a key already in use,
	/// logging each case and returning false.
	/// </summary>
	public bool RegisterClass(K key, System.Type type) {
		if (!factoryType.IsAssignableFrom(type)) {
			Debug.LogError("ERROR: Attempting to register class of type "+type+" that is not a valid subclass of factory "+factoryType);
			return false;
		}
		if (containedTypes.Contains(type)) {
			Debug.LogError("ERROR: Attempting to register class of type "+type+" to factory "+factoryType+"... It is already in the factory!");
			return false;
		}
		if (activators.ContainsKey(key)) {
			Debug.LogError("ERROR: Attempting to register class of type "+type+" to factory "+factoryType+"... key is already registered! " + key);
			return false;
		}
		
		containedTypes.Add(type);
		
		// Uses the first public constructor that reflection returns, so the arguments passed to
		// Create must match it.
		ObjectActivator<T> activator = oa.GetActivator<T>(type.GetConstructors()[0]);
		activators.Add(key,activator);
		return true;
	}
	
	/// <summary>
	/// A null or unknown key returns false with created left as default(T).
	/// </summary>
	public bool Create (K key, out T created, params object[] param) {
		created = default(T);
		if (key == null) {
			return false;
		}
		if (activators.ContainsKey(key) == false) {
			return false;
		}
		
		T obj = (T)activators[key](param);
		
		created = obj;
		return true;
	}

	
	/// <summary>
	/// Walks the base-type chain comparing generic type definitions, so List&lt;int&gt; matches
	/// List&lt;&gt;.
	/// </summary>
	static bool IsSubclassOfRawGeneric(Type generic, Type toCheck) {
		if (generic == toCheck) {
			return true;
		}
		while (toCheck != null && toCheck != typeof(object)) {
			var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
			if (generic == cur) {
				return true;
			}
			toCheck = toCheck.BaseType;
		}
		return false;
	}
}
/// <summary>
/// The key is stored as object and checked against K only when a factory scans for it.
/// </summary>
[System.AttributeUsage(AttributeTargets.Class)]
public class FactoryAttribute : System.Attribute {
	public readonly string factoryType;
	public readonly object key;
	
	public FactoryAttribute (string factoryType, object key) {
		this.factoryType = factoryType;
		this.key = key;
	}
}
