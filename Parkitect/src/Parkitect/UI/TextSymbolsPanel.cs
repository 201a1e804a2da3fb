/*
 * Wires every child button so that a click inserts the button's label text into the sign window;
 * the label is read at click time, and each listener keeps its own button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TextSymbolsPanel : MonoBehaviour
	{
		public PathTextSignInfoWindow pathTextSignInfoWindow;
		
		private void Awake()
		{
			Button[] buttons = GetComponentsInChildren<Button>();
			for(int i=0;i<buttons.Length;i++)
			{
				Button button = buttons[i];
				string symbol = button.GetComponentInChildren<Text>().text;
				button.onClick.AddListener(() => pathTextSignInfoWindow.insertSymbol(button.GetComponentInChildren<Text>().text));
			}
		}
	}
}
