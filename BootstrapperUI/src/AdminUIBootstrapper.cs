/*
 * WiX Burn entry point for the WPF installer UI. Run logs the requested action and display level,
 * creates the App that hosts the Stylet bootstrapper, merges the embedded StyleDictionary.xaml
 * styles into it and runs the WPF message loop.
 */
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stylet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace BootstrapperUI
{
    public class AdminUIBootstrapper : BootstrapperApplication
    {

      private App _app;
       
        public Dictionary<string, SolidColorBrush> BrushDictionary;

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, string.Format("Launching installer with Action :{0} and Display Level : {1} ", Command.Action, Command.Display));

            _app = new App(this);            
            Engine.Log(LogLevel.Verbose, "App Created");

            Assembly wix = this.GetType().Assembly;
            var s = wix.GetManifestResourceNames();
            // The styles are merged before _app.Run so they are in place when the first view
            // loads.
            using (Stream stream = wix.GetManifestResourceStream(@"BootstrapperUI.View.StyleDictionary.xaml"))
            {
                var content = XamlReader.Load(stream) as ResourceDictionary;
                _app.Resources.MergedDictionaries.Add(content);                
            }
            
            Engine.Log(LogLevel.Verbose, "Launching StyletBootstrapper UI");

            _app.Run();            

            // _app.Run blocks until the UI closes; only then is the engine told to quit with code
            // 0.
            Engine.Quit(0);

        }

       

    }
}
