// The parts keep their paths and settings in statics (I4Framework.Prop ...), which several test classes set:
// the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
