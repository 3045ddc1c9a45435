/*
 * Base type for work run by BackgroundMethodHandler. GetInitialValues supplies the start values
 * for StartProcessing, and DoWork then does the work. Subclasses report failure by clearing AllOk
 * and setting ErrorMessage.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;
using SharedCode;

namespace PCBA.Data.BackgroundMethods
{
    public abstract class BackgroundMethod
    {
        #region Properties

        private bool allOk = true;
        public bool AllOk { get { return allOk; } set { allOk = value; } }

        private string errorMessage = "";
        public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }
        #endregion Properties

        #region Primary Methods
        public abstract BackgroundValues GetInitialValues();
        public abstract void DoWork(BackgroundProcessing backgroundProcessing);

        #endregion Primary Methods
    }

    /// <summary>
    /// Its fields are passed one by one, in declared order, to StartProcessing.
    /// </summary>
    public struct BackgroundValues
    {
        public string title;
        public string label;
        public string msg;
        public int totalMain;
        public string labelMain;
        public int totalSecondary;
        public string labelSecondary;


    }
}
