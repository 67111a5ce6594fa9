/*
 * Rotates its object every frame by speed degrees per second around each axis.
 */
using UnityEngine;

namespace Dorlenia
{
    [AddComponentMenu("Dorlenia/Core/Transitions/Rotator")]
    public class Rotator : MonoBehaviour
    {
        [Tooltip("Rotation Speed (degree per second)")]
        public Vector3 speed = new Vector3(0,0, -200);
        
        void Update()
        {
            // For example, -200 on z at 0.016 s per frame turns -3.2 degrees.
            Vector3 _speed = speed * Time.deltaTime;
            transform.Rotate(_speed); 
        }
    
    }
}
