using UnityEngine;

namespace Dorlenia
{
    /**
     * a weird (missing?) bit in unity : the ability to serialize a type store in a variable
     */
    public abstract class ScriptableCoroutineFactoryInterface : ScriptableObject
    {
        public abstract BaseCoroutine CreateCoroutine();
    }

    /// <summary>
    /// A concrete subclass fixes T so Unity can serialize a factory asset that builds that
    /// coroutine type.
    /// </summary>
    public class ScriptableCoroutineFactory<T> : ScriptableCoroutineFactoryInterface where T : BaseCoroutine, new()
    {
        public override BaseCoroutine CreateCoroutine()
        {
            return new T();
        }
    }
}
