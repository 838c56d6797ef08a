using TMPro;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// One release in the change log panel: version and date, then one change a line.
    /// </summary>
    public class ChangeLogEntry : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI contentText;
    }
}
