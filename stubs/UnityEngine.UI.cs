// A stand-in for Unity's UI, written for this project: plain holders, nothing is drawn.
namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value;
    }

    public class Image : Behaviour { }
}
