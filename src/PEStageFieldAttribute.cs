/*
 * Declares an attribute, repeatable on one class, that records one field an IPredefinedEvent stage
 * script takes: its name, its PredefinedEventFieldType, whether it is required, and a description
 * that defaults to empty.
 */
using System;

/// <summary>
/// Util to auto set fields for IPredefinedEvent scripts.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class PEStageFieldAttribute : Attribute {
    public readonly string fieldName;
    public readonly PredefinedEventFieldType type;
    public readonly bool required;
    public readonly string description;

    public PEStageFieldAttribute(string fieldName, PredefinedEventFieldType type, bool required, string description = "") {
        this.fieldName = fieldName;
        this.type = type;
        this.required = required;
        this.description = description;
    }
}
