/*
 * Contract for UI elements that apply a word filter to themselves.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public interface IFilterable
	{
		void filter(WordFilter filter);
	}
}
