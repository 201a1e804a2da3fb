/*
 * The inverse condition: the field is visible whenever the named source field differs from the
 * given value.
 */
using System;
using UnityEngine;

public class OnlyVisibleIfNotAttribute : ConditionalHideAttribute
{
    public OnlyVisibleIfNotAttribute(string conditionalSourceField, object value) : base(conditionalSourceField, value)
    {
    }

    public override bool isVisible(object value)
    {
        return !object.Equals(this.value, value);
    }
}
