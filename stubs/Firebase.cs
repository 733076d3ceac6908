// Stand-in for Firebase (an analytics service, not rebuilt): the dependency check answers
// Available, and each analytics call is printed with its values and recorded in calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Nothing is checked or fixed here, whereas Firebase checks the device's Google Play
            // services first.
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string name, value;
        /// <summary>
        /// Only a string value is taken here; Firebase's Parameter also has long and double
        /// constructors.
        /// </summary>
        public Parameter(string name, string value) { this.name = name; this.value = value; }
        public override string ToString() { return name + "=" + value; }
    }

    public static class FirebaseAnalytics
    {
        public const string UserPropertySignUpMethod = "sign_up_method";
        public static readonly List<string> calls = new List<string>();

        static void Record(string call, params object[] values)
        {
            var line = call + "(" + string.Join(", ", values) + ")";
            lock (calls) calls.Add(line);
            Console.WriteLine("[Firebase] " + line);
        }

        public static void SetAnalyticsCollectionEnabled(bool enabled) { Record("SetAnalyticsCollectionEnabled", enabled); }
        public static void SetUserProperty(string name, string property) { Record("SetUserProperty", name, property); }
        public static void SetUserId(string userId) { Record("SetUserId", userId); }
        public static void SetMinimumSessionDuration(TimeSpan duration) { Record("SetMinimumSessionDuration", duration); }
        public static void SetSessionTimeoutDuration(TimeSpan duration) { Record("SetSessionTimeoutDuration", duration); }
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Record("LogEvent", name, string.Join(", ", (object[])parameters));
        }
    }
}
