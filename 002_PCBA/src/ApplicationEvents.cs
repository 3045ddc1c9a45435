using System.Runtime.InteropServices;

namespace PCBA
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ApplicationEvents
    {
        // Called by the client when it closes, to give back the license
        void ReleaseLicense();
    }
}
