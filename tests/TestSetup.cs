using Xunit;

// The unit system and the databases are static state of the program: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
