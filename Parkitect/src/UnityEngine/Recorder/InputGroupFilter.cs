/*
 * A group of input filters held together under one title.
 */
using System.Collections.Generic;
using UnityEngine.Recorder.Input;

namespace UnityEngine.Recorder
{
	public struct InputGroupFilter
	{
		public string title;

		public List<InputFilter> typesFilter;
	}
}
