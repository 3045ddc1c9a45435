/*
 * Contract for an object that collects validation errors and reports their count and text.
 */
namespace PCBA.Logic.Interfaces
{
    public interface IHaveValidationLogic
    {
        bool AllOk { get; }
        int ErrorCount { get; }
        string ErrorMessage { get; }
        void AddError(string eMessage);
    }
}
