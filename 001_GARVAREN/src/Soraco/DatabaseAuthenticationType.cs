/*
 * Chooses integrated Windows login or SQL login; Windows is the default.
 */
using System.Reflection.Emit;

namespace GARVAREN.Soraco
{
    internal enum DatabaseAuthenticationType
    {
        Windows,
        SQL
    }
}
