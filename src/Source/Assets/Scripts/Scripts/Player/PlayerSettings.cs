/*
 * An empty MonoBehaviour; its Start and Update have no bodies.
 */
using UnityEngine;

public class PlayerSettings : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
