/*
 * Shows a field only when the named source field equals the given value (true by default),
 * compared with object.Equals.
 */
using System;
using UnityEngine;

public class OnlyVisibleIfAttribute : ConditionalHideAttribute
{
    public OnlyVisibleIfAttribute(string conditionalSourceField, object value) : base(conditionalSourceField, value) {}
    public OnlyVisibleIfAttribute(string conditionalSourceField) : base(conditionalSourceField, true) {}
    public override bool isVisible(object value) { return object.Equals(this.value, value); }
}
