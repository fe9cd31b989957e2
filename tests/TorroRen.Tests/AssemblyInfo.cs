using Xunit;

// The tests share one private MariaDB database and one GTK main loop: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
