/*
 * Checks listing and ranking of results for one task, which the constructor creates afresh for
 * each test; times are minutes past StandIn.Start, so every ordering below is fixed by the minute
 * given.
 */
using System;
using System.Linq;
using Xunit;

namespace Pulse.Apps.Tasks.Tests
{
    public class ResultTests
    {
        TaskStore _store = StandIn.Open();
        Task _task;
        Guid _account = Guid.NewGuid();

        public ResultTests()
        {
            _task = _store.Create(Guid.NewGuid(), "A", null);
        }

        [Fact]
        public void ResultsAreListedOldestFirstForAllAccountsOrOne()
        {
            var other = Guid.NewGuid();
            TaskResult second = _store.AddResult(_task, _account, TaskResultCode.Passed, 100, 2);
            TaskResult first = _store.AddResult(_task, other, TaskResultCode.Incomplete, null, 1);
            TaskResult third = _store.AddResult(_task, _account, TaskResultCode.Failed, 40, 3);

            // Results are stored at minutes 2, 1 and 3 but listed by time, across all accounts:
            // first (minute 1), second, third.
            Assert.Equal(new[] { first.Id, second.Id, third.Id }, _store.ListTaskResults(_task).Select(r => r.Id));
            // For one account, only that account's results are listed, still oldest first.
            Assert.Equal(new[] { second.Id, third.Id }, _store.ListResults(_task, _account).Select(r => r.Id));
            TaskResult read = _store.ListResults(_task, other).Single();
            // A result stored without a percentage reads back with a null PercentComplete.
            Assert.Equal(new object[] { other, null, TaskResultCode.Incomplete, StandIn.Start.AddMinutes(1), _task.Id },
                new object[] { read.AccountId, read.PercentComplete, read.Result, read.CreatedUtc, read.TaskId });
        }

        [Fact]
        public void BestIsHighestCodeThenPercentThenNewestAndLastIsNewest()
        {
            // Best is the Passed 80 at minute 3: the Complete 100 loses, so Passed ranks above it;
            // 80 beats 20; and of the two 80s the newer wins. Last is the Failed at minute 5
            // whatever its code, and the other account's result is ignored.
            _store.AddResult(_task, _account, TaskResultCode.Passed, 80, 1);
            _store.AddResult(_task, _account, TaskResultCode.Passed, 20, 2);
            TaskResult best = _store.AddResult(_task, _account, TaskResultCode.Passed, 80, 3);
            _store.AddResult(_task, _account, TaskResultCode.Complete, 100, 4);
            TaskResult last = _store.AddResult(_task, _account, TaskResultCode.Failed, 10, 5);
            _store.AddResult(_task, Guid.NewGuid(), TaskResultCode.Passed, 100, 6);

            Assert.Equal(best.Id, _store.GetBestResult(_task, _account).Id);
            Assert.Equal(last.Id, _store.GetLastResult(_task, _account).Id);
            // An account with no results gets null from both lookups.
            Assert.Null(_store.GetBestResult(_task, Guid.NewGuid()));
            Assert.Null(_store.GetLastResult(_task, Guid.NewGuid()));
        }
    }
}
