/*
 * Plain data holder for one filter string, with no behaviour.
 */
namespace Parkitect.UI
{
	public class WordFilter
	{
		public string filterString;
	}
}
