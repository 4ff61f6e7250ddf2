using Xunit;

// The parts keep process-wide state (FenveRaManager, the add-in's globals, caches), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
