using UnityEngine;

/// <summary>
/// Shows a field in the inspector only while another field of the same object (conditionalSourceField) has a value for
/// which isVisible answers true; value is what the subclasses compare it with.
/// </summary>
public abstract class ConditionalHideAttribute : PropertyAttribute
{
    public readonly string conditionalSourceField;

    public readonly object value;

    protected ConditionalHideAttribute(string conditionalSourceField, object value)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.value = value;
    }

    /// <summary>
    /// Receives the current value of conditionalSourceField; each subclass decides how that
    /// compares with the stored value.
    /// </summary>
    public abstract bool isVisible(object value);
}
