/*
 * Stand-in for the host's database connection interface (global namespace, as the add-in names it).
 */
using System.Collections.Generic;
using System.Data;

public interface IDatabaseConnection
{
    /// <summary>First column of the first row as text; "" for no row, NULL or an error.</summary>
    string GetValue(string sql);

    /// <summary>First column of every row as text; empty on an error, never null.</summary>
    List<string> GetAllValues(string sql);

    /// <summary>All rows; null on an error.</summary>
    DataTable GetDataTable(string sql);

    /// <summary>The field of the document with that UID as text; "" for none, NULL or an error.</summary>
    string GetDocumentValue(long docUid, string field);

    /// <summary>Runs the command; true when it ran without an error, whatever the rows it touched.</summary>
    bool ExecuteCommand(string sql);
}
