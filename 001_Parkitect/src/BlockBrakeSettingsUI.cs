public class BlockBrakeSettingsUI : BrakeSettingsUI
{
}
