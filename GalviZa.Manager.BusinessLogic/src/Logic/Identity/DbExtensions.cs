/*
 * ADO.NET helpers for building parameterised commands and reading nullable columns from a data
 * reader.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using System.Data;
    using System.Data.Common;

    internal static class DbExtensions
    {
        /// <summary>
        /// Returns the same command so calls can be chained.
        /// </summary>
        public static DbCommand AddParameter(
            this DbCommand cmd,
            string name,
            DbType type,
            object value = null,
            ParameterDirection direction = ParameterDirection.Input)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            param.Direction = direction;
            // Output and return parameters get no value. For input, a null value is sent as
            // DBNull.
            if (direction == ParameterDirection.Input ||
                direction == ParameterDirection.InputOutput)
            {
                param.Value = value ?? DBNull.Value;
            }

            cmd.Parameters.Add(param);

            return cmd;
        }

        public static string GetStringOrNull(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal)) return null;
            return reader.GetString(ordinal);
        }

        /// <summary>
        /// A database null becomes a null Nullable&lt;T&gt;; otherwise the column is read as T.
        /// </summary>
        public static T? GetValueOrNull<T>(this DbDataReader reader, int ordinal)
            where T : struct
        {
            if (reader.IsDBNull(ordinal)) return null;
            return reader.GetFieldValue<T>(ordinal);
        }

    }
}
