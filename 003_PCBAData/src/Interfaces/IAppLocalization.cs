/*
 * Exposes localized strings as a key-to-text dictionary.
 */
using System.Collections.Generic;

namespace PCBA.Data.Interfaces
{
    public interface IAppLocalization
    {
        Dictionary<string, string> LocalizedValues { get; }
    }
}
