/*
 * Lets init-only setters and records compile on frameworks lacking this type.
 */
namespace System.Runtime.CompilerServices;

[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
class IsExternalInit { }
