/*
 * Turns a mod reference with no published id into a private workshop item in the local state, with
 * Id 0 and its folder at the reference name under the mods path.
 */
using System;
using System.IO;
using VRage.FileSystem;
using VRage.GameServices;
using VRage.ObjectBuilders;

namespace VRage.Session
{
    public sealed class MyLocalWorkshopItem : MyWorkshopItem
    {
        public MyLocalWorkshopItem(SerializableModReference reference)
        {
            // Only a published id of 0 passes; any other value throws before any field is set.
            if (reference.PublishedFileId != 0)
            {
                throw new ArgumentException("Local workshop item can only be used for local mode references.");
            }

            Metadata = new MyModMetadata();
            Id = 0;
            State = MyWorkshopItemState.Local;
            Title = reference.FriendlyName;
            Visibility = MyPublishedFileVisibility.Private;
            Folder = Path.Combine(MyFileSystem.ModsPath, reference.Name);
        }
    }
}
