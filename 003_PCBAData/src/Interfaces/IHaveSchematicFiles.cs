/*
 * An electrical project that exposes a schematic file extension, a part number and its list of
 * schematic files.
 */
using System.Collections.Generic;

namespace PCBA.Data.Interfaces
{
    public interface IHaveSchematicFiles : IAmAnElectricalProject
    {
        string SchematicFileExtension { get; }
        string SchematicPartNumber { get; }

        List<string> SchematicFiles { get; }
    }
}
