using Xunit;

// The timing rules (moderators, timers) are measured against the clock: tests run one at a time so that
// a busy thread pool does not delay their callbacks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
