public class BrakeSettingsUI : SegmentSettingsUI
{
}
