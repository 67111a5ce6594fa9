/*
 * Unity component exposing three public slide integers and no behaviour.
 */
using UnityEngine;

namespace FrameS{
    public class SlidesManager : MonoBehaviour{
        public int actualSlide;
        public int nextSlide;
        public int numeroSlide = 1; 
    }    
}
