/*
 * Keeps id remapping tables that can be filled by hand and saved to or loaded from an object
 * builder. Scene object ids are kept per SceneObjectTypeId in m_sceneObjectRemap, and other ids
 * are kept per type string in m_genericRemaps; both tables come from MyRemapperBase. Inner
 * dictionaries are created on first use, and a repeated id overwrites its earlier target.
 */
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace VRage.Scene
{
	public class MyRemapperEditable : MyRemapperBase
	{
		public MyRemapperEditable(IMyIdentifierAllocator idAllocator) : base(idAllocator)
		{
		}

		/// <summary>
		/// Stores a mapping to be used when remapping.
		/// </summary>
		public void SetMapping(SceneObjectTypeId type, ulong id, ulong newId)
		{
			Dictionary<ulong, ulong> remaps;
			if (!m_sceneObjectRemap.TryGetValue(type, out remaps))
			{
				remaps = new Dictionary<ulong, ulong>();
				m_sceneObjectRemap[type] = remaps;
			}
			remaps[id] = newId;
		}

		public void SetMappingGeneric(string objectType, int id, int newId)
		{
			// In an unchecked context the int to ulong conversion sign-extends, so a negative id
			// such as -1 becomes 18446744073709551615.
			SetMappingGeneric(objectType, (ulong)id, (ulong)newId);
		}

		public void SetMappingGeneric(string objectType, ulong id, ulong newId)
		{
			Dictionary<ulong, ulong> remaps;
			if (!m_genericRemaps.TryGetValue(objectType, out remaps))
			{
				remaps = new Dictionary<ulong, ulong>(64);
				m_genericRemaps[objectType] = remaps;
			}
			remaps[id] = newId;
		}

		public MyObjectBuilder_RemapperEditable Serialize()
		{
			var builder = new MyObjectBuilder_RemapperEditable();
			// Generic mappings are written first, then scene object mappings under their type's
			// Name, with one Mapping entry per source id.
			foreach (var typeMap in m_genericRemaps)
			{
				var typeStr = typeMap.Key;
				foreach (var valuePair in typeMap.Value)
				{
					var source = valuePair.Key;
					var target = valuePair.Value;
					var mapObBuilder = new MyObjectBuilder_RemapperEditable.Mapping(typeStr, source, target);
					builder.Mappings.Add(mapObBuilder);
				}
			}
			foreach (var typeMap in m_sceneObjectRemap)
			{
				var typeStr = typeMap.Key.Name;
				foreach (var valuePair in typeMap.Value)
				{
					var source = valuePair.Key;
					var target = valuePair.Value;
					var mapObBuilder = new MyObjectBuilder_RemapperEditable.Mapping(typeStr, source, target);
					builder.Mappings.Add(mapObBuilder);
				}
			}
			return builder;
		}

		public void Deserialize(MyObjectBuilder_RemapperEditable ob)
		{
			foreach (var mapping in ob.Mappings)
			{
				Dictionary<ulong, ulong> remaps;
				SceneObjectTypeId type;
				// A type string that SceneObjectTypeId.TryGet recognizes goes into the scene
				// object table; any other string goes into the generic table under that same
				// string.
				if (SceneObjectTypeId.TryGet(mapping.Type, out type))
				{
					if (!m_sceneObjectRemap.TryGetValue(type, out remaps))
					{
						remaps = new Dictionary<ulong, ulong>();
						m_sceneObjectRemap[type] = remaps;
					}
				}
				else if (!m_genericRemaps.TryGetValue(mapping.Type, out remaps))
				{
					remaps = new Dictionary<ulong, ulong>();
					m_genericRemaps[mapping.Type] = remaps;
				}
				// Both branches leave remaps pointing at the inner dictionary for this entry's
				// type, whether it was found or just created.
				remaps[mapping.SourceId] = mapping.TargetId;
			}
		}
	}
}
