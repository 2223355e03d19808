using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MigrationRunner;
using Stylet;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Runs the migration actions it is given (each runs the installed program's -migrate through
    /// MigrationRunner's AdminUIMigrationRunner), one after another once its view has loaded, and shows
    /// each result. The shell is busy while they run; then Next leads to the summary.
    /// </summary>
    public class MigrationsProgressViewModel : InnerScreenBase
    {
        private readonly Dictionary<MigrationType, Func<Task<MigrationResult>>> _migrationActions;
        private bool _running;
        private bool _finished;

        public CheckedStorage CheckedStorage { get; }

        public ObservableCollection<MigrationProgress> Migrations { get; } = new ObservableCollection<MigrationProgress>();

        public MigrationsProgressViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle, CheckedStorage checkedStorage,
            Dictionary<MigrationType, Func<Task<MigrationResult>>> migrationActions)
            : base(bootstrapperApplication, bundle)
        {
            CheckedStorage = checkedStorage;
            _migrationActions = migrationActions;
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            RunMigrations();
        }

        /// <summary>
        /// Runs on the UI thread: each await returns to it, so the results list is changed there. A
        /// failed migration does not stop the ones after it.
        /// </summary>
        private async void RunMigrations()
        {
            _running = true;
            InvokeBusyCheck();

            foreach (var action in _migrationActions)
            {
                var migration = new MigrationProgress(action.Key.ToString());
                Migrations.Add(migration);
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[MigrationsProgress] Running {action.Key}");

                try
                {
                    var result = await action.Value();
                    migration.Status = result.Successful ? "Succeeded" : "Failed: " + result.ErrorMessage;
                    BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[MigrationsProgress] {action.Key} successful: {result.Successful}");
                }
                catch (Exception ex)
                {
                    // The runner lets through any failure other than the program's own (e.g. dotnet not found).
                    migration.Status = "Failed: " + ex.Message;
                    BootstrapperApplication.Engine.Log(LogLevel.Error, $"[MigrationsProgress] {action.Key} could not run: {ex.GetType().Name}");
                }
            }

            _running = false;
            _finished = true;
            InvokeBusyCheck();
            InvokeNextCheck();
        }

        public override void NextCommand()
        {
            parent?.ActivateItem(new SummaryViewModel(BootstrapperApplication, Bundle));
        }

        public override bool IsBusy() => _running;

        public override bool GetNextEnabled() => _finished;

        public override bool GetHasBack() => false;

        public override bool GetHasCancel() => false;

        public override string GetHeaderNotificationText() => "Migrating the databases";
    }

    /// <summary>
    /// One migration on the progress screen: its name and how it went.
    /// </summary>
    public class MigrationProgress : PropertyChangedBase
    {
        private string _status = "Running";

        public string Name { get; }

        public string Status
        {
            get => _status;
            set => SetAndNotify(ref _status, value);
        }

        public MigrationProgress(string name)
        {
            Name = name;
        }
    }
}
