/*
 * Fills a panel of text fields with a quad configuration's name, total mass and motor, propeller
 * and battery figures. Start and OnEnable reset the fields to placeholder names and empty values,
 * and SetData overwrites them from a QuadConfig.
 */
using TMPro;
using UnityEngine;

namespace TeldaLin
{
    public class MainMenuQuadDescription : MonoBehaviour
    {
        public TextMeshProUGUI quadName;
        public TextMeshProUGUI quadMass;

        public TextMeshProUGUI motorName;
        public TextMeshProUGUI motorKv;
        public TextMeshProUGUI motorR;
        public TextMeshProUGUI motorI0;
        public TextMeshProUGUI motorMass;

        public TextMeshProUGUI propellerName;
        public TextMeshProUGUI propellerThrust;
        public TextMeshProUGUI propellerMass;

        public TextMeshProUGUI batteryName;
        public TextMeshProUGUI batteryCapacity;
        public TextMeshProUGUI batteryMass;

        void Start()
        {
            Clear();
        }

        private void OnEnable()
        {
            Clear();
        }

        /// <summary>
        /// Placeholder names stay visible while the value fields are empty, so a reopened panel
        /// shows no figures from an earlier selection.
        /// </summary>
        private void Clear()
        {
            quadName.text = "quad";
            quadMass.text = "";

            motorName.text = "motor";
            motorKv.text = "";
            motorR.text = "";
            motorI0.text = "";
            motorMass.text = "";

            propellerName.text = "propeller";
            propellerThrust.text = "";
            propellerMass.text = "";

            batteryName.text = "battery";
            batteryCapacity.text = "";
            batteryMass.text = "";
        }

        public void SetData(QuadConfig data)
        {
            // Counts the frame, four motors, four propellers and one battery. For example, 0.3 +
            // 4×0.03 + 4×0.005 + 0.2 = 0.64, shown as 640.0000 g after the ×1000 below.
            float quadTotalMass = data.mass + 4 * data.motorConfig.mass + 4 * data.propellerConfig.mass + data.batteryConfig.mass;

            quadName.text = data.name;
            quadMass.text = format(quadTotalMass * 1000.0f) + " g";

            motorName.text = data.motorConfig.name;
            motorKv.text = format(data.motorConfig.motorKV) + " kV";
            motorR.text = format(data.motorConfig.motorR) + " R";
            motorI0.text = format(data.motorConfig.motorI0) + " min A";
            motorMass.text = format(data.motorConfig.mass * 1000.0f) + " g";

            propellerName.text = data.propellerConfig.name;
            propellerThrust.text = format(data.propellerConfig.propThrustFactor.z * 101.97162f) + " g";
            propellerMass.text = format(data.propellerConfig.mass * 1000.0f) + " g";

            batteryName.text = data.batteryConfig.name;
            batteryCapacity.text = format(data.batteryConfig.batCapacity) + " mAh";
            batteryMass.text = format(data.batteryConfig.mass * 1000.0f) + " g";
        }

        private string format(float value)
        {
            // Always four decimals, so 0.5 becomes 0.5000; the decimal separator follows the
            // current culture, as float.ToString does.
            return value.ToString("0.0000");
        }
    }
}
