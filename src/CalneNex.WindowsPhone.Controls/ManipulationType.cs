/*
 * Five manipulation kinds: a click and four slides; Click is zero, so it is the default value.
 */
namespace CalneNex.WindowsPhone.Controls.Extensions
{
    enum ManipulationType
    {
        Click,
        SlidingLeft,
        SlidingUp,
        SlidingRight,
        SlidingDown
    }
}
