/*
 * Input methods; each name selects which system dictionary resource is loaded.
 */
namespace CalneNex.WindowsPhone.Controls
{
    public enum InputMode
    {
        Pinyin,
        Wubi,
        Zhengma,
        Cangjie
    }
}
