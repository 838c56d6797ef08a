/*
 * Steps physics by hand while automatic simulation is off, in fixed 4 ms steps of unscaled time; a
 * 10 ms frame runs two steps and carries 2 ms over to the next frame.
 */
using UnityEngine;


namespace TeldaLin
{
    public class ManualPhysics : MonoBehaviour
    {
        float rate = 0.004f;
        float timer = 0;

        void Update()
        {
            if (rate < 0.001f) { rate = 0.001f; }

            if (Physics.autoSimulation) { return; }

            timer += Time.unscaledDeltaTime;

            while (timer >= rate)
            {
                timer -= rate;
                Physics.Simulate(rate);
            }
        }
    }
}
