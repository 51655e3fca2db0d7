/*
 * Typing an incident ID enables Send. Send disables both buttons and hands the trimmed ID to a
 * BackgroundWorker, whose DoWork collects, zips and uploads the logs off the UI thread.
 * RunWorkerCompleted runs back on the UI thread, turns the buttons on again and reports success
 * only when no exception escaped DoWork and ZipAndSend returned true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace QInformationSender
{
    /// <summary>
    /// The log-sending dialog: gathers the logs, zips them under the incident ID the user enters
    /// and uploads them, in the background.
    /// </summary>
    public partial class AgentUploadWindow : Window
    {
        private readonly BackgroundWorker sendWorker = new BackgroundWorker();

        public AgentUploadWindow()
        {
            this.InitializeComponent();
            this.sendWorker.DoWork += this.DoSendWork;
            this.sendWorker.RunWorkerCompleted += this.OnSendComplete;
        }

        private void OnIncidentIdChanged(object sender, TextChangedEventArgs e)
        {
            // Send stays off while an upload runs, so this handler never lets a second
            // RunWorkerAsync start on the busy worker, which would throw.
            this.SendButton.IsEnabled = !this.sendWorker.IsBusy && this.IncidentIdBox.Text.Trim().Length > 0;
        }

        private void OnSendClick(object sender, RoutedEventArgs e)
        {
            this.SendButton.IsEnabled = false;
            this.CloseButton.IsEnabled = false;
            this.StatusText.Text = "Sending the log files...";
            this.sendWorker.RunWorkerAsync(this.IncidentIdBox.Text.Trim());
        }

        private void DoSendWork(object sender, DoWorkEventArgs e)
        {
            var collector = new QWInformationCollector { IncidentID = (string)e.Argument };
            collector.StartProcessing();
            e.Result = collector.ZipAndSend();
        }

        private void OnSendComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            this.CloseButton.IsEnabled = true;
            this.SendButton.IsEnabled = true;
            // Result is read only when Error is null, because reading Result after DoWork threw
            // raises that exception again.
            this.StatusText.Text = e.Error == null && (bool)e.Result
                ? "The log files were sent."
                : "The log files could not be sent. Check your connection and sign-in, then try again.";
        }
    }
}
