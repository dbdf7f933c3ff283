using Xunit;

// The framework's program information, log, user interaction and the simulated bench are shared
// by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
