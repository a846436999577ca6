/*
 * Represents a duration as five float parts plus a Value string. Value reads by converting the
 * parts to a TimeSpan and formatting it. Writing Value parses a TimeSpan and overwrites all five
 * parts. Implicit conversions go both ways, so a TimeDefinition can stand in for a TimeSpan.
 */
using System;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions
{
    public struct TimeDefinition
    {
        /// <summary>
        /// Each part may hold a fraction; for example, Hours 1.5 converts to one hour thirty
        /// minutes.
        /// </summary>
        [XmlAttribute]
        public float Days;

        [XmlAttribute]
        public float Hours;

        [XmlAttribute]
        public float Minutes;

        [XmlAttribute]
        public float Seconds;

        [XmlAttribute]
        public float Milliseconds;

        /// <summary>
        /// Any part set in the XML also goes through Value, and whichever of the two is assigned
        /// last decides the result.
        /// </summary>
        [XmlAttribute]
        public string Value
        {
            // Formats the converted TimeSpan; for example, Hours 1.5 with the rest 0 gives
            // "01:30:00".
            get { return ((TimeSpan)this).ToString(); }
            set
            {
                TimeSpan span;
                // A string that does not parse leaves every part unchanged.
                if (!TimeSpan.TryParse(value, out span))
                    return;

                // Stores whole components only; for example, "1.02:03:04.5" gives Days 1, Hours 2,
                // Minutes 3, Seconds 4 and Milliseconds 500.
                Days = span.Days;
                Hours = span.Hours;
                Minutes = span.Minutes;
                Seconds = span.Seconds;
                Milliseconds = span.Milliseconds;
            }
        }

        public static implicit operator TimeSpan(TimeDefinition time)
        {
            // Each product is cut to whole ticks before the sum, and negative components subtract.
            long dayTicks = (long)((double)time.Days * TimeSpan.TicksPerDay);
            long hourTicks = (long)((double)time.Hours * TimeSpan.TicksPerHour);
            long minuteTicks = (long)((double)time.Minutes * TimeSpan.TicksPerMinute);
            long secondTicks = (long)((double)time.Seconds * TimeSpan.TicksPerSecond);
            long millisecondTicks = (long)((double)time.Milliseconds * TimeSpan.TicksPerMillisecond);
            // For example, Hours 1.5 gives 1.5 × 36,000,000,000 = 54,000,000,000 ticks, which is
            // 1:30:00.
            return new TimeSpan(dayTicks + hourTicks + minuteTicks + secondTicks + millisecondTicks);
        }

        /// <summary>
        /// Splits the span into integer components, so ticks below one millisecond are lost; for
        /// example, 90 minutes becomes Hours 1 and Minutes 30.
        /// </summary>
        public static implicit operator TimeDefinition(TimeSpan time)
        {
            return new TimeDefinition
            {
                Days = time.Days,
                Hours = time.Hours,
                Minutes = time.Minutes,
                Seconds = time.Seconds,
                Milliseconds = time.Milliseconds
            };
        }
    }
}
