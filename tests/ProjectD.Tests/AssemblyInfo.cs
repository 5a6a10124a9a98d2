using Xunit;

// The engine stand-in is static: tests run one at a time, each from Engine.Reset().
[assembly: CollectionBehavior(DisableTestParallelization = true)]
