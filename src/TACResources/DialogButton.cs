/*
 * Button sets a message can offer: OK alone, or OK with Cancel.
 */
namespace TACResources
{
    public enum DialogButton
    {
        OK,
        OKCancel
    }
}
