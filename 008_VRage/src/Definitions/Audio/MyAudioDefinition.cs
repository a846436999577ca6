/*
 * Turns a sound's object builder into an audio definition and keeps two views of the same
 * settings: typed properties and an MySoundData record, both filled in Init with the same
 * defaults. Init stores each distant-sound entry only as a hashed sound id, sorted by distance.
 * The handler's AfterLoad then resolves each id into the matching MyAudioDefinition from the
 * loaded set. MaximumDistance and GetDefinitionForCue read those resolved definitions, so they
 * give full results only after AfterLoad has filled them in. GetObjectBuilder writes the settings
 * back from SoundData rather than from the properties.
 */
using System;
using System.Collections.Generic;
using VRage.Audio;
using VRage.Data.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;

namespace VRage.Definitions.Audio
{
    /// <summary>
    /// Definition of a sound.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_AudioDefinition), typeof(AudioDefinitionHandler))]
    public class MyAudioDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Links distant sounds to their definitions once the set is loaded, since Init alone
        /// stores only their hashed ids.
        /// </summary>
        protected class AudioDefinitionHandler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                base.AfterLoad(set, definitions);
                
                foreach (MyAudioDefinition definition in definitions)
                {
                    // Indexes the list instead of using foreach because each entry is a struct
                    // that must be replaced, not edited in place.
                    for (int i = 0; i < definition.m_distantSounds.Count; i++)
                    {
                        DistantSoundDefinition d = definition.m_distantSounds[i];
                        // Looks the definition up in the same set by the hashed subtype that Init
                        // stored.
                        d.SoundDefinition = set.GetDefinition<MyAudioDefinition>(d.SoundId, true);
                        // DistantSoundDefinition is a struct, so d is a copy; writing it back is
                        // what stores the resolved definition in the list.
                        definition.m_distantSounds[i] = d;
                    }
                }
            }
        }

        /// <summary>
        /// Defines the distant sounds.
        /// </summary>
        public struct DistantSoundDefinition
        {
            /// <summary>
            /// Distance of the active camera
            /// </summary>
            public float Distance;

            /// <summary>
            /// Time in milliseconds
            /// </summary>
            public float DistanceCrossfade;

            /// <summary>
            /// Hash of the sound id to be played over the distance.
            /// </summary>
            public MyStringHash SoundId;

            /// <summary>
            /// Definition, if not null then it will be used instead of SoundId
            /// </summary>
            public MyAudioDefinition SoundDefinition;
        }

        /// <summary>
        /// Holds the same settings as the properties below; GetObjectBuilder serializes from this
        /// record rather than from the properties.
        /// </summary>
        public MySoundData SoundData { get; private set; }

        public MyStringId Category { get; private set; }

        public float MaxDistance { get; private set; }

        public float UpdateDistance { get; private set; }

        public MyCurveType VolumeCurve { get; private set; }

        public float Volume { get; private set; }

        public float VolumeVariation { get; private set; }

        public bool DisablePitchEffects { get; private set; }

        public float Pitch { get; private set; }

        public float PitchVariation { get; private set; }

        public int SoundLimit { get; private set; }

        public bool StreamSound { get; private set; }

        public bool Loopable { get; private set; }

        public long IntervalBetweenPlaybackMS { get; private set; }

        public MyStringId DynamicMusicCategory { get; private set;  }

        public MyMusicTrack MusicTrack { get; private set; }

        public int DynamicMusicAmount { get; private set; }

        private List<MyAudioWave> m_waves = new List<MyAudioWave>();
        public IReadOnlyList<MyAudioWave> Waves { get { return m_waves; } }

        /// <summary>
        /// Kept sorted by ascending Distance; entries hold only SoundId until the handler's
        /// AfterLoad fills SoundDefinition.
        /// </summary>
        private List<DistantSoundDefinition> m_distantSounds = new List<DistantSoundDefinition>();
        /// <summary>
        /// Defines the sounds to be switched playback at a certain distance of the active camera.
        /// </summary>
        public IReadOnlyList<DistantSoundDefinition> DistantSounds { get { return m_distantSounds; } }

        /// <summary>
        /// Id to play a cue for this sound
        /// </summary>
        public MyCueId CueId { get { return new VRage.Audio.MyCueId(Id.SubtypeId); } }

        /// <summary>
        /// True when Category reads "hud" in any letter case, for example "HUD" or "Hud".
        /// </summary>
        public bool IsHudCue { get { return StringComparer.InvariantCultureIgnoreCase.Equals(Category.ToString(), "hud"); } }

        /// <summary>
        /// Maximum distance of this sound and all it's related distant sounds
        /// </summary>
        public float MaximumDistance
        {
            // Takes the largest of this sound's MaxDistance and the MaximumDistance of each
            // distant sound, recursing through their own distant sounds. For example, MaxDistance
            // 50 with distant sounds reaching 200 and 400 gives 400. It reads SoundDefinition,
            // which only the handler's AfterLoad sets.
            get
            {
                float d = MaxDistance;
                if (DistantSounds != null)
                {
                    foreach (var sound in DistantSounds)
                    {
                        d = Math.Max(d, sound.SoundDefinition.MaximumDistance);
                    }
                }
                return d;
            }
        }

        /// <summary>
        /// Missing builder values fall back to MaxDistance 50, Volume 1, Pitch 1 and a Constant
        /// volume curve, with zero or false for the rest.
        /// </summary>
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var sound = builder as MyObjectBuilder_AudioDefinition;
            Category = MyStringId.GetOrCompute(sound.Category);
            MaxDistance = sound.MaxDistance ?? 50f;
            UpdateDistance = sound.UpdateDistance ?? 0f;
            VolumeCurve = sound.VolumeCurve ?? MyCurveType.Constant;
            Volume = sound.Volume ?? 1f;
            VolumeVariation = sound.VolumeVariation ?? 0f;
            DisablePitchEffects = sound.DisablePitchEffects ?? false;
            Pitch = sound.Pitch ?? 1f;
            PitchVariation = sound.PitchVariation ?? 0f;
            SoundLimit = sound.SoundLimit ?? 0;
            StreamSound = sound.StreamSound ?? false;
            Loopable = sound.Loopable ?? false;
            IntervalBetweenPlaybackMS = sound.IntervalBetweenPlaybackMS ?? 0;
            DynamicMusicCategory = MyStringId.GetOrCompute(sound.DynamicMusicCategory);
            // MusicTrack stays default unless at least one of the transition or music category
            // strings has text; a whitespace-only string counts as empty.
            MusicTrack = default(MyMusicTrack);
            if (!String.IsNullOrWhiteSpace(sound.TransitionCategory) || !String.IsNullOrWhiteSpace(sound.MusicCategory))
            {
                MusicTrack = new Data.Audio.MyMusicTrack { TransitionCategory = MyStringId.GetOrCompute(sound.TransitionCategory), MusicCategory = MyStringId.GetOrCompute(sound.MusicCategory) };
            }
            // Clearing first means a repeated Init replaces the waves and distant sounds rather
            // than appending to them.
            m_waves.Clear();
            if(sound.Waves != null)
                foreach(var w in sound.Waves)
                    m_waves.Add(w.ToWave(Package));
            m_distantSounds.Clear();
            if (sound.DistantSounds != null)
            {
                foreach (var ds in sound.DistantSounds)
                {
                    DistantSoundDefinition d = new DistantSoundDefinition()
                    {
                        Distance = ds.Distance,
                        DistanceCrossfade = ds.DistanceCrossfade,
                        SoundId = MyStringHash.GetOrCompute(ds.Sound),
                    };
                    m_distantSounds.Add(d);
                }

                // Orders entries by ascending Distance, so builder entries at 500 and 100 end up
                // as [100, 500] however they were listed.
                m_distantSounds.Sort((x, y) => x.Distance.CompareTo(y.Distance));
            }
            //SoundDefinition section
            SoundData = new MySoundData();
            SoundData.SubtypeId = MyStringHash.GetOrCompute(sound.Id.SubtypeId);
            SoundData.Category = MyStringId.GetOrCompute(sound.Category);
            SoundData.MaxDistance = sound.MaxDistance ?? 50f;
            SoundData.UpdateDistance = sound.UpdateDistance ?? 0f;
            SoundData.VolumeCurve = sound.VolumeCurve ?? MyCurveType.Constant;
            SoundData.Volume = sound.Volume ?? 1f;
            SoundData.VolumeVariation = sound.VolumeVariation ?? 0f;
            SoundData.DisablePitchEffects = sound.DisablePitchEffects ?? false;
            SoundData.Pitch = sound.Pitch ?? 1f;
            SoundData.PitchVariation = sound.PitchVariation ?? 0f;
            SoundData.SoundLimit = sound.SoundLimit ?? 0;
            SoundData.StreamSound = sound.StreamSound ?? false;
            SoundData.Loopable = sound.Loopable ?? false;
            SoundData.IntervalBetweenPlaybackMS = sound.IntervalBetweenPlaybackMS ?? 0;
            SoundData.DynamicMusicCategory = MyStringId.GetOrCompute(sound.DynamicMusicCategory);
            // Unlike the MusicTrack property, SoundData's track always gets both category ids
            // computed, even when the strings are blank.
            SoundData.MusicTrack = default(MyMusicTrack);
            SoundData.MusicTrack.TransitionCategory = MyStringId.GetOrCompute(sound.TransitionCategory);
            SoundData.MusicTrack.MusicCategory = MyStringId.GetOrCompute(sound.MusicCategory);
            // SoundData.Waves and SoundData.DistantSounds are only assigned when the builder has
            // the matching list; otherwise they keep whatever MySoundData starts with.
            if (sound.Waves != null)
            {
                SoundData.Waves = new List<MyAudioWave>(sound.Waves.Count);
                foreach (var w in sound.Waves)
                    SoundData.Waves.Add(w.ToWave(Package));
            }
            if (sound.DistantSounds != null)
            {
                SoundData.DistantSounds = new List<DistantSound>(sound.DistantSounds.Count);
                foreach (var ds in sound.DistantSounds)
                {
                    SoundData.DistantSounds.Add((DistantSound)ds);
                }
                // Uses the same ascending Distance order as m_distantSounds.
                SoundData.DistantSounds.Sort((x, y) => x.Distance.CompareTo(y.Distance));
            }
        }

        /// <summary>
        /// Builds on the base builder and copies every audio setting back from SoundData, so values
        /// carry the defaults Init applied: a builder with no MaxDistance comes back with 50.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var sound = (MyObjectBuilder_AudioDefinition)base.GetObjectBuilder();
            sound.Category = SoundData.Category.String ;
            sound.MaxDistance = SoundData.MaxDistance;
            sound.UpdateDistance = SoundData.UpdateDistance;
            sound.VolumeCurve = SoundData.VolumeCurve;
            sound.Volume = SoundData.Volume;
            sound.VolumeVariation = SoundData.VolumeVariation;
            sound.DisablePitchEffects = SoundData.DisablePitchEffects;
            sound.Pitch = SoundData.Pitch;
            sound.PitchVariation = SoundData.PitchVariation;
            sound.SoundLimit = SoundData.SoundLimit;
            sound.StreamSound = SoundData.StreamSound;
            sound.Loopable = SoundData.Loopable;
            sound.IntervalBetweenPlaybackMS = SoundData.IntervalBetweenPlaybackMS;
            sound.DynamicMusicCategory = SoundData.DynamicMusicCategory.String;
            sound.TransitionCategory = SoundData.MusicTrack.TransitionCategory.String;
            sound.MusicCategory = SoundData.MusicTrack.MusicCategory.String;
            // Lists are written only when SoundData has them, leaving the builder's lists unset
            // otherwise.
            if (SoundData.Waves != null)
            {
                sound.Waves = new List<MyObjectBuilder_AudioDefinition.Wave>(SoundData.Waves.Count);
                foreach (var w in SoundData.Waves)
                    sound.Waves.Add((MyObjectBuilder_AudioDefinition.Wave)w);
            }
            if (SoundData.DistantSounds != null)
            {
                sound.DistantSounds = new List<MyObjectBuilder_AudioDefinition.DistantSoundBuilder>(SoundData.DistantSounds.Count);
                foreach (var ds in SoundData.DistantSounds)
                {
                    sound.DistantSounds.Add((MyObjectBuilder_AudioDefinition.DistantSoundBuilder)ds);
                }
            }
            return sound;
        }

        /// <summary>
        /// Returns definition of the distant sound to be played given a hash id.
        /// </summary>
        /// <param name="cueId">Use the id of this definition to return this definition.</param>
        public MyAudioDefinition GetDefinitionForCue(MyCueId cueId)
        {
            // Matches this definition's own subtype first, then the first distant sound with the
            // same hash, returning that entry's SoundDefinition, which is null until AfterLoad
            // resolves it. Returns null when nothing matches.
            if (cueId.Hash == this.Id.SubtypeId)
                return this;

            foreach (var d in m_distantSounds)
            {
                if (d.SoundId == cueId.Hash)
                    return d.SoundDefinition;
            }
            return null;
        }
    }
}
