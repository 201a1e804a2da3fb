using System;

/// <summary>
/// Leaves a serialized field or property out of the file while it holds the given (default) value;
/// when loading, the member then keeps the value it was created with.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontSerializeIfValueAttribute : SerializationConstraintAttribute
{
    public readonly object value;

    public DontSerializeIfValueAttribute(object value)
    {
        this.value = value;
    }

    public override bool shouldSerialize(SerializationContext context, object value)
    {
        // Null only matches null: the member is written if exactly one of the two is null.
        if (value == null || this.value == null)
        {
            return value != null || this.value != null;
        }

        // e.g. DontSerializeIfValue(0) on a float
        if (value.GetType() != this.value.GetType() && isNumber(value) && isNumber(this.value))
        {
            // Numbers of different types are compared as doubles, so 0 (int) matches 0f.
            return Convert.ToDouble(value) != Convert.ToDouble(this.value);
        }

        // Values of the same type compare with Equals. Different non-numeric types never match, so
        // the member is written.
        return !value.Equals(this.value);
    }

    private static bool isNumber(object value)
    {
        return value is int || value is float || value is double || value is long || value is short ||
               value is byte || value is uint || value is ulong || value is ushort || value is sbyte || value is decimal;
    }
}
