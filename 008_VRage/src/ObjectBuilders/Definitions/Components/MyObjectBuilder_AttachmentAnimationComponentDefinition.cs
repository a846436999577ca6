/*
 * Describes keyframed animations of attachment points. Named sequences group per-attachment-point
 * animations with timed keys and timed named events, and each sequence has a wrap mode. Triggers
 * pair an event name with an animation name and a start or stop action. An initial animation and
 * an optional playback speed are also held. Old data that wraps triggers in a Triggers list
 * element is still read into the same array. The interpolation info class stores easing settings
 * as XML attributes and packs them into the equation parameter struct on request.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Library.Utils;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_AttachmentAnimationComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		public class Sequence
		{
			/// <summary>
			/// Declared order fixes the numeric values: Once is 0, Loop is 1 and PingPong is 2, and
			/// 0 is also the default of WrapMode.
			/// </summary>
			public enum AnimationWrapMode
			{
				Once,
				Loop,
				PingPong
			}

			[XmlAttribute]
			public string Name;
			[XmlAttribute]
			public AnimationWrapMode WrapMode;

			/// <summary>
			/// Events and Animations each serialize as repeated elements with no wrapper element.
			/// </summary>
			[XmlElement("Event")]
			public Event[] Events;
			[XmlElement("Animation")]
			public Animation[] Animations;

			public class Event
			{
				[XmlAttribute]
				public float Time;
				[XmlAttribute]
				public string Name;
			}

			public class Animation
			{
				[XmlAttribute]
				public string AttachmentPoint;
				[XmlElement("Key")]
				public Key[] Keys;
				/// <summary>
				/// Nullable, so a missing element stays null and is not read as zero.
				/// </summary>
				public float? ClampedDuration;

				public class Key
				{
					[XmlAttribute]
					public float Time;
					/// <summary>
					/// Holds the easing method and its overshoot, period and amplitude for this
					/// key.
					/// </summary>
					public SerializableInterpolationInfo Interpolation;
					/// <summary>
					/// Position, Euler orientation and quaternion orientation are each optional per
					/// key. A key may set any combination of them.
					/// </summary>
					public SerializableVector3D? Position;
					public SerializableVector3? OrientationEuler;
					public SerializableQuaternion? Orientation;
				}
			}
		}

		[XmlElement("Sequence")]
		public Sequence[] Sequences;

		public class AnimationEventTrigger
		{
			public enum AnimationAction
			{
				Start,
				Stop
			}

			/// <summary>
			/// Event and Animation default to empty strings, not null, when the attribute is
			/// absent.
			/// </summary>
			[XmlAttribute("Event")]
			public string EventName = string.Empty;

			[XmlAttribute("Animation")]
			public string AnimationName = string.Empty;

			[XmlAttribute("Action")]
			public AnimationAction Action;
		}

		[XmlElement("Trigger")]
		public AnimationEventTrigger[] Triggers;

		public string InitialAnimation;

		public float? InitialPlaybackSpeed;
		#region Backwards compatibility
		/// <summary>
		/// Reads the older form, where Trigger items sit inside a Triggers element. The setter
		/// writes straight into Triggers, so both forms fill the same array.
		/// </summary>
		[Obsolete("Use xmlElement 'Trigger' instead")]
		[XmlArray("Triggers")]
		[XmlArrayItem("Trigger")]
		public AnimationEventTrigger[] TriggersCompat { get { return Triggers; } set { Triggers = value; } }

		/// <summary>
		/// The XmlSerializer ShouldSerialize pattern returns false here, so the older form is read
		/// but never written. Output uses only the flat Trigger elements.
		/// </summary>
		public bool ShouldSerializeTriggersCompat() { return false; }
		#endregion Backwards compatibility
	}

	public class SerializableInterpolationInfo
	{
		[XmlAttribute]
		public InterpolationMethod Method;
		[XmlAttribute]
		public float Overshoot;
		[XmlAttribute]
		public float Period;
		[XmlAttribute]
		public float Amplitude;

		/// <summary>
		/// Left out of both XML and NoSerialize serialization. Each get builds a new parameters
		/// value from the current Amplitude, Overshoot and Period.
		/// </summary>
		[XmlIgnore]
		[NoSerialize]
		public InterpolationEquationsF.AdditionalParameters Parameters { get { return new InterpolationEquationsF.AdditionalParameters() { amplitude = Amplitude, overshoot = Overshoot, period = Period }; } }
	}
}
