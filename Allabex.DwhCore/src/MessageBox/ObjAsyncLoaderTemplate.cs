/*
 * Base class for loading data off the UI thread with a BackgroundWorker. A subclass implements
 * LoadDataProc, which runs on the worker thread with the arguments given to the constructor; its
 * result is stored for Data, and QueryComplete is then raised with the worker's completion
 * arguments (RunWorkerCompletedEventArgs). If LoadDataProc throws, Data is not updated and
 * QueryComplete still fires, with the exception in the arguments' Error. Calling StartQuery again
 * while the worker is busy makes RunWorkerAsync throw.
 */
namespace Allabex.DwhCore.MessageBox
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public abstract class ObjAsyncLoaderTemplate : IObjAsyncLoader
    {
        private object[] args;
        private object data;
        private EventHandler queryComplete;

        protected abstract object LoadDataProc(params object[] args);

        private readonly BackgroundWorker bgw = new BackgroundWorker();

        public ObjAsyncLoaderTemplate(object [] args)
        {
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            this.args = args;
        }

        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (queryComplete != null)                
                queryComplete(this,e);
        }

        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.data=LoadDataProc(args);
        }

        public void StartQuery(params object [] args)
        {
            bgw.RunWorkerAsync();
        }
    
        /// <summary>
        /// Null until the first load completes; it is read without locking, so read it only after
        /// QueryComplete.
        /// </summary>
        public object Data
        {
            get { return this.data; }
        }

        public event EventHandler QueryComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { queryComplete += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { queryComplete -= value; }
        }
    }
}
