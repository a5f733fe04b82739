using Xunit;

// one MT4 pipe name and one settings folder per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]
