using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

public static class EnumExtensions
{   
    /// <summary>
    /// Throws ArgumentException unless T is an enum, since the struct constraint alone accepts any
    /// value type.
    /// </summary>
    private static void CheckIsEnum<T>(bool withFlags)
    {
        if (!typeof(T).IsEnum)
            throw new ArgumentException(string.Format(f.S.A.jn(-1639542981), typeof(T).FullName));            
    }

    /// <summary>
    /// Determines whether the specified value is flag set.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="flag">The flag.</param>
    /// <returns>
    /// 	<c>true</c> if the specified value is flag set; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsFlagSet<T>(this T value, T flag) where T : struct
    {
        CheckIsEnum<T>(true);
        long lValue = Convert.ToInt64(value);
        long lFlag = Convert.ToInt64(flag);
        // True when any bit is shared, not all of them: 6 and 3 give true. A zero flag always
        // gives false.
        return (lValue & lFlag) != 0;
    }

    /// <summary>
    /// Gets the flags.
    /// </summary>
    /// <param name="value">The value.</param>
    public static IEnumerable<T> GetFlags<T>(this T value) where T : struct
    {
        // As an iterator, the enum check and loop run only when the result is enumerated.
        // Composite members are yielded too, but a zero member never is.
        CheckIsEnum<T>(true);            
        foreach (T flag in Enum.GetValues(typeof(T)))
        {
            if (value.IsFlagSet(flag))                    
                yield return flag;
        }
    }        

    /// <summary>
    /// Sets the flags.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="flags">The flags.</param>
    /// <param name="on">if set to <c>true</c> [on].</param>
    public static T SetFlags<T>(this T value, T flags, bool on) where T : struct
    {
        CheckIsEnum<T>(true);
        long lValue = Convert.ToInt64(value);
        long lFlag = Convert.ToInt64(flags);
        if (on)
        {
            lValue |= lFlag;
        }
        else
        {
            // Clearing removes every bit of flags. The result need not be a named member.
            lValue &= (~lFlag);
        }
        return (T)Enum.ToObject(typeof(T), lValue);
    }

    /// <summary>
    /// Sets the flags.
    /// </summary>
    /// <param name="value">The value.</param>
    public static T SetFlags<T>(this T value, T flags) where T : struct
    {
        return value.SetFlags(flags, true);
    }

    /// <summary>
    /// Clears the flags.
    /// </summary>
    /// <param name="value">The value.</param>
    public static T ClearFlags<T>(this T value, T flags) where T : struct
    {
        return value.SetFlags(flags, false);
    }

    /// <summary>
    /// Combines the flags.
    /// </summary>
    /// <param name="flags">The flags.</param>
    public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct
    {
        CheckIsEnum<T>(true);
        // An empty sequence yields the zero value.
        long lValue = 0;
        foreach (T flag in flags)
        {
            long lFlag = Convert.ToInt64(flag);
            lValue |= lFlag;
        }
        return (T)Enum.ToObject(typeof(T), lValue);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetDescription<T>(this T value) where T : struct
    {
        CheckIsEnum<T>(false);
        string name = Enum.GetName(typeof(T), value);
        // Values with no exact named member, such as combined flags, return null, as do members
        // without a DescriptionAttribute.
        if (name != null)
        {
            FieldInfo field = typeof(T).GetField(name);
            if (field != null)
            {
                DescriptionAttribute attr =
                       Attribute.GetCustomAttribute(field,
                         typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attr != null)
                {
                    return attr.Description;
                }
            }
        }
        return null;
    }
}
