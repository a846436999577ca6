using System;
using VRage.Utils;
using VRageRender.Animations;
using VRageRender.Import;

namespace VRage.Game.Models
{
    /// <summary>
    /// A model file (.mwm); LoadAnimationData reads its bones and animation clips through the importer.
    /// </summary>
    public class MyModel
    {
        public readonly string AssetName;

        public bool LoadedData { get; private set; }

        public MyModelBone[] Bones { get; private set; }

        public ModelAnimations Animations { get; private set; }

        public MyModel(string assetName)
        {
            AssetName = assetName;
        }

        /// <summary>
        /// A file that is missing or no model leaves LoadedData false, so a caller may try again.
        /// </summary>
        public void LoadAnimationData()
        {
            if (LoadedData)
                return;

            var importer = new MyModelImporter();
            try
            {
                importer.ImportData(AssetName, new[] { "Bones", "Animations" });
            }
            catch (Exception e)
            {
                MyLog.Default.WriteLine("Model " + AssetName + " not loaded: " + e.Message);
                return;
            }

            var tagData = importer.GetTagData();
            object data;
            Bones = tagData.TryGetValue("Bones", out data) ? (MyModelBone[])data : new MyModelBone[0];
            Animations = tagData.TryGetValue("Animations", out data) ? (ModelAnimations)data : new ModelAnimations();
            LoadedData = true;
        }
    }
}
