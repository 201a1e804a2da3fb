/*
 * Opinions tab that uses the shared generic tab for attractions.
 */
namespace Parkitect.UI
{
    public class AttractionOpinionsTab : ObjectOpinionsTab<Attraction>
    {
    }
}
