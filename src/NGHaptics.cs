/*
 * Static haptics interface with enums for feedback kinds and styles; every method body here is
 * empty, so calls produce no effect.
 */
using UnityEngine;

public class NGHaptics
{
    
    public enum HapticsType
    {
        Notification, Impact, Selection, Vibrate
    }

    public enum ImpactStyle
    {
        Light, Medium, Heavy
    }

    public enum NotificationType
    {
        Success, Warning, Error
    }

    public enum VibrateStyle
    {
        Weak, Strong, Burst
    }

    /// <summary>
    /// Backing field for IsInitialized; nothing in this class assigns it, so it keeps its default
    /// value of false.
    /// </summary>
    static bool _initialized;
    public static bool IsInitialized
    {
        get { return _initialized; }
        private set { _initialized = value; }
    }

    /// <summary>
    /// Empty body; IsInitialized is not changed by this call.
    /// </summary>
    public static void Initialize(){}

    public static void NotificationPrepare(){}

    public static void ImpactPrepare(ImpactStyle style){}

    public static void SelectionPrepare(){}

    public static void Notification(NotificationType type)
    {
    }

    public static void Impact(ImpactStyle style)
    {
    }

    public static void SelectionChanged()
    {
    }

    public static void Vibrate(VibrateStyle style){}

}
