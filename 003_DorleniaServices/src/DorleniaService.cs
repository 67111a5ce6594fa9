/*
 * Fixes the generic arguments of DorleniaServiceWithBodyAndResult for common cases, using
 * System.Object for whatever part is not needed: a typed result without a body, neither a typed
 * result nor a body, or a body without a typed result.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services
{
    public class DorleniaServiceWithResult<TResult> : DorleniaServiceWithBodyAndResult<TResult, System.Object>
    {
        //  -- Constructors --
        public DorleniaServiceWithResult(ScriptableDorleniaService service, Parameter[] parameters = null) : base(service, parameters)
        {
        }
    }

    public class DorleniaService : DorleniaServiceWithBodyAndResult<System.Object, System.Object>
    {
        //  -- Constructors --
        public DorleniaService(ScriptableDorleniaService service, Parameter[] parameters = null) : base(service, parameters)
        {
        }
    }
    
    /// <summary>
    /// Of these wrappers, only this one calls the body constructor, so only it sets _useBody and
    /// sends a body.
    /// </summary>
    public class DorleniaServiceWithBody<TBody> : DorleniaServiceWithBodyAndResult<System.Object, TBody>
    {
        //  -- Constructors --
        public DorleniaServiceWithBody(ScriptableDorleniaServiceWithBody service, TBody body, Parameter[] parameters = null) : base(service, body, parameters)
        {
        }
    } 
}
