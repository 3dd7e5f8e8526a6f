/*
 * Runs the example programs' entry points and the Worker's two asynchronous work methods while
 * console output is captured, then checks the printed lines. Program tests compare output against
 * expected lines and counts. Worker tests also check the task status and the progress values it
 * reported. Each Worker test is repeated for both work methods through a shared delegate list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CancelationExamples;
using Xunit;

// The tests capture the one console of the process, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExamplesTests
{
    public class ProgramTests
    {
        // Runs the action with empty standard input, as CI runs the programs, and returns the lines it printed.
        static string[] Output(Action run)
        {
            // The originals are saved so the finally block can restore them even if the action
            // throws; otherwise later tests would write into this discarded writer.
            TextWriter stdout = Console.Out;
            TextReader stdin = Console.In;
            var output = new StringWriter();
            Console.SetOut(output);
            // Empty input means a program that reads a line or key gets end of input at once
            // instead of waiting for a user.
            Console.SetIn(new StringReader(""));
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }
            // A trailing newline leaves a last empty element, which the assertions simply ignore.
            return output.ToString().Split(Environment.NewLine);
        }

        /// <summary>
        /// Main is invoked with one empty argument array; an exception thrown by Main arrives
        /// wrapped in a TargetInvocationException and fails the test.
        /// </summary>
        static string[] RunMain(Assembly program) =>
            Output(() => program.EntryPoint.Invoke(null, new object[] { new string[0] }));

        [Fact]
        public void CancellationProgramEndsEachJobAsItsTokenOrders()
        {
            var lines = RunMain(typeof(Worker).Assembly);

            Assert.Contains(lines, l => l.StartsWith("Simon's work was Canceled: "));
            Assert.Contains("Synchronous work ordered and completed with the status Canceled", lines);
            Assert.Contains("Worker Piter regrets to stop work", lines);
            Assert.Contains("Order an employee to work asynchronously and have them report RanToCompletion", lines);
            // The aggregate message appends one " (A task was canceled.)" per inner exception, so
            // this expects exactly five canceled tasks, each also reported on its own line below.
            Assert.Contains("One or more errors occurred." + string.Concat(Enumerable.Repeat(" (A task was canceled.)", 5)), lines);
            Assert.Equal(5, lines.Count(l => l == "I caught the exceptions: A task was canceled."));
            Assert.Contains("Error: A task was canceled.", lines);
            Assert.Contains("Finally the End", lines);
            Assert.Contains("We can end here", lines);
        }

        [Fact]
        public void SimpleTasksProgramPrintsEachSectionsResult()
        {
            var lines = RunMain(Assembly.Load("SimpleTasks"));

            Assert.Contains("First taks has finished", lines);
            Assert.Contains("Task Run has finished", lines);
            Assert.Contains("Task Factory has finished", lines);
            Assert.Equal(10, lines.Count(l => l.StartsWith("Task no ") && l.EndsWith(" has finished")));
            // Sequence equality also fixes the order, so the lines must appear as 0, 1, 2, 3, 4
            // with nothing between.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => "Bla ble blu... " + i), lines.Where(l => l.StartsWith("Bla ble blu... ")));
            Assert.Contains("We got value 5", lines);
            Assert.Equal(3, lines.Count(l => l == "One of 3 has finished"));
            Assert.Contains("Got all 3", lines);
            Assert.Equal(3, lines.Count(l => l.StartsWith("The task counted and unfortunately returned: ")));
            Assert.Equal(new[] { 0, 2, 4 }.Select(i => "The task counted and returned correctly: " + i),
                lines.Where(l => l.StartsWith("The task counted and returned correctly: ")));
            Assert.Contains("OMG We have an Error from contiTask!!!", lines);
        }

        /// <summary>
        /// Records each progress value synchronously in call order, unlike Progress&lt;T&gt;, which
        /// posts reports to a captured context and could deliver them late.
        /// </summary>
        class Reports : List<int>, IProgress<int>
        {
            public void Report(int value) => Add(value);
        }

        /// <summary>
        /// Both methods share one signature, so every Worker test below exercises each of them.
        /// </summary>
        static IEnumerable<Func<int, IProgress<int>, CancellationToken, Task>> WorkMethods(Worker worker) =>
            new Func<int, IProgress<int>, CancellationToken, Task>[] { worker.WorkAsync, worker.Work2Async };

        [Fact]
        public void WorkerWithTokenCancelledBeforeStartDoesNoWork()
        {
            foreach (var work in WorkMethods(new Worker("Early")))
            {
                var reports = new Reports();
                Task task = null;
                // A token created with true is already canceled, and the task is not awaited, so
                // the method must print its message and return a canceled task before this call
                // returns.
                var lines = Output(() => task = work(3, reports, new CancellationToken(true)));

                Assert.Contains(lines, l => l.StartsWith("Task of Early was cancelled before start: "));
                Assert.Equal(TaskStatus.Canceled, task.Status);
                Assert.Empty(reports);
            }
        }

        [Fact]
        public void WorkerDoneBeforeCancellationReportsEachStep()
        {
            foreach (var work in WorkMethods(new Worker("Quick")))
            {
                var reports = new Reports();
                Task task = null;
                // Waiting inside the captured action makes sure the completion line is printed
                // before the console is restored; CancellationToken.None can never be canceled.
                var lines = Output(() => (task = work(2, reports, CancellationToken.None)).Wait());

                Assert.Contains("Worker Quick finished task", lines);
                Assert.Equal(TaskStatus.RanToCompletion, task.Status);
                // With a count of 2, the worker reports after each step, giving 1 then 2.
                Assert.Equal(new[] { 1, 2 }, reports);
            }
        }
    }
}
