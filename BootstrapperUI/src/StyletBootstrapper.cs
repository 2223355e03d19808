/*
 * Stylet bootstrapper with ShellViewModel as its root view model. It keeps the WiX bootstrapper
 * application and hands it to that view model at launch, logging each step to the engine.
 */
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stylet;
using System.Windows;

namespace BootstrapperUI
{
    public class StyletBootstrapper : Bootstrapper<ShellViewModel>
    {

        private BootstrapperApplication _bootstrapperApplication;
        public StyletBootstrapper(BootstrapperApplication bA)
        {
            _bootstrapperApplication = bA;
            _bootstrapperApplication.Engine.Log(LogLevel.Verbose, "StyletBootstrapper Init");

        }
        protected override void OnLaunch()
        {
            _bootstrapperApplication.Engine.Log(LogLevel.Verbose, "StyletBootstrapper OnLaunch");
            base.OnLaunch();
            // The shell view model receives the bootstrapper application only after the base
            // launch step has run.
            RootViewModel.InitShellViewModel(_bootstrapperApplication);

        }

    }
}
