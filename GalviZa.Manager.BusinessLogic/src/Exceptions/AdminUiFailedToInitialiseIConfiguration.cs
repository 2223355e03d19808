/*
 * Exception with a fixed message saying that an IConfiguration instance could not be set up.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions;

public class AdminUiFailedToInitialiseIConfiguration : Exception
{
    public AdminUiFailedToInitialiseIConfiguration() : base("Failed to setup IConfiguration instance")
    {
    }
}
