using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using VRage.Components;
using VRage.Engine;
using VRage.ParallelWorkers;
using VRage.Engine.CommandLine;

namespace VRage.Systems
{
	/// <summary>
	/// This class enables worker thread callbacks after type metadata has been initialize.
	/// </summary>
	[SystemAttribute("Workers")]
	public class WorkerSystem : EngineSystem<WorkerSystem.Parameters>, ISystemCommandLine<WorkerSystem.CommandLine>, IInitBeforeMetadata
	{
		/// <summary>
		/// Setting this flag will cause the synchronous worker scheduler to be used instead.
		/// It's a simple scheduler that defers all work to the main thread, so just serializes code execution.
		/// It's meant to ease with debugging.
		/// </summary>
		public static bool UseSynchronousScheduler;

		/// <summary>
		/// Configuration for worker scheduling.
		/// </summary>
		public class Parameters
		{
			/// <summary>
			/// All work groups in the system.
			/// </summary>
			[XmlElement("Group")]
			public List<Group> Groups = new List<Group>();
			/// <summary>
			/// Identifier of the default worker group.
			/// </summary>
			[XmlAttribute]
			public string DefaultGroup;
			/// <summary>
			/// Maximum number of concurrent worker threads in total. Overall maximum is the number of available hardware threads.
			/// -1 results in number of available hardware threads being used.
			/// </summary>
			[XmlAttribute]
			public int MaxWorkers = -1;

			/// <summary>
			/// Used only when no Synchronous switch is given on the command line.
			/// </summary>
			[XmlAttribute]
			public bool ForceSynchronous;

			/// <summary>
			/// Worker group configuration.
			/// </summary>
			/// <remarks>
			/// Note, this should be a struct because of the serialization method and lack of collection initializers in XML.
			/// </remarks>
			public struct Group
			{
				/// <summary>
				/// Identifier of the group.
				/// </summary>
				[XmlAttribute]
				public string Id;
				/// <summary>
				/// Priority of all worker threads in the group.
				/// </summary>
				[XmlAttribute]
				public ThreadPriority Priority;
				/// <summary>
				/// Minimum number of worker threads in this group.
				/// </summary>
				[XmlAttribute]
				public int Min;
				/// <summary>
				/// Ratio of worker threads being assigned to this group from the total number of available hardware threads.
				/// </summary>
				[XmlAttribute]
				public float Ratio;
			}
		}

		/// <summary>
		/// Switches are read under the "workers" prefix.
		/// </summary>
		public class CommandLine : CommandLineObject
		{
			/// <summary>
			/// Gives a key value pair for command line arguments. where a key do not start with - or /
			/// </summary>
			public override string Prefix { get {return "workers"; } }

			/// <summary>
			/// Read out the name of the command line object.
			/// </summary>
			public override string Name { get { return "Workers"; } }

			/// <summary>
			/// Maximum number of worker threads.
			/// </summary>
			[CommandLineOption("Maximum number of worker threads.", "Maximum number of worker threads to start.\nThis number is limited to the maximum number of virtual cores detected by the application. By default all available cores are used.")]
			public int? MaxCount;

			/// <summary>
			/// A null value means unset, so the configuration value applies.
			/// </summary>
			[CommandLineOption("Force the use of the synchronous work scheduler.", "Forces the use of the synchronous work scheduler.\r\nThis scheduler just queues all work to be executed by the callback runner, effectively serializing work execution.\r\nIt can be used to determine if a bug is caused by concurrent execution or to enforce determinism in situations like unit tests.")]
			public bool? Synchronous;
		}

		CommandLine m_commandLine;

		/// <summary>
		/// Relies on HandleCommandLine having run first; m_commandLine is dereferenced without a
		/// null check.
		/// </summary>
		public override void Init(Parameters configuration)
		{
			UseSynchronousScheduler = m_commandLine.Synchronous ?? configuration.ForceSynchronous;

			if (UseSynchronousScheduler)
			{
				// The synchronous manager still takes the default configuration; MaxWorkers and
				// the groups from Parameters are not applied on either path.
				var config = Workers.GetDefaultConfiguration();
				Workers.Init(new SynchronousWorkerManager(ref config));
			}
			else
				Workers.InitDefault();
		}

		void ISystemCommandLine<CommandLine>.HandleCommandLine(CommandLine args)
		{
			m_commandLine = args;
		}

		/// <summary>
		/// Completed work callbacks run on the fixed update, so they execute on the thread that
		/// drives updates.
		/// </summary>
		[FixedUpdate(true, -1)]
		void RunCallbacks()
		{
			Workers.RunCallbacks();
		}

		/// <inheritdoc />
		public void AfterMetadataInitialized()
		{ }
	}
}
