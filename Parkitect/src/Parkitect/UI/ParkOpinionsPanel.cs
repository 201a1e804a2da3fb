/*
 * Opinions tab bound to the current park as soon as it awakes.
 */
namespace Parkitect.UI
{
    public class ParkOpinionsPanel : ObjectOpinionsTab<Park> {
        void Awake() {
            setObject(GameController.Instance.park);
        }
    }
}
