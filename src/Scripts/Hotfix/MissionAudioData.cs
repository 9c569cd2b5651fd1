/*
 * Holds an audio entry's type, path and playing flag; Init sets and Reset clears them, and each
 * returns the same instance so that calls can be chained.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
	public class MissionAudioData
	{
		public string audioType;
		public string audioPath;
		public bool isPlaying;

		public MissionAudioData Init (string audioType, string audioPath, bool isPlaying)
		{
			this.audioType = audioType;
			this.audioPath = audioPath;
			this.isPlaying = isPlaying;
			return this;
		}

		public MissionAudioData Reset ()
		{
			audioType = null;
			audioPath = null;
			isPlaying = false;
			return this;
		}
	}
}
