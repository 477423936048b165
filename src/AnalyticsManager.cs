using System;
using Sentry;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Error reporting (Sentry) and the engine's analytics, started only for users who opted in.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    private void Start()
    {
        // A stored opt-in starts both at launch; opted out, or not asked yet, neither is started.
        if (PlayerPrefs.GetInt("OptInStatus", 0) == 1)
        {
            ConfigureSentry(true);
            InitializeAnalytics();
        }
    }

    public void ConfigureSentry(bool enabled)
    {
        // The DSN comes from the setting SENTRY_DSN; without one, Sentry stays off.
        string dsn = Environment.GetEnvironmentVariable("SENTRY_DSN");

        if (enabled && !string.IsNullOrEmpty(dsn))
        {
            SentrySdk.Init(options => options.Dsn = dsn);
        }
        else
        {
            SentrySdk.Close();
        }
    }

    public void InitializeAnalytics()
    {
        Analytics.ResumeInitialization();
    }
}
