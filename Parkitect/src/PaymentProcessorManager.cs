using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the registered payment processors (wages, maintenance): they accumulate their debt every frame
/// and pay it at the end of each week (or month, for those that don't pay weekly).
/// Lives in the park's scene, so a newly loaded park starts with an empty one.
/// </summary>
public class PaymentProcessorManager : MonoBehaviour
{
    private static PaymentProcessorManager __instance;

    private readonly List<PaymentProcessor> paymentProcessors = new List<PaymentProcessor>();

    private EventManager eventManager;

    public static PaymentProcessorManager Instance
    {
        get
        {
            // Unity's bool test also treats a destroyed manager as missing, so a new one is
            // created after the park's scene is gone.
            if (!__instance)
            {
                __instance = new GameObject("PaymentProcessorManager").AddComponent<PaymentProcessorManager>();
                if (GameController.Instance != null && GameController.Instance.park != null)
                {
                    // Parenting to the park ties the manager's lifetime to the park, so processors
                    // of an old park aren't carried into a new one.
                    __instance.transform.parent = GameController.Instance.park.transform;
                }
            }

            return __instance;
        }
    }

    private void Awake()
    {
        eventManager = EventManager.Instance;
        // Subscribed here and removed in OnDestroy, so a destroyed manager never receives week or
        // month events.
        eventManager.OnWeekChanged += onWeekChanged;
        eventManager.OnMonthChanged += onMonthChanged;
    }

    private void OnDestroy()
    {
        if (eventManager != null)
        {
            eventManager.OnWeekChanged -= onWeekChanged;
            eventManager.OnMonthChanged -= onMonthChanged;
        }

        // Only the current instance clears the static, so a stray duplicate being destroyed can't
        // drop the live one.
        if (__instance == this)
        {
            __instance = null;
        }
    }

    public void register(PaymentProcessor paymentProcessor)
    {
        // Registering twice is ignored; otherwise a processor would tick and pay twice.
        if (!paymentProcessors.Contains(paymentProcessor))
        {
            paymentProcessors.Add(paymentProcessor);
        }
    }

    public void unregister(PaymentProcessor paymentProcessor)
    {
        paymentProcessors.Remove(paymentProcessor);
    }

    private void Update()
    {
        // No debt accumulates while there is no park, e.g. during loading.
        if (GameController.Instance == null || GameController.Instance.park == null)
        {
            return;
        }

        for (int i = 0; i < paymentProcessors.Count; i++)
        {
            paymentProcessors[i].tick();
        }
    }

    private void onWeekChanged(int newWeek)
    {
        payAll(true);
    }

    private void onMonthChanged()
    {
        payAll(false);
    }

    private void payAll(bool weekly)
    {
        // paying may make a processor unregister itself
        foreach (PaymentProcessor paymentProcessor in paymentProcessors.ToArray())
        {
            // Each processor pays exactly once per cycle: weekly payers on week change, the others
            // on month change.
            if (paymentProcessor.shouldPayWeekly() == weekly)
            {
                paymentProcessor.pay();
            }
        }
    }
}
