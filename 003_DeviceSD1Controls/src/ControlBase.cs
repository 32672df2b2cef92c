using System;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Defines string constants for various control alignments.
    /// </summary>
    public struct Alignments
    {
        /// <summary>
        /// Identifies the string for center alignment.
        /// </summary>
        public const string Center = "center";

        /// <summary>
        /// Identifies the string for left alignment.
        /// </summary>
        public const string Left = "left";

        /// <summary>
        /// Identifies the string for right alignment.
        /// </summary>
        public const string Right = "right";

        /// <summary>
        /// Identifies the string for stretch alignment.
        /// </summary>
        public const string Stretch = "stretch";

        /// <summary>
        /// Identifies the string for bottom alignment.
        /// </summary>
        public const string Bottom = "bottom";

        /// <summary>
        /// Identifies the string for top alignment.
        /// </summary>
        public const string Top = "top";
        /// <summary>
        /// Identifies the string for Justify alignment.
        /// </summary>
        public const string Justify = "justify";
    }

    /// <summary>
    /// Defines constant integer values for classic borders.
    /// </summary>
    public enum ClassicBorderStyle
    {
        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> has no border line.
        /// </summary>
        None = 0,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is raised or elevated.
        /// </summary>
        Raised = 1,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is pressed.
        /// </summary>
        RaisedPressed = 2,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is focused and raised.
        /// </summary>
        RaisedFocused = 3,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is sunken.
        /// </summary>
        Sunken = 4,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is etched.
        /// </summary>
        Etched = 5,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a horizontal line.
        /// </summary>
        HorizontalLine = 6,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a vertical line.
        /// </summary>
        VerticalLine = 7,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a right tab.
        /// </summary>
        TabRight = 8,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a top tab.
        /// </summary>
        TabTop = 9,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a left tab.
        /// </summary>
        TabLeft = 10,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a bottom tab.
        /// </summary>
        TabBottom = 11,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is a thin raised border.
        /// </summary>
        ThinRaised = 12,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is a thin pressed border.
        /// </summary>
        ThinPressed = 13,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is an alternative raised border.
        /// </summary>
        AltRaised = 14,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> is an alternative pressed border.
        /// </summary>
        AltPressed = 15,

        /// <summary>
        /// The <see cref="ClassicBorderStyle" /> displays a radio button.
        /// </summary>
        RadioButton = 16
    }

    /// <summary>
    /// Defines constants to define how data items are displayed.
    /// </summary>
    public enum ControlStyle
    {
        /// <summary>
        /// Wave display style.
        /// </summary>
        Wave,

        /// <summary>
        /// Line display style.
        /// </summary>
        Line,

        /// <summary>
        /// Text with unit display style.
        /// </summary>
        TextUnit,

        /// <summary>
        /// Plain display style.
        /// </summary>
        Plain
    }

    /// <summary>
    /// Defines string constants to indicate datetime formats.
    /// </summary>
    public enum DateTimeFormat
    {
        /// <summary>
        /// Specifies a custom DateTimeFormat format.
        /// </summary>
        Custom,

        /// <summary>
        /// Specifies the full datetime format of a culture.
        /// </summary>
        FullDateTime,

        /// <summary>
        /// Specifies the long date format of a culture.
        /// </summary>
        LongDate,

        /// <summary>
        /// Specifies the long time format of a culture.
        /// </summary>
        LongTime,

        /// <summary>
        /// Specifies the month day format of a culture.
        /// </summary>
        MonthDay,

        /// <summary>
        /// Specifies the RFC1123 format.
        /// </summary>
        RFC1123,

        /// <summary>
        /// Specifies the short date format of a culture.
        /// </summary>
        ShortDate,

        /// <summary>
        /// Specifies the short time format of a culture.
        /// </summary>
        ShortTime,

        /// <summary>
        /// Specifies the sortable datetime format.
        /// </summary>
        SortableDateTime,

        /// <summary>
        /// Specifies the universal sortable datetime format.
        /// </summary>
        UniversalSortableDateTime,

        /// <summary>
        /// Specifies the year month format.
        /// </summary>
        YearMonth
    }

    /// <summary>
    /// Defines string constants to indicate datetime parts.
    /// </summary>
    public enum DateTimePart
    {
        /// <summary>
        /// Specifies the day part of the datetime.
        /// </summary>
        Day,

        /// <summary>
        /// Specifies the day name part of the datetime.
        /// </summary>
        DayName,

        /// <summary>
        /// Specifies the am/pm designator of the datetime.
        /// </summary>
        AmPmDesignator,

        /// <summary>
        /// Specifies the millisecond part of the datetime.
        /// </summary>
        Millisecond,

        /// <summary>
        /// Specifies the hour12 (0-12) part of the datetime.
        /// </summary>
        Hour12,

        /// <summary>
        /// Specifies the hour24 (0-23) part of the datetime.
        /// </summary>
        Hour24,

        /// <summary>
        /// Specifies the minute part of the datetime.
        /// </summary>
        Minute,

        /// <summary>
        /// Specifies the month part of the datetime.
        /// </summary>
        Month,

        /// <summary>
        /// Specifies the month name part of the datetime.
        /// </summary>
        MonthName,

        /// <summary>
        /// Specifies the other  part of the datetime.
        /// </summary>
        Other,

        /// <summary>
        /// Specifies the period part of the datetime.
        /// </summary>
        Period,

        /// <summary>
        /// Specifies the timezone part of the datetime.
        /// </summary>
        TimeZone,

        /// <summary>
        /// Specifies the seconds part of the datetime.
        /// </summary>
        Second,

        /// <summary>
        /// Specifies the year part of the datetime.
        /// </summary>
        Year
    }

    /// <summary>
    /// Defines string constants for device image identifiers.
    /// </summary>
    public struct DeviceImage
    {
        /// <summary>
        /// Identifies the SD-1 (GP) as "DeviceImage.SD1GP".
        /// </summary>
        public const string SD1GP = "SD-1 (GP)";

        /// <summary>
        /// Identifies the SD-1 (EC) as "DeviceImage.SD1EC".
        /// </summary>
        public const string SD1EC = "SD-1 (EC)";

        /// <summary>
        /// Identifies the SD-1 (GH) as "DeviceImage.SD1GH".
        /// </summary>
        public const string SD1GH = "SD-1 (GH)";

        /// <summary>
        /// Identifies the SD-1 (OX) as "DeviceImage.SD1OX".
        /// </summary>
        public const string SD1OX = "SD-1 (OX)";

        /// <summary>
        /// Identifies the SD1 (RI) as "DeviceImage.SD1RI".
        /// </summary>
        public const string SD1RI = "SD-1 (RI)";
    }

    /// <summary>
    /// Defines constant values for available font weights.
    /// </summary>
    public struct FontWeights
    {
        /// <summary>
        /// Font weight of "Normal"
        /// </summary>
        public const string Normal = "Normal";

        /// <summary>
        /// Font weight of "SemiBold"
        /// </summary>
        public const string SemiBold = "SemiBold";

        /// <summary>
        /// Font weight of "Bold"
        /// </summary>
        public const string Bold = "Bold";
    }



    /// <summary>
    /// Defines string constants to match curve node image state types.
    /// </summary>
    public struct ImageStateConstants
    {
        /// <summary>
        /// Good Image state
        /// </summary>
        public const string Good = "Good";

        /// <summary>
        /// Polled Image state
        /// </summary>
        public const string Polled = "Polled";

        /// <summary>
        /// Burst Image state
        /// </summary>
        public const string Burst = "Burst";

        /// <summary>
        /// Metod image state
        /// </summary>
        public const string Method = "method";
    }

    /// <summary>
    /// Defines string constants for identifying image types.
    /// </summary>
    public struct Images
    {
        /// <summary>
        /// Identifies the image Bad as "Images.Bad".
        /// </summary>
        public const string Bad = "Bad.gif";

        /// <summary>
        /// Identifies the image Degraded as "Images.Degraded".
        /// </summary>
        public const string Degraded = "Degraded.gif";

        /// <summary>
        /// Identifies the image Simulated as "Images.Simulated".
        /// </summary>
        public const string Simulated = "Simulated.gif";

        /// <summary>
        /// Identifies the image Good as "Images.Good".
        /// </summary>
        public const string Good = "Good.gif";
    }

    /// <summary>
    /// Defines maintenance mode values.
    /// </summary>
    public struct MaintenanceMode
    {
        public const int On = 1;
    }

    /// <summary>
    /// Defines string constants to indicate orientation types.
    /// </summary>
    public struct OrientationType
    {
        /// <summary>
        /// Specifies the vertical scroll orientation type.
        /// </summary>
        public const string Vertical = "Vertical";

        /// <summary>
        /// Specifies the horzontal scroll orientation type.
        /// </summary>
        public const string Horizontal = "Horizontal";
    }

    /// <summary>
    /// Defines spin directions.
    /// </summary>
    public enum SpinDirection
    {
        Increase = 0,
        Decrease
    };

    /// <summary>
    /// Defines constant values for available storage types.
    /// </summary>
    public struct StorageType
    {
        /// <summary>
        /// Storage type is "Static"
        /// </summary>
        public const string Static = "Static";

        /// <summary>
        /// Storage type is "Dynamic"
        /// </summary>
        public const string Dynamic = "Dynamic";
    }

    /// <summary>
    /// Defines string constants to indicate text alignments.
    /// </summary>
    public struct TextAlignments
    {
        /// <summary>
        /// This defines text as left aligned.
        /// </summary>
        public const string Left = "Left";

        /// <summary>
        /// This defines text as right aligned.
        /// </summary>
        public const string Right = "Right";
    }

    /// <summary>
    /// Defines trend status values.
    /// </summary>
    public enum TrendStatus : int
    {
        /// <summary>
        /// Failure Error.
        /// </summary>
        IsFailureError = 1,

        /// <summary>
        /// Alarm Error.
        /// </summary>
        IsAlarmError = 2,

        /// <summary>
        /// Maintanance.
        /// </summary>
        IsMaitenanceError = 3,

        /// <summary>
        /// Inhabit Error.
        /// </summary>
        IsInhabitError = 4,

        /// <summary>
        /// Initial.
        /// </summary>
        IsInitialError = 5,

        /// <summary>
        /// Normal.
        /// </summary>
        IsNormal = 6
    } // end of enum TrendStatus


    /// <summary>
    /// Defines valid directions as increase, decrease, and/or none.
    /// </summary>
    [System.Flags]
    public enum ValidSpinDirections
    {
        /// <summary>
        /// None Constants for a Valid Spin Direction.
        /// </summary>
        None = 0,

        /// <summary>
        /// Increase Constants for a Valid Spin Direction.
        /// </summary>
        Increase = 1,

        /// <summary>
        /// Decrease Constants for a Valid Spin Direction.
        /// </summary>
        Decrease = 2
    }

    /// <summary>
    /// Defines string constants to indicate variable limits types.
    /// </summary>
    public struct VariableLimitsType
    {
        /// <summary>
        /// Variable Limits Type is "Dynamic"
        /// </summary>
        public const string Dynamic = "Dynamic";

        /// <summary>
        /// Variable Limits Type is "Static"
        /// </summary>
        public const string Static = "Static";
    }
}
