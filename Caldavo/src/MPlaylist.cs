using UnityEngine;

namespace Caldavo {
	/// <summary>Chooses the next item of an MPlayable: weighted random avoiding the last played ones, or the next song in order</summary>
	public static class MPlaylist {
		/// <summary>Index of the item to play next, -1 if there is none</summary>
		public static int GetNextIndex(MPlayable playable) {
			if (playable == null || playable.PItems == null || playable.PItems.Count == 0) return -1;
			int count = playable.PItems.Count;
			int next;

			if (playable.Playmode == MPlayMode.SONG) {
				// Starts at 0, then follows the last played index with wrap-around; with 4 items,
				// index 3 is followed by 0.
				next = playable.LastPlayed.Count == 0 ? 0 : (playable.LastPlayed[playable.LastPlayed.Count - 1] + 1) % count;
			} else {
				// Items played in the last DontRepeatLast picks are skipped, as long as something else is left
				int avoid = Mathf.Min(playable.DontRepeatLast, count - 1);
				int totalWeight = 0;
				for (int i = 0; i < count; i++) {
					if (!RecentlyPlayed(playable, i, avoid)) totalWeight += Mathf.Max(0, playable.PItems[i].Weight);
				}
				if (totalWeight <= 0) return -1;

				// Weights 3 and 1 give a pick in [0,4). Picks 0 to 2 land on item 0 and pick 3 on
				// item 1. Negative weights count as 0.
				int pick = Random.Range(0, totalWeight);
				next = -1;
				for (int i = 0; i < count; i++) {
					if (RecentlyPlayed(playable, i, avoid)) continue;
					pick -= Mathf.Max(0, playable.PItems[i].Weight);
					if (pick < 0) {
						next = i;
						break;
					}
				}
			}

			playable.LastPlayed.Add(next);
			// At least one entry is kept so SONG always knows its position.
			int keep = Mathf.Max(1, playable.DontRepeatLast);
			while (playable.LastPlayed.Count > keep) playable.LastPlayed.RemoveAt(0);
			return next;
		}

		static bool RecentlyPlayed(MPlayable playable, int index, int avoid) {
			var last = playable.LastPlayed;
			// Only the newest 'avoid' entries are checked.
			for (int i = last.Count - 1; i >= 0 && i >= last.Count - avoid; i--) {
				if (last[i] == index) return true;
			}
			return false;
		}
	}
}
