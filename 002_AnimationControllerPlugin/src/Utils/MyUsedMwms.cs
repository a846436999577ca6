/*
 * Caches models loaded from content-relative paths, keyed by the path string exactly as given. A
 * model is added to the cache only once its animation data has loaded. Failed loads are not
 * cached, so they are tried again on the next call. ClearAll empties the cache.
 */
using System.Collections.Generic;
using VRage.Game.Models;

namespace AnimationControllerPlugin.Utils
{
    public static class MyUsedMwms
	{
        public static readonly Dictionary<string, MyModel> Models = new Dictionary<string, MyModel>();

        public static void ClearAll()
		{
            Models.Clear();
		}

        public static MyModel FetchModel(string pathFromContent)
		{
            // Returns null when there is no path or no content path is set, so a relative path is
            // never resolved without a root.
            if (pathFromContent == null || MyPathUtils.CurrentContentPath == null)
                return null;            
            
            // The key is the exact string, so the same file written with different separators or
            // letter case gets its own entry.
            if(Models.TryGetValue(pathFromContent, out MyModel model))
			{
                return model;
			}

            MyModel newModel = new MyModel(MyPathUtils.GetAbsolutePath(pathFromContent));
            newModel.LoadAnimationData();

            if(newModel.LoadedData)
			{
                Models.Add(pathFromContent, newModel);
                return newModel;
            }

            return null;
		}

        public static string[] FetchModelAnimations(string pathFromContent)
		{
            if (pathFromContent == null || MyPathUtils.CurrentContentPath == null)
                return null;

            MyModel model = FetchModel(pathFromContent);
            if (model == null || model.Animations == null || model.Animations.Clips == null)
                return null;

            // The names keep the order of the model's clip list.
            string[] names = new string[model.Animations.Clips.Count];
            for(int i = 0; i < names.Length; i++)
			{
                names[i] = model.Animations.Clips[i].Name;
            }
            return names;
        }
	}
}
