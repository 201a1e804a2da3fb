namespace Parkitect.UI
{
    internal class AttractionJobInfoPanel : JobInfoPanel<Attraction>
    {
    }
}
