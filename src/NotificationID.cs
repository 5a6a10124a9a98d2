/// <summary>
/// Notification ids, numbered consecutively from 5000 through 5005.
/// </summary>
public enum NotificationID
{
    TEST = 5000,
    NORMAL_AP_CHARGED = 5001,
    ON_TIME_09 = 5002,
    ON_TIME_12 = 5003,
    ON_TIME_18 = 5004,
    DORMANCY_USER = 5005,
}
