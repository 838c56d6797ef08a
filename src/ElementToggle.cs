using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Show and Hide both require toggleElement to be assigned before they are called.
    /// </summary>
    public class ElementToggle : MonoBehaviour{
        public GameObject toggleElement;

// Start is called before the first frame update
    void Start(){
    }

    public void Show()
    {
    
               toggleElement.SetActive(true);
    
    }
    
    public void Hide()
    {
    
               toggleElement.SetActive(false);
    
    }
    }
        
}
