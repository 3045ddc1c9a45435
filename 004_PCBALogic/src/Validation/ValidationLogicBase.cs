/*
 * Accumulates validation errors. Each AddError clears AllOk and adds one to the count, even for a
 * repeated message. It appends the message, separated from earlier ones by a line break. Nothing
 * resets it, so each run needs a new instance.
 */
using System;
using System.Linq;
using System.Text;
using PCBA.Logic.Interfaces;

namespace PCBA.Logic.Validation
{
    class ValidationLogicBase : IHaveValidationLogic
    {
        private bool allOk = true;
        private int errorCount = 0;
        private StringBuilder sb = new StringBuilder("");

        public bool AllOk => allOk;
        public int ErrorCount => errorCount;
        public string ErrorMessage => sb.ToString();

        public void AddError(string eMessage)
        {
            allOk = false;
            errorCount++;
            if(sb.ToString() == "")
            {
                sb.Append(eMessage);
            }
            else
            {
                sb.Append(Environment.NewLine + eMessage);
            }
        }
    }
}
