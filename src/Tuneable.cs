/*
 * Holds named, loosely typed settings: each instance keeps a name-to-value map, adds itself to a
 * shared static list when built, and can call back whenever a value is written. Create builds the
 * instance, then runs an optional setup callback on it, so the setup code can register starting
 * values through Set. Set fixes each name's runtime type on first write and refuses later writes
 * of a different type. The Get and GetType calls only read the map and report a missing name by
 * returning false.
 */
using System;
using System.Collections.Generic;


public delegate void OnTuneableChanged(Tuneable sender, string name);
public delegate void OnTuneableSetup(Tuneable tuneable);

public class Tuneable
{
    private OnTuneableChanged onTuneableChanged;
    private string name;

    /// <summary>
    /// Maps each registered name to its boxed value; the runtime type of the first value stored
    /// under a name becomes that name's type for all later Set calls.
    /// </summary>
    private Dictionary<string, object> registeredValues = new Dictionary<string, object>();

    /// <summary>
    /// Every constructed instance is appended here, and nothing in this class ever removes one, so
    /// the list holds each Tuneable for the life of the process.
    /// </summary>
    public static List<Tuneable> tuneables = new List<Tuneable>();

    public Tuneable(String name, OnTuneableChanged onTuneableChanged)
    {
        this.name = name;
        this.onTuneableChanged = onTuneableChanged;
        tuneables.Add(this);
    }

    public string Name
    { get { return name; } }



    /// <summary>
    /// The instance is already in the static list before setup runs. If setup calls Set, the change
    /// callback fires for each of those writes too.
    /// </summary>
    public static Tuneable Create(string name, OnTuneableSetup setup, OnTuneableChanged change)
    {
        var ret = new Tuneable(name, change);
        if (setup != null)
        {
            setup(ret);
        }

        return ret;
    }



    public List<string> GetVarnames()
    {
        // Returns a copy of the keys, so callers may change the map while walking this list.
        return new List<string>(this.registeredValues.Keys);
    }

    /// <summary>
    /// An existing name accepts only a value of exactly the same runtime type; for example, writing
    /// an int over a stored float returns false and leaves the map and callback alone. A new name
    /// is added with no type check, and the callback runs after each accepted write.
    /// </summary>
    public bool Set<T>(string varname, T varvalue)
    {
        object oldValue = null;
        if (this.registeredValues.TryGetValue(varname, out oldValue))
        {
            if (oldValue.GetType() != varvalue.GetType())
            {
                return false;
            }

            this.registeredValues[varname] = varvalue;
        }
        else
        {
            this.registeredValues.Add(varname, varvalue);
        }

        if (this.onTuneableChanged != null)
        {
            this.onTuneableChanged(this, varname);
        }

        return true;
    }

    public bool GetType(string varname, out System.Type type)
    {
        type = null;

        object val = null;
        if(!this.registeredValues.TryGetValue(varname, out val))
        {
            return false;
        }

        type = val.GetType();
        return true;
    }

    public bool Get<T>(string varname, out T varvalue)
    {
        varvalue = default(T);

        object val = null;
        if (!this.registeredValues.TryGetValue(varname, out val))
        {
            return false;
        }

        // A direct unboxing cast: a stored int read as T = float throws InvalidCastException
        // instead of returning false.
        varvalue = (T)val;
        return true;
    }

    public bool Get(string varname, out object varvalue)
    {
        return this.registeredValues.TryGetValue(varname, out varvalue);
    }
}
