using Xunit;

// The program keeps its selections (DUT family, board, BD address pool) in static state and the
// tests share serial ports, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
