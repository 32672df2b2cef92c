/*
 * Control definition for a gauge whose settings are all read from XML attributes. The limits and
 * the optimal range are kept as unparsed strings, and there are four integer radii. Low and high
 * limit, fail and warm bands each get an image source and a color. Nothing here validates or
 * defaults these values, so string fields stay null and radii stay 0 when their attributes are
 * absent.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class GaugeControlDefinition : ControlDefinition
    {
        [ConfigXMLField("guageType")]
        public string GuageType { get; set; }

        [ConfigXMLField("lowerLimit")]
        public string LowerLimit { get; set; }

        [ConfigXMLField("upperLimit")]
        public string UpperLimit { get; set; }

        [ConfigXMLField("optimalLow")]
        public string OptimalRangeLow { get; set; }

        [ConfigXMLField("optimalHigh")]
        public string OptimalRangeHigh { get; set; }

        /// <summary>
        /// The radii are plain integers with no range check in this class, so zero or negative
        /// values pass through unchanged.
        /// </summary>
        [ConfigXMLField("radius")]
        public int Radius { get; set; }

        [ConfigXMLField("scaleRadius")]
        public int ScaleRadius { get; set; }

        [ConfigXMLField("scaleLabelRadius")]
        public int ScaleLabelRadius { get; set; }

        [ConfigXMLField("rangeIndicatorRadius")]
        public int RangeIndicatorRadius { get; set; }

        /// <summary>
        /// The source and color properties come in matching low and high sets of limit, fail and
        /// warm entries. Each is read on its own, so one can be set without its partner.
        /// </summary>
        [ConfigXMLField("loLimitSource")]
        public String LoLimitSource { get; set; }

        [ConfigXMLField("loFailSource")]
        public String LoFailSource { get; set; }

        [ConfigXMLField("loWarmSource")]
        public String LoWarmSource { get; set; }

        [ConfigXMLField("hiLimitSource")]
        public String HiLimitSource { get; set; }

        [ConfigXMLField("hiFailSource")]
        public String HiFailSource { get; set; }

        [ConfigXMLField("hiWarmSource")]
        public String HiWarmSource { get; set; }

        [ConfigXMLField("loLimitColor")]
        public String LoLimitColor { get; set; }

        [ConfigXMLField("loFailColor")]
        public String LoFailColor { get; set; }

        [ConfigXMLField("loWarmColor")]
        public String LoWarmColor { get; set; }

        [ConfigXMLField("hiWarmColor")]
        public String HiWarmColor { get; set; }

        [ConfigXMLField("hiFailColor")]
        public String HiFailColor { get; set; }

        [ConfigXMLField("hiLimitColor")]
        public String HiLimitColor { get; set; }

        public GaugeControlDefinition()
            : base()
        {
        }
    }
}
