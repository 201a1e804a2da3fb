using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // A range picked with two handles on one track (a lower and an upper slider that can't pass each other):
    // moving a handle announces the new range by onValueChanged; set shows a range without announcing it.
    public class RangeSlider : MonoBehaviour
    {
        [Serializable]
        public class RangeChangedEvent : UnityEvent<float, float>
        {
        }

        [SerializeField] private Slider minSlider;
        [SerializeField] private Slider maxSlider;

        public RangeChangedEvent onValueChanged = new RangeChangedEvent();

        private void Awake()
        {
            minSlider.onValueChanged.AddListener(onMinChanged);
            maxSlider.onValueChanged.AddListener(onMaxChanged);
        }

        /// <summary>
        /// Reversed input is swapped, so set(5, 2) shows 2 to 5.
        /// </summary>
        public void set(float min, float max)
        {
            minSlider.SetValueWithoutNotify(Mathf.Min(min, max));
            maxSlider.SetValueWithoutNotify(Mathf.Max(min, max));
        }

        /// <summary>
        /// A lower handle dragged past the upper one pushes it along; without notify, onMaxChanged
        /// doesn't run and the range is announced once.
        /// </summary>
        private void onMinChanged(float min)
        {
            if (min > maxSlider.value)
            {
                maxSlider.SetValueWithoutNotify(min);
            }

            onValueChanged.Invoke(minSlider.value, maxSlider.value);
        }

        private void onMaxChanged(float max)
        {
            if (max < minSlider.value)
            {
                minSlider.SetValueWithoutNotify(max);
            }

            onValueChanged.Invoke(minSlider.value, maxSlider.value);
        }
    }
}
