/*
 * Holds two small data types for the date and time controls. SpinEventArgs is a routed-event
 * argument that carries the direction of a spin. DateTimeInfo describes one field of a formatted
 * date/time string: its text, format, start position, length and part type, and whether it is
 * read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Event Arguments for Spin Event
    /// </summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Spin Direction (Increase Decrease)
        /// </summary>
        public SpinDirection Direction { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="direction"></param>
        public SpinEventArgs(SpinDirection direction) : base()
        {
            Direction = direction;
        }
    }

    /// <summary>
    /// DataType to hold the status list of different fields in a DateTime String format
    /// </summary>
    internal class DateTimeInfo
    {
        public string            Content { get; set; }
        public string            Format { get; set; }
        public bool              IsReadOnly { get; set; }
        public int               Length { get; set; }
        public int               StartPosition { get; set; }
        public DateTimePart      Type { get; set; }
        public DateTimeInfo()
        { }
    }   
}
