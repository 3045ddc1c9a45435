/*
 * Runs one BackgroundMethod at a time through a shared BackgroundProcessing.
 * StartABackgroundProcess records the method, takes its initial values and starts processing. The
 * background-thread callback runs that method's DoWork, and the processor's completion is
 * re-raised with the method attached so subscribers can read AllOk and ErrorMessage.
 */
using PCBA.Data.Interfaces;
using GARVAREN.Common.Logging;
using PCBA.Data.Logging;
using SharedCode;
using System;


namespace PCBA.Data.BackgroundMethods
{
    public class BackgroundMethodHandler: IBackgroundWorkerHelper
    {
        #region Properties

        /// <summary>
        /// Only one method is tracked. Starting another before completion replaces it, and the
        /// later DoWork call and completion event then refer to the new one.
        /// </summary>
        private BackgroundMethod CurrentMethod;

        private BackgroundProcessing _myBackgroundProcessor;
        public BackgroundProcessing MyBackgroundProcessor
        {
            get
            {
                // Created on first use and subscribed once, so repeated starts reuse one processor
                // and never attach the completion handler twice.
                if (_myBackgroundProcessor == null)
                {
                    _myBackgroundProcessor = new BackgroundProcessing(this);
                    _myBackgroundProcessor.BackgroundWorker_Completed += BackgroundWorker_AllCompleted;
                }

                return _myBackgroundProcessor;
            }
        }

        #endregion Properties

        #region BackgroundWorker Handler Methods
        public void StartABackgroundProcess(BackgroundMethod backmethod)
        {
            CurrentMethod = backmethod;
            BackgroundValues vals=CurrentMethod.GetInitialValues();
            MyBackgroundProcessor.StartProcessing(vals.title, vals.label, vals.msg, vals.totalMain, vals.labelMain, vals.totalSecondary, vals.labelSecondary);
        }

        public void BackgroundWorker_MainWork_BackgroundThread()
        {
            CurrentMethod.DoWork(MyBackgroundProcessor);
        }

        public event EventHandler<BackgroundMethod> BackgroundWorker_Completed;

        private void BackgroundWorker_AllCompleted(object sender, EventArgs e)
        {
            EventHandler<BackgroundMethod> handler = BackgroundWorker_Completed;
            if (null != handler) handler(this, CurrentMethod);
        }
        #endregion BackgroundWorker Handler Methods
    }
}
