// Test classes run one after another: Mono's class loader can deadlock when test classes load
// the engine's types on several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
