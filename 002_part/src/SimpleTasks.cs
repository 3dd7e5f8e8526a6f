/*
 * A console walkthrough of the Task Parallel Library, run as a series of sections that each wait
 * for their tasks before prompting for Enter. It creates tasks in several ways: with a constructor
 * plus Start, with Task.Run and with Task.Factory.StartNew. It then shows passing state and
 * returning values, waiting on groups, continuations, attached children, cancellation and fault
 * handling. A watcher task polls the shared task objects to print their Status values while they
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SimpleTasks
{
	class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("\n --------------Casual task Start---------------------");
            // A task built with the constructor stays in the Created state and does nothing until
            // Start is called.
            var t1 = new Task(() =>
            {
                Console.WriteLine("First task is working");
                Thread.Sleep(1000);
                Console.WriteLine("First taks has finished");
            });
            t1.Start();
            // Wait blocks Main until the task completes, so each section's output stays separate
            // from the next.
            t1.Wait();



            Console.WriteLine("\n --------------Casual task Run-----------------------");
            // Task.Run queues the delegate to the thread pool at once, so no Start call is needed.
            t1 = Task.Run(() =>
            {
                Console.WriteLine("Task Run is working");
                Thread.Sleep(1000);
                Console.WriteLine("Task Run has finished");
            });
            t1.Wait();



            Console.WriteLine("\n --------------Task Factory--------------------------");
            t1 = Task.Factory.StartNew(() =>
            {
                Console.WriteLine("Task Factory is working");
                Thread.Sleep(1000);
                Console.WriteLine("Task Factory has finished");
            });
            t1.Wait();
            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            //-------------------One of a few----------------------------------------------------------------------
            Console.WriteLine("\n --------------Many tasks---------------------------");
            Action action = () =>
            {
                Console.WriteLine($"Task no {Task.CurrentId} has started");
                // SpinWait busy-loops for a random count of up to 300 million iterations, so the
                // ten tasks take different times and can finish in a different order than they
                // started.
                Thread.SpinWait(new Random().Next(300000000));
                Console.WriteLine($"Task no {Task.CurrentId} has finished");
            };

            List<Task> tasks = new List<Task>();
            for (int i = 0; i < 10; i++)
                tasks.Add(new Task(action));

            // Every task is started before any Wait, so all ten run concurrently. Waiting on them
            // in list order only blocks Main until the slowest has finished.
            tasks.ForEach(t => t.Start());
            tasks.ForEach(t => t.Wait());
            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            //-------------Passing data to the task----------------------------------------------------------------
            Console.WriteLine("\n --------------Passing data to the task-----------------");
            // The second constructor argument is handed to the delegate as its object parameter,
            // which is why it is cast back to string.
            var test = new Task((o) =>
            {
                for (int i = 0; i < 5; ++i)
                {
                    Thread.Sleep(200);
                    Console.WriteLine((string)o + " " + i);
                }
            }, "Bla ble blu...");
            test.Start();
            test.Wait();
            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            //---------------Returning value------------------------------------------------------------------------
            Console.WriteLine("\n --------------Returning value--------------------");
            var returning = Task.Run(() =>
            {
                Thread.Sleep(1000);
                return 5;
            });

            Console.WriteLine("We are waiting for the task to return a value");
            // Reading Result blocks until the task has produced its value, about one second here,
            // and then returns 5.
            int ret = returning.Result;
            Console.WriteLine($"We got value {ret}");
            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            //---------------Wait for all---------------------------------------------------------------------------
            Console.WriteLine("\n --------------Wait for all----------------");
            var all = new Task[3];
            for (int i = 0; i < 3; i++)
            {
                all[i] = Task.Run(() =>
                {
                    Console.WriteLine("One of 3 is waiting");
                    Thread.Sleep(i * 500);
                    Console.WriteLine("One of 3 has finished");
                });
            }
            Console.WriteLine("Waiting for all 3");
            Task.WaitAll(all);
            Console.WriteLine("Got all 3");

            var whenAll = Task.WhenAll(all);
            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();




            Console.WriteLine("\n --------------Wrong passing data to the task-----");
            var wrongTasks = new Task<int>[3];

            for (int i = 0; i < 3; ++i)
            {
                wrongTasks[i] = Task.Run(() =>
                {
                    Thread.Sleep(i * 500);
                    return i * 2;
                });
            }
            var wrongWhenAll = Task.WhenAll(wrongTasks);
            foreach (var result in wrongWhenAll.Result)
            {
                Console.WriteLine($"The task counted and unfortunately returned: {result}");
            }

            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            Console.WriteLine("\n --------------Correct data passing to the task WhenAll---");
            var correctTasks = new Task<int>[3];
            for (int i = 0; i < 3; ++i)
                correctTasks[i] = new Task<int>((o) =>
                {
                    // Each task gets its own copy of i as boxed state at creation. For example,
                    // the task given 2 sleeps 1000 ms and returns 4.
                    Thread.Sleep((int)o * 500);
                    return (int)o * 2;
                }, i);

            // These tasks were built with the constructor, so they must be started before
            // WhenAll's Result is read, or that read would block forever.
            correctTasks.ToList().ForEach(t => t.Start());
            var correctWhenAll = Task.WhenAll(correctTasks);
            // WhenAll's result array follows the order of the input array, not the order of
            // completion, so the lines print 0, 2, 4.
            correctWhenAll.Result.ToList().ForEach((i) => Console.WriteLine($"The task counted and returned correctly: {i}"));



            Console.WriteLine("Press Enter to go to the next example"); Console.ReadLine();



            Console.WriteLine("\n --------------States of Tasks----------------------");
            //------arrange for all uses-------
            Task normalTask = new Task(() =>
            {
                Console.WriteLine("normalTask has started");
                Thread.Sleep(200);

                // AttachedToParent ties this child to normalTask. normalTask then shows
                // WaitingForChildrenToComplete after its own body ends and completes only once the
                // child has finished.
                Task nestedChild = Task.Factory.StartNew(() =>
                {
                    Console.WriteLine("childTask  has started");
                    Thread.Sleep(200);
                    Console.WriteLine("childTask  has finished.");
                }, TaskCreationOptions.AttachedToParent);

                Console.WriteLine("normalTask has finished");
            });


            // The continuation is scheduled when normalTask completes, child included. Because its
            // body throws, contiTask ends in the Faulted state.
            Task contiTask = normalTask.ContinueWith(x =>
            {
                Console.WriteLine("contitask  has started");
                Thread.Sleep(200);
                throw new Exception("OMG We have an Error from contiTask!!!");
            });

            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;
            // Passing the token to StartNew lets a ThrowIfCancellationRequested on that same token
            // mark the task Canceled rather than Faulted.
            Task cancelTask = Task.Factory.StartNew(() =>
            {
                cancelToken.ThrowIfCancellationRequested();
                Console.WriteLine("cancelTask has started");
                Thread.Sleep(500);
                // The token is cancelled about 400 ms after this task was queued, while it is
                // still sleeping. This second check therefore throws, and "cancelTask has
                // finished" is not printed.
                cancelToken.ThrowIfCancellationRequested();
                Console.WriteLine("cancelTask has finished");

            }, cancelToken);
           
            Console.WriteLine($"###     cancelTask Task status just after creation {cancelTask.Status}");
            
            //the task will output status of the other 3 tasks (normalTask,contiTask,cancelTask)

            Task viewer = Task.Factory.StartNew(() =>
            {
                // Eight polls at 100 ms intervals sample the three statuses over roughly 800 ms,
                // which covers the parent, child and continuation timings.
                var count = 8;
                while (count-- > 0)
                {
                    //the process happens to fast.To be able to catch it i will use Sleep.
                    Thread.Sleep(100);
                    Console.WriteLine($"###     normal Task status {normalTask.Status}");
                    Console.WriteLine($"###      conti Task status {contiTask.Status}");
                    Console.WriteLine($"### cancelTask Task status {cancelTask.Status}");
                }
            });


            //start all
            Thread.Sleep(200);
            // normalTask is started only after a 200 ms delay, so the viewer's first samples show
            // it still in the Created state.
            normalTask.Start();// Status=WaitingToRun
            Thread.Sleep(200);
            cancelTokenSource.Cancel();

            
            try
            {
                // cancelTask is not in this list, so its cancellation does not add to the
                // exception raised here. contiTask's fault makes WaitAll throw an
                // AggregateException.
                Task.WaitAll(normalTask, viewer, contiTask); //wait till it finishes 
            }
            catch (Exception e)
            {
                // The AggregateException wraps the continuation's exception, so InnerException
                // holds the message thrown by contiTask.
                Console.WriteLine(e.InnerException.Message ?? "");
            }

            Console.ReadLine();
        }
    }
}
