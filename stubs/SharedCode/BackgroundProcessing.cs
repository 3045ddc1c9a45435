/*
 * Stand-in for the host's background-work helper (global namespace): the host shows a progress window
 * while the work runs; here the work runs on a BackgroundWorker with no window, and the progress
 * values are kept in properties.
 */
using System;
using System.ComponentModel;

public interface IBackgroundWorkerHelper
{
    void BackgroundWorker_MainWork_BackgroundThread();
}

public class BackgroundProcessing
{
    private readonly IBackgroundWorkerHelper helper;

    public BackgroundProcessing(IBackgroundWorkerHelper helper)
    {
        this.helper = helper;
    }

    #region Progress

    public int MainProgress { get; private set; }
    public string MainLabel { get; private set; }
    public int SecondaryProgress { get; private set; }
    public int SecondaryTotal { get; private set; }

    public void UpdateMainProgressBar(int value)
    {
        MainProgress = value;
    }

    public void UpdateMainProgressBar(int value, string label)
    {
        MainProgress = value;
        MainLabel = label;
    }

    public void UpdateSecondaryProgressBar(int value)
    {
        SecondaryProgress = value;
    }

    public void UpdateSecondaryProgressBar(int value, int total)
    {
        SecondaryProgress = value;
        SecondaryTotal = total;
    }

    #endregion Progress

    public event EventHandler BackgroundWorker_Completed;

    /// <summary>Runs the helper's work on a background worker; BackgroundWorker_Completed follows, also when the work threw.</summary>
    public void StartProcessing(string title, string label, string msg, int totalMain, string labelMain, int totalSecondary, string labelSecondary)
    {
        MainProgress = 0;
        MainLabel = labelMain;
        SecondaryProgress = 0;
        SecondaryTotal = totalSecondary;

        BackgroundWorker worker = new BackgroundWorker();
        worker.DoWork += (sender, e) => helper.BackgroundWorker_MainWork_BackgroundThread();
        worker.RunWorkerCompleted += (sender, e) =>
        {
            if (e.Error != null)
            {
                SharedCode.SharedCode.Log.WriteError(e.Error, "Background work failed: " + title, GetType().FullName, nameof(StartProcessing));
            }
            BackgroundWorker_Completed?.Invoke(this, EventArgs.Empty);
        };
        worker.RunWorkerAsync();
    }
}
