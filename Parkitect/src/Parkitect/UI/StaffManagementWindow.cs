/*
 * Adds no members to UIWindow; it only gives the staff window its own type.
 */
namespace Parkitect.UI
{
    public class StaffManagementWindow : UIWindow
    {

    }
}
