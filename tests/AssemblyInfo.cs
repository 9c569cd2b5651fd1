using Xunit;

// The stand-in engine and the UI hold global state (the frame loop, GRoot), as the engine does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
