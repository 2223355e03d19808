using System.Data;
using System.Data.Common;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

internal static class DbExtensions {

    /// <summary>Creates and adds a parameter of the given type/value/direction, returning the same command for chaining.</summary>
    public static DbCommand AddParameter(this DbCommand cmd, string name, DbType type, object? value = null, ParameterDirection direction = ParameterDirection.Input) {
        // CreateParameter returns the provider's own parameter type, so this works for any
        // DbCommand.
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = name;
        param.DbType = type;
        param.Direction = direction;
        // Output and ReturnValue parameters get no Value, so any value passed with them is
        // ignored.
        if (direction == ParameterDirection.Input || direction == ParameterDirection.InputOutput) {
            param.Value = value ?? DBNull.Value;
        }
        cmd.Parameters.Add(param);
        // Returning cmd lets AddParameter calls chain.
        return cmd;
    }

    /// <summary>Reads a (possibly null) string column by ordinal, so the call site doesn't have to spell out the IsDBNull check.</summary>
    public static string? GetStringOrNull(this DbDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);

    /// <summary>Reads a (possibly null) value-type column by ordinal -- GetFieldValue, so the caller just types the generic (GetValueOrNull&lt;int&gt;(0), etc.).</summary>
    public static T? GetValueOrNull<T>(this DbDataReader reader, int ordinal) where T : struct =>
        reader.IsDBNull(ordinal) ? null : reader.GetFieldValue<T>(ordinal);
}
