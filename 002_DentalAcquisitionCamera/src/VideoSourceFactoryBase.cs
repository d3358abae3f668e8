/*
 * Base for video-source factories that keeps device preferences and reads two settings from them,
 * an enabled flag and a priority ranking. Subclasses provide the ranking and the creation of
 * sources, and can override the empty CleanUp.
 */
namespace Dental.Acquisition.Camera
{
    public abstract class VideoSourceFactoryBase : IVideoSourceFactory
    {
        protected readonly IDevicePreferences Preferences;

        protected const string                EnabledKey         = "enabled";
        protected const string                PriorityRankingKey = "priority.ranking";

        public abstract int PriorityRanking { get; }

        public abstract IVideoSource Create(string deviceName, string deviceAddress);
        
        protected VideoSourceFactoryBase(IDevicePreferences preferences)
        {
            Preferences = preferences;
        }

        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// Both getters write back the value they read, so a missing key gets its default stored
        /// and later reads return it.
        /// </summary>
        protected bool GetEnabled(bool defaultValue)
        {
            var result = Preferences.GetBoolValue(EnabledKey, defaultValue);
            Preferences.SetBoolValue(EnabledKey, result);
            return result;
        }

        protected int GetPriorityRanking(int defaultValue)
        {
            var result = Preferences.GetIntValue(PriorityRankingKey, defaultValue);
            Preferences.SetIntValue(PriorityRankingKey, result);
            return result;
        }
    }
}
