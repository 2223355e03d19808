using Stylet;

namespace BootstrapperUI.Model
{
    /// <summary>
    /// What the engine is applying, as the busy screen shows it: the package being executed and the
    /// engine's progress of that package and of the whole apply, in percent (0 to 100).
    /// </summary>
    public class ProgressTracker : PropertyChangedBase
    {
        private string _currentlyProcessingPackageName;
        private int _currentComponentProgressPercentage;
        private int _overallProgressPercentage;

        public string CurrentlyProcessingPackageName
        {
            get => _currentlyProcessingPackageName;
            set => SetAndNotify(ref _currentlyProcessingPackageName, value);
        }

        public int CurrentComponentProgressPercentage
        {
            get => _currentComponentProgressPercentage;
            set => SetAndNotify(ref _currentComponentProgressPercentage, value);
        }

        public int OverallProgressPercentage
        {
            get => _overallProgressPercentage;
            set => SetAndNotify(ref _overallProgressPercentage, value);
        }
    }
}
