/*
 * Runs slow work off the WPF UI thread and shows its results back on it. One handler reads a URL
 * from the contentViewer text, downloads it on a pool thread, and appends the body or the error
 * message to rtb. The other runs a ten-step job that moves progressBar. Both continuations run on
 * the scheduler captured in the constructor.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TaskSchedulerExample
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Captured from the UI thread's synchronization context, so continuations given this
        /// scheduler may touch controls.
        /// </summary>
        private TaskScheduler _uiScheduler;
        Progress<int> progress = null;

        public MainWindow()
        {
            InitializeComponent();
            // Progress created on the UI thread posts its callbacks there, so this lambda can set
            // progressBar.
            progress = new Progress<int>(percent =>
            {
                progressBar.Value = percent;
            });
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        private void GoBT_Click(object sender, RoutedEventArgs e)
        {
            HttpClient client = new HttpClient();


            string url = new TextRange(contentViewer.Document.ContentStart, contentViewer.Document.ContentEnd).Text;


            var task = Task.Run(() => client.GetStringAsync(url))
                             .ContinueWith(ant =>
                                  {
                                      // A fault is shown by its inner exception's message because
                                      // reading Result on a faulted task would throw.
                                      string str = ant.IsFaulted ? ant.Exception.InnerException.Message : ant.Result;
                                      rtb.AppendText(str);
                                  }, _uiScheduler);

        }

        private Task<string> SomeMethodLongReturningDataAsync(IProgress<int> progress)
        {
            return Task.Factory.StartNew(() =>
            {
                // Reports 1 through 10, one step every 500 ms, about five seconds in total.
                for (int i = 1; i <= 10; i++)
                {
                    Thread.Sleep(500);
                    progress.Report(i);
                }
                return "Here we have data with progress...";
            });
        }

        private void GoWithProgress_Click(object sender, RoutedEventArgs e)
        {
            SomeMethodLongReturningDataAsync(progress).ContinueWith(ant => 
            {
                contentViewer.AppendText(ant.Result);
            }, _uiScheduler);
        }
    }
}
