using Xunit;

// The add-in keeps its state in MainModule's statics and in Settings.Default, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
