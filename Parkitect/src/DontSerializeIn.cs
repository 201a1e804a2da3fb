using System;

/// <summary>
/// Keeps a serialized field or property out of the given contexts (e.g. blueprints or scenarios):
/// it is neither written nor read there.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontSerializeIn : SerializationConstraintAttribute
{
    public readonly SerializationContext.Context serializationContextMask;

    public DontSerializeIn(SerializationContext.Context serializationContextMask)
    {
        this.serializationContextMask = serializationContextMask;
    }

    public override bool shouldSerialize(SerializationContext context, object value)
    {
        // Without a context the member is always kept. Otherwise it is dropped if the context's
        // flag shares any bit with the mask.
        return context == null || ((int)context.contextFlag & (int)serializationContextMask) == 0;
    }
}
