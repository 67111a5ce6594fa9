/*
 * An empty MonoBehaviour that hosts Unity coroutines for the coroutine classes.
 */
using UnityEngine;

namespace Dorlenia
{
    public class Scheduler : MonoBehaviour
    {
    }
}
