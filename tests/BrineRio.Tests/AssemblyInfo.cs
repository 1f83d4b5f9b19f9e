using Xunit;

// Scheduler, SettingsManager, IdeContext and the HTTP cache are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
