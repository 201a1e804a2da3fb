/// <summary>
/// Raises progress by one for each employee-hired event received between initialize and
/// deInitialize. The employee passed in isn't inspected, so every hire counts equally.
/// </summary>
internal class HireXEmployeesAchievement : AbstractIntegerProgressableAchievement
{
    public HireXEmployeesAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnEmployeeHired += check;
    }

    private void check(Employee employee)
    {
        setProgress(progress + 1);
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnEmployeeHired -= check;
    }
}
