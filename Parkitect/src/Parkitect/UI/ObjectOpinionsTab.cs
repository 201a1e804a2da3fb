/*
 * Tab that shows an opinionable object's satisfaction rate as a percentage and as a slider whose
 * fill is colored from a gradient, plus its collected thoughts. setObject fills the view once,
 * then refreshes it on every main-thread satisfaction change until the window closes and the
 * subscription is removed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public abstract class ObjectOpinionsTab<T> : ObjectInfoTab<T>
        where T : SerializedMonoBehaviour, IOpinionableObject
    {
        [SerializeField] private PaletteGradient sliderColorPaletteGradient;
        [SerializeField] private Slider satisfactionSlider;
        [SerializeField] private TextMeshProUGUI satisfactionPercentText;
        [SerializeField] private CollectedThoughtsList collectedThoughtsList;

        public override void setObject(T t)
        {
            base.setObject(t);

            collectedThoughtsList.setThoughtsTarget(t);
            updateStats();
            t.OnSatisfactionRateChanged.mainThreadEvent += updateStats;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            getObject().OnSatisfactionRateChanged.mainThreadEvent -= updateStats;
        }

        private void updateStats()
        {
            // The rate serves directly as the slider's normalized value and as the gradient
            // position, so it is expected in 0..1; at 0.75 the fill sits at three quarters and
            // takes the gradient color at 0.75.
            var satisfactionRate = getObject().getSatisfactionRate();
            satisfactionPercentText.text = TextUtility.formatPercentage(satisfactionRate, 0);
            satisfactionSlider.normalizedValue = satisfactionRate;
            satisfactionSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(satisfactionRate);
        }
    }
}
