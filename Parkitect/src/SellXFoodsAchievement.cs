/// <summary>
/// Adds one to progress for each bought product that is a ConsumableProduct; other product types
/// pass through the handler without effect. The handler is attached by initialize and removed by
/// deInitialize.
/// </summary>
internal class SellXFoodsAchievement : AbstractIntegerProgressableAchievement
{
    public SellXFoodsAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnProductBought += check;
    }

    private void check(Product product)
    {
        if (product is ConsumableProduct)
        {
            setProgress(progress + 1);
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnProductBought -= check;
    }
}
