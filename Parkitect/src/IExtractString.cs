using System.Collections.Generic;

/// <summary>
/// An object whose texts are collected for translation: each item is a string array of the context and the texts.
/// </summary>
public interface IExtractString
{
    /// <summary>
    /// Each item is a string array: the context first, then the texts in that context.
    /// </summary>
    IEnumerable<object> extractString();
}
