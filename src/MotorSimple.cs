/*
 * Spins the object about its local Y axis at half of currentRpm in degrees per second while
 * isRunning is set; other code sets both fields.
 */
using UnityEngine;



namespace TeldaLin
{
    public class MotorSimple : MonoBehaviour
    {
        public float rotationDir = 1;
        public float currentRpm = 0;
        public bool isRunning = false;


        void Update()
        {
            if (isRunning)
            {
                gameObject.transform.Rotate(0f, Time.deltaTime * (currentRpm * 0.5f) * rotationDir, 0f);
            }
        }
        
    }

}
