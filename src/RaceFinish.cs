/*
 * Switches the finish, DNF and ghost HUD objects for race start, finish and did-not-finish.
 */
using UnityEngine;

namespace TeldaLin
{
    public class RaceFinish : MonoBehaviour
    {
        public GameObject finishHud;
        public GameObject dnfHud;
        public GameObject ghostHud;

        public void RaceStarted()
        {
            finishHud.SetActive(false);
            dnfHud.SetActive(false);
            ghostHud.SetActive(false);
        }

        public void RaceFinished()
        {
            finishHud.SetActive(true);
            ghostHud.SetActive(true);
        }

        /// <summary>
        /// Only the DNF HUD is switched on; the other HUDs stay as they were.
        /// </summary>
        public void RaceDNF()
        {
            dnfHud.SetActive(true);
        }

    }
}
