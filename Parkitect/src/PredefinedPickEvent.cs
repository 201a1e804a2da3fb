/*
 * Concrete UnityEvent<Color> type that PredefinedPicker.onValueChanged uses to pass the picked
 * color to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class PredefinedPickEvent : UnityEvent<Color>
{
  void Start ()
  {
    
  }

  void Update ()
  {
    
  }
}
