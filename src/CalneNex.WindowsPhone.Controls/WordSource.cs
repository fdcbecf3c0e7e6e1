/*
 * Three word sources; Raw is zero, so default and unassigned fields of this type read as Raw.
 */
namespace CalneNex.WindowsPhone.Controls
{
    enum WordSource
    {
        Raw,
        System,
        User
    }
}
