/*
 * Holds one achievement group's display data and lazily loads its cover, character and background
 * assets by group id. Each loader caches its result in a field, so later calls skip loading once
 * it succeeds.
 */
using System.Collections.Generic;
using LitJson;
using Storage;
using UnityEngine;
using Common;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public partial class AppProxy
	{
		public partial class AchievementGroup{
			public int id;
			public string name;
			public GameObject coverPrefab;
			public GameObject characterPrefab;
			public Texture2D bg;
			public List<Achievement> achievements;
			public bool isNew;
			/// <summary>Achievements in the group, and how many of them are unlocked (set by the recount).</summary>
			public int totalCount;
			public int curCount;
			/// <summary>
			/// True as soon as any member achievement is unlocked; a null or empty list gives
			/// false.
			/// </summary>
			public bool unlock {
				get {
					if (achievements != null) {
						foreach (var achievement in achievements) {
							if (achievement.unlock) return true;
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Loads only while the field is null; if the asset is not a GameObject, the cast
			/// leaves it null and the next call loads again.
			/// </summary>
			public async FSTask LoadCoverSpine()
			{
				if (coverPrefab == null)
				{
					// For id 3 the path is "achievement/cover/3.prefab".
					var loader = AssetLoader.StartLoad("achievement/cover/" + id + ".prefab");
					var asset = await loader.WaitForCompletion();
					coverPrefab = asset as GameObject;
				}
			}
			public async FSTask LoadCharacterSpine()
			{
				if (characterPrefab == null)
				{
					var loader = AssetLoader.StartLoad(Scratch.Constant.Achievement.CHARACTER_ASSET_BUNDLE_PATH + id + ".prefab");
					var asset = await loader.WaitForCompletion();
					characterPrefab = asset as GameObject;
				}
			}
			public async FSTask LoadBackground()
			{
				if (bg == null)
				{
					// Uses a ".png" path and a Texture2D cast, unlike the two prefab loaders.
					var loader = AssetLoader.StartLoad(Scratch.Constant.Achievement.BG_ASSET_BUNDLE_PATH + id + ".png");
					var asset = await loader.WaitForCompletion();
					bg = asset as Texture2D;
				}
			}
		}
		
	}
}
