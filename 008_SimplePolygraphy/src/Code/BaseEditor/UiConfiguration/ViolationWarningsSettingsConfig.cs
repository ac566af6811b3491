/*
 * Describes which layout violation warnings the editor shows and the image quality thresholds
 * behind them, as nested configs read from JSON. Each level has a GetDefault, and the top default
 * builds the lower ones, so one call yields a full tree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    /// <summary>
    /// Settings for warnings.
    /// </summary>
    public class ViolationWarningsSettingsConfig
    {
        public QualityMeterConfig QualityMeter;

        public bool? SafetyLineViolationWarningEnabled;

        public bool? RegionViolationWarningEnabled;

        public bool? TextCropViolationWarningEnabled;

        public bool? ShapeViolationsEnabled;

        public static ViolationWarningsSettingsConfig GetDefault()
        {
            // Null leaves the safety line and region warnings unset, while the text crop and shape
            // warnings are turned off explicitly.
            return new ViolationWarningsSettingsConfig()
            {
                QualityMeter = QualityMeterConfig.GetDefault(),
                SafetyLineViolationWarningEnabled = null,
                RegionViolationWarningEnabled = null,
                TextCropViolationWarningEnabled = false,
                ShapeViolationsEnabled = false
            };
        }
    }


    public class QualityMeterConfig
    {
        public QualityLevelsConfig QualityLevels;

        public bool? Enabled;

        public static QualityMeterConfig GetDefault()
        {
            // Enabled stays null, so the meter itself is left unset and only its quality levels
            // get values, both 100.
            return new QualityMeterConfig()
            {
                QualityLevels = QualityLevelsConfig.GetDefault(),
                Enabled = null
            };
        }
    }

    public class QualityLevelsConfig
    {
        public float? Warning;

        public float? Bad;

        public static QualityLevelsConfig GetDefault()
        {
            return new QualityLevelsConfig { Warning = 100, Bad = 100 };
        }
    }
}
