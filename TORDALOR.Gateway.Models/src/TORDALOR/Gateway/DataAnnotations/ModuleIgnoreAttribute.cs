/*
 * Marker attribute with no members, applied to properties that carry no module key.
 */
using System;

namespace TORDALOR.Gateway.DataAnnotations
{
    public class ModuleIgnoreAttribute : Attribute
    {
    }
}
