using Xunit;

// 测试共用GlobalValues和程序目录下的数据库，不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
