using UnityEngine;

/// <summary>
/// Marks the string field that names the research package a decoration object belongs to.
/// </summary>
public class DecoResearchCategoryPropertyAttribute : PropertyAttribute
{
}
