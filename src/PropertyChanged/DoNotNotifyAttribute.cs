/*
 * Empty marker attribute, visible only inside this assembly, carrying no data or behavior.
 */
using System;

namespace PropertyChanged {
    internal sealed class DoNotNotifyAttribute : System.Attribute
    {
    }
}
