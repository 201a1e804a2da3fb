using UnityEngine;

public interface IObjectCustomization
{
}
