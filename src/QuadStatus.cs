/*
 * Shows per-propeller health and per-motor RPM and temperature as text and as material bars. The
 * Update* methods only store the latest values. Each frame, Update sets the "_Percent" float on
 * every material, while text labels are refreshed only when updateLimiter.update() returns true.
 * The RPM bars are scaled against the highest RPM recorded so far.
 */
using UnityEngine;
using TMPro;

namespace TeldaLin
{
    public class QuadStatus : MonoBehaviour
    {
        public TextMeshProUGUI p1HealthText;
        public TextMeshProUGUI p2HealthText;
        public TextMeshProUGUI p3HealthText;
        public TextMeshProUGUI p4HealthText;
        public TextMeshProUGUI m1RpmText;
        public TextMeshProUGUI m2RpmText;
        public TextMeshProUGUI m3RpmText;
        public TextMeshProUGUI m4RpmText;
        
        public TextMeshProUGUI m1TempText;
        public TextMeshProUGUI m2TempText;
        public TextMeshProUGUI m3TempText;
        public TextMeshProUGUI m4TempText;

        public Material p1HealthMat;
        public Material p2HealthMat;
        public Material p3HealthMat;
        public Material p4HealthMat;
        public Material m1RpmMat;
        public Material m2RpmMat;
        public Material m3RpmMat;
        public Material m4RpmMat;
        
        public Material m1TempMat;
        public Material m2TempMat;
        public Material m3TempMat;
        public Material m4TempMat;
        
        /// <summary>
        /// Damage per propeller; health is shown as 1 - damage, so 0 means full health.
        /// </summary>
        private float dmg1;
        private float dmg2;
        private float dmg3;
        private float dmg4;
        
        private float rpm1;
        private float rpm2;
        private float rpm3;
        private float rpm4;
        /// <summary>
        /// Highest RPM seen across all four motors since this component was created; it is never
        /// lowered.
        /// </summary>
        private float rpmMax = 0.0f;
        
        private float temp1;
        private float temp2;
        private float temp3;
        private float temp4;
        
        /// <summary>
        /// Limits how often the text labels are rebuilt; the bars ignore it.
        /// </summary>
        private UpdateRateLimiter updateLimiter = new UpdateRateLimiter(2);

        public void UpdatePropStatus(float p1Dmg, float p2Dmg, float p3Dmg, float p4Dmg)
        {
            dmg1 = p1Dmg;
            dmg2 = p2Dmg;
            dmg3 = p3Dmg;
            dmg4 = p4Dmg;
        }

        public void UpdateRpm(float m1Rpm, float m2Rpm, float m3Rpm, float m4Rpm)
        {
            rpm1 = m1Rpm;
            rpm2 = m2Rpm;
            rpm3 = m3Rpm;
            rpm4 = m4Rpm;

            // Updating the maximum before the next Update keeps RpmToFactor at 1.0 or below for
            // the values just stored.
            rpmMax = Mathf.Max(rpmMax, rpm1);
            rpmMax = Mathf.Max(rpmMax, rpm2);
            rpmMax = Mathf.Max(rpmMax, rpm3);
            rpmMax = Mathf.Max(rpmMax, rpm4);
        }
        
        public void UpdateTemp(float m1Temp, float m2Temp, float m3Temp, float m4Temp)
        {
            temp1 = m1Temp;
            temp2 = m2Temp;
            temp3 = m3Temp;
            temp4 = m4Temp;
        }
        
        void Update()
        {
            if (updateLimiter.update())
            {
                p1HealthText.text = DmgToString(dmg1);
                p2HealthText.text = DmgToString(dmg2);
                p3HealthText.text = DmgToString(dmg3);
                p4HealthText.text = DmgToString(dmg4);
                m1RpmText.text = RpmToString(rpm1);
                m2RpmText.text = RpmToString(rpm2);
                m3RpmText.text = RpmToString(rpm3);
                m4RpmText.text = RpmToString(rpm4);
                m1TempText.text = TempToString(temp1);
                m2TempText.text = TempToString(temp2);
                m3TempText.text = TempToString(temp3);
                m4TempText.text = TempToString(temp4);
            }

            // Bars are set every frame, so they move smoothly even when the text is throttled.
            p1HealthMat.SetFloat("_Percent", DmgToFactor(dmg1));
            p2HealthMat.SetFloat("_Percent", DmgToFactor(dmg2));
            p3HealthMat.SetFloat("_Percent", DmgToFactor(dmg3));
            p4HealthMat.SetFloat("_Percent", DmgToFactor(dmg4));
            m1RpmMat.SetFloat("_Percent", RpmToFactor(rpm1));
            m2RpmMat.SetFloat("_Percent", RpmToFactor(rpm2));
            m3RpmMat.SetFloat("_Percent", RpmToFactor(rpm3));
            m4RpmMat.SetFloat("_Percent", RpmToFactor(rpm4));
            
            m1TempMat.SetFloat("_Percent", TempToFactor(temp1));
            m2TempMat.SetFloat("_Percent", TempToFactor(temp2));
            m3TempMat.SetFloat("_Percent", TempToFactor(temp3));
            m4TempMat.SetFloat("_Percent", TempToFactor(temp4));
        }

        private string DmgToString(float dmg)
        {
            // Damage 0.25 gives (1 - 0.25) * 100 = 75, shown as "75%". The cast truncates toward
            // zero.
            int intDmg = (int)((1.0f - dmg) * 100);
            return string.Format("{0:0}%", intDmg);
        }
        
        private float DmgToFactor(float dmg)
        {
            return 1.0f - dmg;
        }
        
        private string RpmToString(float rpm)
        {
            // 12345 RPM gives 12.345 and is shown as "12.3k".
            float factorRpm = rpm/1000;
            return string.Format("{0:0.0}k", factorRpm);
        }
        
        private float RpmToFactor(float rpm)
        {
            // Avoids dividing by zero before any positive RPM has been recorded.
            if (rpmMax <= 0.0f)
                return 0.0f;
            return rpm/rpmMax;
        }
        
        private string TempToString(float temp)
        {
            // Truncated, so 45.9 is shown as "45°C".
            int intTemp = (int)temp;
            return string.Format("{0:0}°C", intTemp);
        }
        
        private float TempToFactor(float temp)
        {
            // 60 °C gives a bar factor of 0.6; 100 °C gives 1.0.
            return temp / 100.0f;
        }

    }
}
