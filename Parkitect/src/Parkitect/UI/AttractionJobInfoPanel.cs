/*
 * Job info panel that uses the shared generic panel for attractions.
 */
using Parkitect.UI.Extensions;
namespace Parkitect.UI
{
    internal class AttractionJobInfoPanel : JobInfoPanel<Attraction>
    {
    }
}
