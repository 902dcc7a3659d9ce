using Xunit;

// Every test boots the one game of the process through the example host's start-up class, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
