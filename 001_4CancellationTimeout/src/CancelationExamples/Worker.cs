/*
 * Worker runs a CPU-bound loop of count busy-wait units on a task it creates and starts itself. It
 * reports each finished unit through an optional IProgress. The two methods differ only in how
 * they react to cancellation: WorkAsync throws, so the task ends Canceled, while Work2Async
 * returns, so the task ends RanToCompletion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;



namespace CancelationExamples
{
    public class Worker
    {
        public string Name { get; }
        public Worker(string name) { Name = name;}
        

        public Task WorkAsync(int count, IProgress<int> progress, CancellationToken ct)
        {
            Console.WriteLine("Worker " +  Name + " start working....");
            Task task = new Task(() => 
            {
                for (int i = 1; i <= count; i++)
                {
                    // The token is checked only between units, so a SpinWait already running
                    // always completes before cancellation takes effect.
                    ct.ThrowIfCancellationRequested();
                    Thread.SpinWait(100000000);
                    if (progress !=  null) progress.Report(i);
                }
                Console.WriteLine("Worker " + Name +" finished task");
            }, ct);
            Console.WriteLine($"The task status of worker {Name} before start is: {task.Status}");
            try
            {
                // Start throws InvalidOperationException when the token was already cancelled at
                // construction. The catch absorbs it and the already Canceled task is still
                // returned.
                task.Start();
            }
            catch (InvalidOperationException ioe)
            {
                Console.WriteLine("Task of " + Name + " was cancelled before start: " + ioe.Message);
            };

            Console.WriteLine($"The task status of worker {Name} after start is: {task.Status}");
            return task;
        }


        /// <summary>
        /// Same setup as WorkAsync, but cancellation leads to an early return instead of an
        /// exception.
        /// </summary>
        public Task Work2Async(int count, IProgress<int> progress, CancellationToken ct)
        {
            Console.WriteLine("Worker " + Name + " start working....");
            Task task = new Task(() => 
            {
                for (int i = 1; i <= count; i++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        Console.WriteLine("Worker " + Name + " regrets to stop work");
                        // Returning ends the task normally, so callers cannot tell from the status
                        // that the work stopped before count units.
                        return;
                    }
                    Thread.SpinWait(100000000);
                    if (progress != null) progress.Report(i);

                }
                Console.WriteLine("Worker " + Name + " finished task");

            },ct);
            Console.WriteLine($"Task status of worker {Name} before start is: {task.Status}");
            try 
            {
                task.Start();
            } 
            catch (InvalidOperationException ioe)
            {
                Console.WriteLine("Task of " + Name + " was cancelled before start: " + ioe.Message);
            }
            Console.WriteLine($"Task status of worker {Name} after start is: {task.Status}");
            return task;
        }
    }
}
