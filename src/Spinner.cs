using UnityEngine;

namespace TeldaLin
{
    public class Spinner : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            // Turns -360 degrees per second, one full turn each second at any frame rate.
            gameObject.transform.Rotate(0, 0, -360 * Time.deltaTime);
        }
    }
}
