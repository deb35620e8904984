// WinForms text measuring under Mono is not thread-safe: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
