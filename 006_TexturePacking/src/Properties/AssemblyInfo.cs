using System.Runtime.CompilerServices;

// The tests run the jobs through the internal JobController.
[assembly: InternalsVisibleTo("VRage.Tests")]
