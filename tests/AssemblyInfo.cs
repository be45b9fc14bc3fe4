// Several tests host WCF services and HTTP listeners on 127.0.0.1; Mono's HTTP stack is not reliable
// with several of them opening and closing at once, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
