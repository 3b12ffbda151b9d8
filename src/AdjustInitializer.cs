/*
 * Configures the Adjust SDK and starts it once from Unity's Start callback, using the production
 * environment, suppressed logging, event buffering, and no background sending or deferred
 * deep-link launching.
 */
using UnityEngine;
using com.adjust.sdk;

public class AdjustInitializer : MonoBehaviour
{
    private const string AdjustAppTokenAndroid = "YOUR_ADJUST_APP_TOKEN";

    private void Start()
    {
        string appToken = AdjustAppTokenAndroid;
        var logLevel = AdjustLogLevel.Suppress;
        var environment = AdjustEnvironment.Production;
        // The third argument lets the Suppress log level assigned below take effect.
        var adjustConfig = new AdjustConfig(appToken, environment, true);
        adjustConfig.logLevel = logLevel;
        adjustConfig.setSendInBackground(false);
        adjustConfig.setLaunchDeferredDeeplink(false);
        adjustConfig.setEventBufferingEnabled(true);
        // The settings above must be applied before this call, since start receives the finished
        // config.
        Adjust.start(adjustConfig);
    }
}
