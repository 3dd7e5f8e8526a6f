/*
 * Runs four console demos one after another, each started from a synchronous Main that blocks on
 * an async MainAsync. The first three give Worker tasks a CancellationTokenSource that cancels
 * itself after 2000 ms. Each demo then reports whether the work ended by exception, by early
 * return or by finishing. The last demo cancels a hand-started task manually. Each of the first
 * two demos pauses for ENTER before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
namespace CancelationExamples
{
    class Program
    {
        static void Main(string[] args)
        {
            // GetAwaiter().GetResult() blocks Main until MainAsync ends and rethrows any exception
            // it lets escape without wrapping it in an AggregateException.
            Task.Run(async () =>
            {
                Console.WriteLine("In Main before await");
                await MainAsync(args);  
                Console.WriteLine("In Main after await");
            }).GetAwaiter().GetResult();
           
            Console.WriteLine("We can end here");
            Console.ReadLine();        
        
        }

        public async static Task MainAsync(string[] args)
        {
            Console.WriteLine("\n-------------------- method throwsing exception OCE -------------------");

            var progressSimonTask = new Progress<int>(p => Console.WriteLine($"Worker Simon has already produced {p}"));
            // The 2000 ms timeout cancels the token on its own, so whether Simon finishes depends
            // on how fast ten SpinWait units run on this machine.
            CancellationTokenSource cts = new CancellationTokenSource(2000);
            Worker worker1 = new("Simon");
            Console.WriteLine("Order an employee to work asynchronously and have them report");
            Task simonTask = worker1.WorkAsync(10, progressSimonTask, cts.Token);
            try
            {
                // A task cancelled through its own token throws TaskCanceledException when
                // awaited, which derives from OperationCanceledException, so the first catch
                // handles it and Status reads Canceled.
                await simonTask;
            }
            catch (OperationCanceledException oce)
            {
                Console.WriteLine("Simon's work was Canceled: " + oce.Message);
            }
            catch (InvalidOperationException ioe)
            {
                Console.WriteLine("During Simon's work we counght an exception: " + ioe.Message);
            }
            Console.WriteLine($"Synchronous work ordered and completed with the status {simonTask.Status}");
            Console.WriteLine("Press ENTER to continue");
            Console.ReadLine();

            Console.WriteLine("\n--------------------method ending when we have a cancellation request-------");

            var progressPiterTask = new Progress<int>(p => Console.WriteLine($"Worker Piter has already produced {p}"));
            CancellationTokenSource cts2 = new CancellationTokenSource(2000);
            Worker worker2 = new("Piter");
            Console.WriteLine("Order an employee to work asynchronously and have them report");
            // Work2Async returns quietly on cancellation, so this await does not throw and the
            // status reads RanToCompletion even when Piter stopped early.
            Task piterTask = worker2.Work2Async(10, progressPiterTask, cts2.Token);
            try
            {
                await piterTask;
               
            }
            catch (OperationCanceledException oce)
            {
                Console.WriteLine("Piter's work was Canceled: " + oce.Message);
            }
            catch (InvalidOperationException ioe)
            {
                Console.WriteLine("During Piters's work we counght an exception:: " + ioe.Message);
            }
            Console.WriteLine($"Order an employee to work asynchronously and have them report {piterTask.Status}");
            Console.WriteLine("Press ENTER to continue");
            Console.ReadLine();


            Console.WriteLine("\n-------------------- An example of ending a group of tasks-------");


            List<Progress<int>> progresses = new(5);
            List<Worker> brigade = new(5);
            List<Task> tasks = new(5);
            // One shared source means the 2000 ms timeout cancels all five workers at once.
            CancellationTokenSource ctw = new CancellationTokenSource(2000);


            for (int i = 0; i < 5; i++)
            {
                // Each lambda needs its own copy of the loop variable; capturing i directly would
                // make every report print 5, its value after the loop ends.
                int a = i;
                progresses.Add(new Progress<int>(p => Console.WriteLine($"Worker {a} has already produced {p}")));
               

                Worker worker = new("Worker " + a);
                brigade.Add(worker);
                // Last() is the Progress added just above, so each worker reports through its own
                // callback.
                tasks.Add(worker.WorkAsync(10, progresses.Last(), ctw.Token));

            }

            try
            {
                // WaitAll blocks this thread and wraps every cancellation or fault in one
                // AggregateException. The OperationCanceledException and InvalidOperationException
                // catches therefore do not see cancellations from here; the AggregateException
                // branch lists them.
                Task.WaitAll(tasks.ToArray());
            }
            catch (OperationCanceledException oce)
            {
                Console.WriteLine("The work of the brigade has been cancelled: " + oce.Message);
            }
            catch (InvalidOperationException ioe)
            {
                Console.WriteLine("The work of the brigade has been cancelled: " + ioe.Message);
            }
            catch (AggregateException ae)
            {
                Console.WriteLine(ae.Message); ;
                foreach (var ex in ae.InnerExceptions)
                {
                    Console.WriteLine("I caught the exceptions: " + ex.Message);
                }
            }





            Console.WriteLine("\n --------------Tasks Cancellation Example-------------");
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken ct = tokenSource.Token;
            // Passing the token to StartNew lets the OperationCanceledException thrown with that
            // same token mark the task Canceled rather than Faulted.
            Task task = Task.Factory.StartNew(() =>
            {
                Console.WriteLine("The task to cancel has started");
                ct.ThrowIfCancellationRequested();
                bool loop = true;
                while (loop)
                {
                    Console.WriteLine("The task to cancel is doing something there");
                    Thread.Sleep(500);
                    if (ct.IsCancellationRequested) { ct.ThrowIfCancellationRequested(); };

                }
            }, tokenSource.Token);
            // The loop sleeps 500 ms per pass, so roughly four passes run before Cancel is called.
            Thread.Sleep(2000);
            try
            {
                tokenSource.Cancel();
                // Wait reports the cancellation as an AggregateException holding a
                // TaskCanceledException, so the second catch is the one that runs.
                task.Wait();

            }
            catch (OperationCanceledException oce)
            {
                Console.WriteLine("We have an exception{0}", oce.Message);
            }
            catch (AggregateException e)
            {
                Console.WriteLine($"We have an exception {e.Message}");
                foreach (var item in e.InnerExceptions)
                {
                    Console.WriteLine($"Error: {item.Message}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Caught a general exceptionk: {ex.Message}");
            }
            finally {
                // Dispose sits in finally so the source is released on every path, after Cancel
                // has already been requested.
                tokenSource.Dispose();
                Console.WriteLine("Finally the End");
            }
        }
    }
}
