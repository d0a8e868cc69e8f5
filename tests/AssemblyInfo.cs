// The stand-in engine keeps one scene and one player loop, so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
