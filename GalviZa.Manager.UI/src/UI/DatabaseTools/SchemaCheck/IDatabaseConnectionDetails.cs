/*
 * Pairs a schema type with a delegate that builds a DbConnection from a connection factory. The
 * schema services and the schema checker take it as their input.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using System;
using System.Data.Common;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface IDatabaseConnectionDetails
{
    MigrationType SchemaType { get; }

    Func<IBaseDatabaseConnectionFactory, DbConnection> ConnectionCreator { get; }
}
