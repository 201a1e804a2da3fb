using System.Collections.Generic;

namespace Caldavo {
	/// <summary>Caldavo's mixer: keeps the MMixerGroups in use and updates their volume factors, parents before children; Mute silences them all</summary>
	public class MMixer {
		readonly List<MMixerGroup> _groups = new List<MMixerGroup>();
		bool _mute = false;
		bool _muteChanged = false;

		public bool Mute {
			get { return _mute; }
			set {
				if (_mute == value) return;
				_mute = value;
				_muteChanged = true;
			}
		}

		public void AddGroup(MMixerGroup group) {
			if (group == null || _groups.Contains(group)) return;
			// Parents go in ahead of their children, so a change reaches the whole tree in one update
			if (group.OutputGroup != null) AddGroup(group.OutputGroup);
			_groups.Add(group);
		}

		public void Update() {
			// Each group's Mute reads the mixer flag, so a mute change forces every group to
			// recompute once; the flag is cleared before the loop.
			bool force = _muteChanged;
			_muteChanged = false;
			for (int i = 0; i < _groups.Count; i++) {
				if (_groups[i] != null) _groups[i].UpdateGroup(force);
			}
		}

		public void Quit() {
			_groups.Clear();
			_mute = false;
		}
	}
}
