/*
 * Four menu modes; Maintenance is 0, so an unset MenuMode is Maintenance.
 */
using UnityEngine;

namespace Dalvatro
{
    public enum MenuMode
    {
        Maintenance,
        Editor,
        Troubleshooting,
        Training
    }
}
