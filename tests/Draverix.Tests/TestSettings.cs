using Xunit;

// The tests share one database, whose stand-in lets one writer in at a time: run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
