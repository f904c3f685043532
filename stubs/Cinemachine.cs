// A stand-in for Cinemachine, written for this project: the virtual camera is a plain holder.
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// Empty here; Cinemachine's has follow and look-at targets and a priority.
    /// </summary>
    public class CinemachineVirtualCamera : Behaviour { }
}
