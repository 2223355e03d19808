/*
 * WPF application whose resources are a Stylet ApplicationLoader, so the wrapped
 * StyletBootstrapper starts the UI when the application runs.
 */
using BootstrapperUI.Properties;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stylet;
using Stylet.Xaml;
using System.Windows;

namespace BootstrapperUI
{
    public class App : Application
    {
        public App(BootstrapperApplication ba)
        {
            var loader = new ApplicationLoader();
            loader.Bootstrapper = new StyletBootstrapper(ba);
            Resources = loader;
        }
    }
}
