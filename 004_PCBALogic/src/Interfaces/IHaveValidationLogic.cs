namespace PCBA.Logic.Interfaces
{
    interface IHaveValidationLogic
    {
        bool AllOk { get; }
        int ErrorCount { get; }
        string ErrorMessage { get; }
    }

}
