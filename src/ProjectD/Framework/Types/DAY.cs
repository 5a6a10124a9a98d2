namespace Telreto.ProjectD.Framework.Types
{
    /// <summary>
    /// Day of the week, in the order and numbering of System.DayOfWeek. An assault's open days are
    /// listed with it, and each day's name is the text "Day.{value}".
    /// </summary>
    public enum DAY
    {
        SUNDAY,
        MONDAY,
        TUESDAY,
        WEDNESDAY,
        THURSDAY,
        FRIDAY,
        SATURDAY,
    }
}
