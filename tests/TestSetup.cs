using Xunit;

// Tests that create windows or set process-wide state run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
