/// <summary>
/// Four field value kinds, string, int, float and bool, numbered 0 to 3.
/// </summary>
public enum PredefinedEventFieldType
{
	StringField,
	IntField,
	FloatField,
	BoolField
}
